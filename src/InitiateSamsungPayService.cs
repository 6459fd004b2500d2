/*
 * Starts a Samsung Pay web payment for a pay-link request. It checks the amount, picks the bank's
 * CyberSource account that has a Samsung Pay service id, and picks the first e-commerce host that
 * passes the bank configuration check. It then sends a create-transaction message through the
 * Generic-format host. If the reply is "0"/"SUCCESS", it stores the chosen host ids on the request
 * and saves a pending 3-D Secure record keyed by a new GUID. It returns a wallet-check URL that
 * carries the same GUID. Merchant, terminal, channel and bank id come from the inherited fields
 * requestMerchant, requestTerminal, merchantChannel and bankId.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages;
using Common.Message.CubeMessages.PayLink;
using Common.Message.IntegrationMessages;
using Common.Message.IntegrationMessages.Samsung;
using Framework.Core;
using Framework.Definitions;
using Framework.Manager;
using Newtonsoft.Json;
using SOLRANEX.Adapters;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using static Common.Constants.SamsungConstants;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// Closes the generic service over the base Samsung Pay request and response types, so it can
    /// be used without type arguments.
    /// </summary>
    public class InitiateSamsungPayService : InitiateSamsungPayService<InitiateSamsungPayReq, InitiateSamsungPayRes>
    {

    }
    public class InitiateSamsungPayService<T, R> : PayLinkOperationBase<T, R>
         where T : InitiateSamsungPayReq, new()
         where R : InitiateSamsungPayRes, new()
    {
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            // Zero and negative amounts are rejected here; any positive amount passes.
            if (requestParameter.AmountTrxn <= 0)
            {

                throw new SOLRANEXBusinessException(MwServerConstants.InvalidAmount);
            }
            var cyberSourceAccounts = CyberSourceAccountDBHelper.GetCyberSourceAccountByMerchantRefId(merchantChannel.MerchantRefIdForSupportServices,requestMerchant.BankId.Value);
            // Takes the first account, in the order the helper returns them, that has a non-blank
            // Samsung Pay service id; null here means none had one.
            var bankCyberSource = cyberSourceAccounts.FirstOrDefault(s => !string.IsNullOrWhiteSpace(s.SamsungPayServiceId));
            if (bankCyberSource == null || string.IsNullOrWhiteSpace(bankCyberSource.SamsungPayServiceId))
            {
                throw new SOLRANEXBusinessException(GetErrorMessage(ErrorMessagesEnum.HostNotDefaultForBank));

            }
            var bank = MWServer.Instance.BankFactory.GetBank(bankId);


            if (bank == null || bank.HostsOrderEcommerce == null || !bank.HostsOrderEcommerce.Any())
            {
                throw new SOLRANEXBusinessException(GetErrorMessage(ErrorMessagesEnum.HostNotDefaultForBank));
            }
            // The loop assigns hostId before testing it, so on break this holds the first valid
            // host. For hosts [5, 7, 9] where only 7 passes, it ends as 7. If none pass, the throw
            // below runs and the value is never used.
            int cybersourceHostId = 0;
            List<int> hosts = bank.HostsOrderEcommerce;
            if (hosts != null && hosts.Any())
            {
                bool isHostValid = false;
                var bankConfiguration = CacheManager.Instance.GetBankConfiguration(requestMerchant.BankId.Value);

                foreach (var hostId in hosts)
                {
                    isHostValid = ValidateHostWithBankConfg(hostId, true, bankConfiguration, requestMerchant, true);
                    cybersourceHostId = hostId;
                    if (isHostValid)
                    {
                        break;
                    }
                }
                if (!isHostValid)
                {
                    throw new SOLRANEXBusinessException(GetErrorMessage(ErrorMessagesEnum.HostNotDefaultForBank));
                }
            }

            // A blank currency falls back to the default web-terminal currency; the same value is
            // later stored on the 3DS record.
            if (string.IsNullOrWhiteSpace(requestParameter.CurrencyCodeTrxn))
            {
                requestParameter.CurrencyCodeTrxn = MwServerConstants.DefaultWebTerminalCurrencyCode;
            }

            // The chosen CyberSource host is used only for its Samsung Pay SDK script URL; the
            // message itself goes through the Generic-format host below.
            var cyberSourceHost = MWServer.Instance.HostsFactory.HostsList.FirstOrDefault(s => s.HostID == cybersourceHostId);
            var hostWithVariables = MWServer.Instance.HostsFactory.GetHostByMessageFormat(MessageFormat.Generic);
            if (hostWithVariables == null)
            {
                throw new SOLRANEXBusinessException(GetErrorMessage(ErrorMessagesEnum.HostNotDefaultForBank));
            }
            var messagesAdapter = MessagesAdapter.CreateAdapter(hostWithVariables.MessageType, hostWithVariables.MessageFormat);
            messagesAdapter.IsWebRequest = true;
            messagesAdapter.TransactionMerchant = requestMerchant;
            messagesAdapter.TransactionTerminal = requestTerminal;
            messagesAdapter.MerchantChannel = merchantChannel;
            messagesAdapter.SamsungTxnTypeId = SamsungConstants.TrasnactionType.WEB;
            messagesAdapter.SamsungServiceId = bankCyberSource.SamsungPayServiceId;
            // This GUID ties together the two URLs, the saved 3DS record and the token the
            // wallet-check page receives.
            Guid newTxnId = Guid.NewGuid();
            // Built as
            // {LightboxURL}/ThreeDSChecker/CheckWallet?token={guid}&MID={MerchantId}&TID={TerminalId}
            // and returned to the caller.
            string threeDSURL = Framework.Manager.SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.LightboxURL)
                             + "/ThreeDSChecker/CheckWallet?"
                              + "token=" + newTxnId
                              + "&MID=" + requestMerchant.MerchantId
                              + "&TID=" + requestTerminal.TerminalId;

            // Same shape as the URL above but pointing at Process3DS; it is sent to the host as
            // ResponseUrl and stored on the 3DS record.
            string responseUrl = Framework.Manager.SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.LightboxURL)
                          + "/ThreeDSChecker/Process3DS?"
                           + "token=" + newTxnId
                           + "&MID=" + requestMerchant.MerchantId
                           + "&TID=" + requestTerminal.TerminalId;

            var request = messagesAdapter.ConvertToExternalRequest(new ExecuteTransactionReq()
            {
                AmountTrxn = requestParameter.AmountTrxn.ToString(),
                CurrencyCodeTrxn = requestParameter.CurrencyCodeTrxn,
                ResponseUrl = responseUrl
            }, hostWithVariables.MessageFormat);
            var response = hostWithVariables.SendMessage(request, new SamsungConfigurations
            {
                 SamsungTransactionType= SamsungConstants.TrasnactionType.WEB, 
                 IsWebRequest=true
            });
            // A direct cast, so a reply of another type throws InvalidCastException instead of
            // reaching the null check.
            var samsungResponse = (SharedRes)response;
            if (samsungResponse == null || string.IsNullOrWhiteSpace(samsungResponse.Response))
            {
                throw new SOLRANEXSystemException(MwServerConstants.ErrorInReadingMessageFromServer);
            }
            var createTransactionRes = JsonConvert.DeserializeObject<CreateTransactionRes>(samsungResponse.Response);
            if (createTransactionRes == null)
            {
                throw new SOLRANEXSystemException(MwServerConstants.ErrorInReadingMessageFromServer);
            }
            // Success needs resultCode exactly "0" and resultMessage exactly "SUCCESS"
            // (case-sensitive); otherwise the host's message becomes the exception text.
            if (string.IsNullOrWhiteSpace(createTransactionRes.resultCode) || createTransactionRes.resultCode != "0" || createTransactionRes.resultMessage != "SUCCESS")
            {
                throw new SOLRANEXSystemException(createTransactionRes.resultMessage);
            }
            // Set before Create3DSTxn, which receives requestParameter, so both host ids are
            // available when the record is created.
            requestParameter._3dHostId = cybersourceHostId;
            requestParameter.WalletHostId = hostWithVariables.HostID;

            // Command holds the re-serialized create-transaction reply, MerchTxnRef holds the
            // Samsung Pay service id, and OrderInfo holds the language constant matching the
            // request language.
            ThreeDSTrxn threeDSTrxn = new ThreeDSTrxn
            {
                ReturnURL = requestParameter.ReturnURL,
                ResponseURL = responseUrl,
                GatewayType = ThreeDSGatewayType.CyberSourceSamsung.ToString(),
                Currency = requestParameter.CurrencyCodeTrxn,
                Amount = requestParameter.AmountTrxn,
                PaymentServerURL = cyberSourceHost.SamsungPaySDKJS,
                MerchTxnRef = (bankCyberSource.SamsungPayServiceId),
                OrderInfo = this.RequestLanguage == CUBELang.AR ? SamsungConstants.ArabicLang : SamsungConstants.EnglishLang,
                Command = JsonConvert.SerializeObject(createTransactionRes),
            };
            // The record is created only after a successful host reply, so a failed call leaves no
            // pending 3DS record.
            Create3DSTxn(requestParameter, threeDSTrxn, newTxnId, ThreeDSTxnStatus.Pending);
            responseParameter.ThreeDSUrl = threeDSURL;
            responseParameter.Success = true;

        }
    } 

}
