/*
 * Asks the NPG host for a card's balance. ExecuteInternal fills the shared transaction field with
 * an MT1100 message and the card data, and FillDataForNPG adds terminal, merchant and bank data to
 * it. The NPG adapter converts the message, the NPGCommunicator singleton sends it, and the
 * adapter maps the reply back. The balance amount goes through currency scaling before it is
 * returned. FillDataForNPG must run after the card fields are set and before conversion, because
 * both methods write into the same instance field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.Framework.core;
using Newtonsoft.Json;
using Common.Constants;
using Common.Message.CubeMessages;
using SOLRANEX.Adapters;
using SOLRANEX.Utilities;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.DBHelper;
namespace SOLRANEX.PayLinkManagement
{
    public class BalanceInquiryService : BalanceInquiryService<BalanceInqReq, BalanceInqRes> { }

    public class BalanceInquiryService<T, R> : PayLinkOperationBase<T, R>
        where T : BalanceInqReq, new()
        where R : BalanceInqRes, new()
    {
        /// <summary>
        /// Instance state shared by ExecuteInternal and FillDataForNPG; each one adds its own
        /// fields to this message.
        /// </summary>
        private ExecuteTransactionReq transaction = new ExecuteTransactionReq();
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            var mesAdapter = new NPGMessagesAdapter();
            transaction.MessageTypeID = MessageTypeConstants.MT1100;
            transaction.PAN = requestParameter.PAN;
            transaction.DateExpiration = requestParameter.DateExpiration;
            transaction.CurrencyCodeTrxn = requestParameter.CurrencyCode;
            // The trace number is a random value from 0 to 999999, zero-padded to six digits, so
            // 4217 becomes "004217".
            Random random = new Random(DateTime.Now.Millisecond);
            transaction.SystemTraceNr = random.Next(0, 1000000).ToString("D6");
            FillDataForNPG();
            var request = mesAdapter.ConvertToExternalRequest(transaction, MessageFormat.NPG);
            var mesResponse = HostsCommunicatorEngine.NPGCommunicator.Instance.SendMessage(request);
            var response = new ExecuteTransactionRes();
            mesAdapter.ConvertFromExternalResponse(mesResponse, response);
            // Any action code other than the MiGS success code becomes a system exception carrying
            // the host's own message text.
            if (response.ActionCode != MiGSConstants.SuccessActionCode)
            {
                throw new SOLRANEXSystemException(response.Message);
            }
            // CurrencyCode goes through Convert.ToInt32, so it must be a numeric currency code for
            // the decimal-fraction lookup to work.
            int decimalFraction = CurrencyManagement.GetDecimalFraction(Convert.ToInt32(requestParameter.CurrencyCode));
            // The host amount is in minor units and is scaled by the currency's decimal fraction.
            responseParameter.Amount = SOLRANEX.Utilities.AmountConverter.ConvertFromPiaster(Convert.ToDecimal(response.AmountTrxn), decimalFraction);
            responseParameter.Success = true;
        }

        private void FillDataForNPG()
        {
            // The acquirer terminal id wins when it is set; otherwise the numeric TerminalId is
            // formatted with "0", so no decimals or grouping appear.
            transaction.AcquirerTerminalId = !string.IsNullOrWhiteSpace(requestTerminal.AcquirerTerminalId) ? requestTerminal.AcquirerTerminalId : requestTerminal.TerminalId.ToString("0");
            // A null category code leaves CardAcceptorBusinessCode null.
            transaction.CardAcceptorBusinessCode = requestMerchant.CategoryCodeId?.ToString();
            var state = string.Empty;
            var country = string.Empty;
            // State and country fall back to empty strings when the id is absent or has no match
            // in the cached lists.
            if (requestMerchant.StateId.HasValue)
            {
                var stateObj = Framework.Manager.CacheManager.Instance.StateList.FirstOrDefault(s => s.Id == requestMerchant.StateId);
                if (stateObj != null)
                {
                    state = stateObj.Name;
                }
            }
            if (requestMerchant.CountryId.HasValue)
            {
                var countryObj = Framework.Manager.CacheManager.Instance.CountryList.FirstOrDefault(s => s.Id == requestMerchant.CountryId);
                if (countryObj != null)
                {
                    country = countryObj.Iso;
                }
            }
            // The merchant-name field is built from fixed-width pieces in this order: name 22,
            // state 13, three blanks, country ISO 2, which adds up to 40 characters.
            var merchantName = string.Format("{0}{1}{2}{3}",
                                              requestMerchant.MerchantName.PadRightExact(22),
                                               state.PadRightExact(13),
                                                string.Empty.PadRightExact(3),
                                                 country.PadRightExact(2));
            transaction.MerchantName = merchantName;
            transaction.AcquiringInstID = requestMerchant.AcquirerId;
            // A null BankId is sent as "0".
            transaction.BankId = requestMerchant.BankId.GetValueOrDefault().ToString();
            // The lookup uses bankId, with null treated as 0; when no configuration is found,
            // NPGAcquirerCode stays unset.
            var npgBankConfig = Framework.Manager.CacheManager.Instance.GetBankConfiguration(bankId ?? 0);
            if (npgBankConfig != null)
            {
                transaction.NPGAcquirerCode = npgBankConfig.NPGECommerceAcquirerCode;

            }
        }


    }
}
