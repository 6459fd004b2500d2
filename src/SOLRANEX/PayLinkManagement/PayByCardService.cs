/*
 * Runs a card payment for a pay link request, either handing it to the 3-D Secure server or
 * sending it straight to the card switch. CheckRequiredFields collects field errors, and
 * GetRequestForLog gives a masked serialization for logging. ExecuteInternal chooses a path using
 * the requestMerchant and requestTerminal fields. On the direct path the request is translated by
 * the NPG adapter, sent, and logged with the card masked. It is then saved as a transaction
 * whatever the outcome, and a failed reply throws with the switch's message.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages;
using Common.Message.CubeMessages.PayLink;
using Common.Message.IntegrationMessages.ThreeDSServer;
using Framework.Core;
using Framework.Definitions;
using Framework.Manager;
using Newtonsoft.Json;
using SOLRANEX.Adapters;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.Utilities;
using System;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// A card sale (or an authorisation, with AuthorizeOnly) on the caller's terminal through the card switch, stored as a
    /// transaction. Where the merchant enforces 3-D Secure for the amount, the sale waits on the 3-D Secure server instead,
    /// which keeps the request and gives back the token the pay page continues with.
    /// </summary>
    public class PayByCardService<T, R> : PayLinkOperationBase<T, R>
        where T : PayByCardReq, new()
        where R : PayByCardRes, new()
    {
        protected override void CheckRequiredFields(T requestParameter)
        {
            // Every check runs, so a request missing several fields gets an error for each. Zero
            // and negative amounts both fail.
            if (requestParameter.AmountTrxn <= 0)
            {
                errors.Add(MwServerConstants.AmountTrxn);
            }
            if (string.IsNullOrWhiteSpace(requestParameter.PAN))
            {
                errors.Add(MwServerConstants.PAN);
            }
            if (string.IsNullOrWhiteSpace(requestParameter.DateExpiration))
            {
                errors.Add(MwServerConstants.DateExpiration);
            }
            if (string.IsNullOrWhiteSpace(requestParameter.cvv2))
            {
                errors.Add(MwServerConstants.CardSecurityCode);
            }
        }

        protected override string GetRequestForLog(T requestParameter)
        {
            // The PAN and CVV2 are masked or cleared only for the serialization and then put back,
            // because the same request object goes on to be processed.
            var pan = requestParameter.PAN;
            var cvv2 = requestParameter.cvv2;
            requestParameter.PAN = pan.MaskCard();
            requestParameter.cvv2 = null;
            var log = JsonConvert.SerializeObject(requestParameter);
            requestParameter.PAN = pan;
            requestParameter.cvv2 = cvv2;
            return log;
        }

        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            // A positive CurrencyCodeTrxn is used as given. Zero or less falls back to the bank's
            // DefaultCurrency parameter, which must parse as an integer.
            int currency = requestParameter.CurrencyCodeTrxn > 0 ? requestParameter.CurrencyCodeTrxn
                : Convert.ToInt32(SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.DefaultCurrency, bankId));
            // With no threshold set, the limit counts as 0, so an enforcing merchant sends every
            // payment through 3-D Secure. An amount equal to the threshold also qualifies, such as
            // 500 with a threshold of 500.
            if (requestMerchant.Enforce3DSecure && requestParameter.AmountTrxn >= requestMerchant.AmountEnforce3DS.GetValueOrDefault())
            {
                // The request is serialized into OriginalRequest for the 3-D Secure server to
                // hold. The caller gets only the token.
                var threeDS = ThreeDSCommunicator.Instance.SendRequest<GetThreeDSTxnRes>(new CreateThreeDSTxnReq
                {
                    MerchantID = requestParameter.MerchantId,
                    Amount = requestParameter.AmountTrxn,
                    Currency = currency.ToString(),
                    ResponseURL = requestParameter.ReturnURL,
                    OriginalRequest = JsonConvert.SerializeObject(requestParameter)
                }, ThreeDSServerCommunicatorActions.CreateThreeDSTxn, RequestLanguage);
                if (threeDS.Success != SuccessEnum.Success)
                {
                    throw new SOLRANEXSystemException(threeDS.Message);
                }
                responseParameter.ThreeDSTransactionToken = threeDS.ThreeDSTrxn.ThreeDSTxnGuid;
                responseParameter.Success = true;
                return;
            }

            var adapter = new NPGMessagesAdapter();
            var transaction = new ExecuteTransactionReq
            {
                MessageTypeID = requestParameter.AuthorizeOnly ? MessageTypeConstants.MT100 : MessageTypeConstants.MT200,
                PAN = requestParameter.PAN,
                DateExpiration = requestParameter.DateExpiration,
                cvv2 = requestParameter.cvv2,
                AmountTrxn = AmountConverter.ConvertToPiaster(requestParameter.AmountTrxn, CurrencyManagement.GetDecimalFraction(currency)).ToString(),
                CurrencyCodeTrxn = currency.ToString(),
                SystemTraceNr = new Random().Next(0, 1000000).ToString("D6"),
                AcquirerTerminalId = !string.IsNullOrWhiteSpace(requestTerminal.AcquirerTerminalId) ? requestTerminal.AcquirerTerminalId : requestTerminal.TerminalId.ToString("0"),
                CardAcceptorBusinessCode = requestMerchant.CategoryCodeId?.ToString(),
                MerchantName = requestMerchant.MerchantName,
                AcquiringInstID = requestMerchant.AcquirerId
            };
            var response = new ExecuteTransactionRes();
            var request = adapter.ConvertToExternalRequest(transaction, MessageFormat.NPG);
            var reply = NPGCommunicator.Instance.SendMessage(request);
            // Masking happens after sending, so only the logged copy loses the card number and
            // CVV2.
            request.PAN = request.PAN.MaskCard();
            request.CVV2 = null;
            ExternalRequest = JsonConvert.SerializeObject(request);
            ExternalResponse = JsonConvert.SerializeObject(reply);
            adapter.ConvertFromExternalResponse(reply, response);
            int responseCode;
            // The transaction is saved before the outcome is checked, so failed payments are
            // stored too. ResponseCode holds the action code when it is numeric, and RRN holds the
            // reference number when it is numeric.
            long id = CardTransactionDBHelper.SaveTransaction(new Common.DbPropertyLayer.Transaction
            {
                MerchantRefId = requestMerchant.MerchantRefId,
                TerminalNodeId = requestTerminal.NodeId,
                TxnTypeId = (int)(requestParameter.AuthorizeOnly ? CardTransactionType.Authorization : CardTransactionType.Purchase),
                TransactionMethodId = (int)TrxnTypeMethodEnum.PayLink,
                MessageTypeId = transaction.MessageTypeID,
                Amount = long.Parse(transaction.AmountTrxn),
                CurrencyId = currency,
                ResponseCode = int.TryParse(response.ActionCode, out responseCode) ? responseCode : (int?)null,
                CardNo = requestParameter.PAN.MaskCard(),
                CardHolderName = requestParameter.CardHolderName,
                HostRefId = NPGCommunicator.Instance.Host.HostRefId,
                RRN = decimal.TryParse(response.UniqueReferenceNumber, out decimal rrn) ? rrn : (decimal?)null,
                STAN = transaction.SystemTraceNr,
                AuthCode = response.AuthCode,
                ExternalReceiptNo = response.UniqueReferenceNumber,
                MerchantReference = requestParameter.MerchantReference
            });
            // TransactionLogId and ActionCode are set before the success check, so they are filled
            // even when a failed reply throws.
            TransactionLogId = id;
            responseParameter.ActionCode = response.ActionCode;
            if (response.Success != SuccessEnum.Success)
            {
                throw new SOLRANEXSystemException(response.Message);
            }
            responseParameter.SystemReference = id.ToString();
            responseParameter.NetworkReference = response.UniqueReferenceNumber;
            responseParameter.AuthCode = response.AuthCode;
            responseParameter.ReceiptNumber = transaction.SystemTraceNr;
            responseParameter.Success = true;
        }
    }
}
