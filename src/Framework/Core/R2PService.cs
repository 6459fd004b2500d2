using Common.Constants;
using Common.Message.CubeMessages;
using Common.Message.IntegrationMessages.PWMS;
using Framework.Definitions;
using Newtonsoft.Json;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.Security;
using System;
using System.Collections.Generic;

namespace Framework.Core
{
    /// <summary>Sends a request to pay from the merchant's wallet to a consumer's mobile through the wallet system (PWMS), signed with the channel key.</summary>
    public class R2PService : CubeOperationBase<R2PReq, R2PRes>
    {
        protected override void Execute(R2PReq requestParameter, R2PRes responseParameter)
        {
            var request = new R2PRequest
            {
                ChannelId = CubePwmsChannelId,
                MID = requestParameter.MerchantId,
                TID = requestParameter.TerminalId,
                MobileNumber = requestParameter.MobileNumber,
                Amount = requestParameter.Amount,
                Currency = requestParameter.Currency,
                ISOQR = requestParameter.ISOQR,
                MerchantReference = requestParameter.MerchantReference,
                Tip = requestParameter.Tip,
                ConvenienceFeeFixed = requestParameter.ConvenienceFeeFixed,
                ConvenienceFeePercentage = requestParameter.ConvenienceFeePercentage,
                BillNumber = requestParameter.BillNumber,
                CustomerLabel = requestParameter.CustomerLabel,
                LoyaltyNumber = requestParameter.LoyaltyNumber,
                PurposeOfTransaction = requestParameter.PurposeOfTransaction,
                Validity = requestParameter.Validity,
                TxnId = requestParameter.TxnId,
                ConsumerMobileNumber = requestParameter.ConsumerMobileNumber,
                PayeeNote = requestParameter.PayeeNote,
                PayerMessage = requestParameter.PayerMessage
            };
            var hashParameters = new Dictionary<string, string>
            {
                { SecureHashKeys.Amount.ToString(), request.Amount.ToString("N2") },
                { SecureHashKeys.MID.ToString(), request.MID },
                { SecureHashKeys.TID.ToString(), request.TID },
                { SecureHashKeys.ChannelId.ToString(), request.ChannelId.ToString() }
            };
            request.SecureHash = SecureHash.GenerateSecureHash(SecureHashGenerator.ComposeData(hashParameters), CubePwmsSecretKey);
            responseParameter.ExternalRequest = ExternalRequest = JsonConvert.SerializeObject(request);
            var reply = PWMSCommunicator.Instance.SendRequest<R2PResponse>(request, PWMSCommunicatorActions.RequestToPay, RequestLanguage);
            responseParameter.ExternalResponse = ExternalResponse = JsonConvert.SerializeObject(reply);
            responseParameter.Message = reply.Message;
            responseParameter.ReceiverName = reply.ReceiverName;
            responseParameter.ReceiverScheme = reply.ReceiverScheme;
            responseParameter.MName = reply.MName;
            responseParameter.ISOQR = reply.ISOQR;
            responseParameter.SystemReference = reply.SystemReference;
            responseParameter.Success = reply.Success ? SuccessEnum.Success : SuccessEnum.Fail;
        }

        protected override void FillErrorResponse(R2PRes responseParameter, Exception ex)
        {
            base.FillErrorResponse(responseParameter, ex);
            responseParameter.Message = MwServerConstants.ServerConnectionError;
        }
    }
}
