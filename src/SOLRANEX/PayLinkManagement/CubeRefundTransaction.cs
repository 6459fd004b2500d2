using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Common.Message.IntegrationMessages;
using Framework.Core;
using Newtonsoft.Json;
using SOLRANEX.DBHelper;
using System;
using System.Linq;
using Transaction = Common.DbPropertyLayer.Transaction;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// Refunds a sub-merchant's share of a card payment at the card host that took it; an approved refund is stored as a card
    /// refund transaction of the merchant and recorded on the share.
    /// </summary>
    public class CubeRefundTransaction : CubeOperationBase<CubeRefundReq, CubeRefundRes>
    {
        private const int CardRefundTransactionType = 2;

        protected override void Execute(CubeRefundReq requestParameter, CubeRefundRes responseParameter)
        {
            var transaction = TransactionDBHelper.GetTransaction(requestParameter.TransactionId);
            var merchant = MerchantDBHelper.GetMerchantByMerchantId(requestParameter.MerchantId, false);
            var terminal = TerminalDBHelper.GetTerminalByTerminalId(requestParameter.TerminalId);
            if (transaction == null || merchant == null || transaction.MerchantRefId != merchant.MerchantRefId)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.TransactionNotFound);
            }
            var host = transaction.HostRefId == null ? null : MWServer.Instance.HostsFactory.GetHost(transaction.HostRefId.Value);
            if (host == null)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.HostNotExist);
            }
            long amount = requestParameter.TransactionAmount + requestParameter.TransactionDeliveryAmount + requestParameter.TransactionLogisticFees
                + requestParameter.TransactionDiscountAmount;
            var request = new CardRefundReq { OriginalReference = transaction.ExternalReceiptNo, Amount = amount, Currency = transaction.CurrencyId };
            ExternalRequest = JsonConvert.SerializeObject(request);
            var reply = host.SendMessage(request);
            ExternalResponse = JsonConvert.SerializeObject(reply);
            responseParameter.ActionCode = reply.ActionCode;
            if (reply.ActionCode != MiGSConstants.SuccessActionCode)
            {
                throw new SOLRANEXBusinessException(reply.Message ?? MwServerConstants.ErrorInReadingMessageFromServer);
            }
            responseParameter.TransactionId = TransactionDBHelper.SaveTransaction(new Transaction
            {
                MerchantRefId = transaction.MerchantRefId,
                TerminalNodeId = terminal?.NodeId ?? transaction.TerminalNodeId,
                TxnTypeId = CardRefundTransactionType,
                TransactionMethodId = transaction.TransactionMethodId,
                Amount = amount,
                CurrencyId = transaction.CurrencyId,
                ResponseCode = (int)ResponseCode.SUCCESSFUL_TRANSACTION,
                Mobile = transaction.Mobile,
                ExternalReceiptNo = transaction.ExternalReceiptNo,
                Date = DateTime.Now
            }).ToString();
            var share = MomoPaySettelmentAfterDeliveryDbHelper.GetAllMasterTransactionSubMerchantsData(requestParameter.MasterTransactionId)
                .First(x => !x.IsRefund && x.TransactionId == requestParameter.TransactionId);
            MomoPaySettelmentAfterDeliveryDbHelper.SaveRefund(share.Id, requestParameter.TransactionAmount, requestParameter.TransactionDeliveryAmount,
                requestParameter.TransactionLogisticFees, requestParameter.TransactionCommissionAmount, requestParameter.TransactionDiscountAmount);
            responseParameter.Success = true;
        }
    }
}
