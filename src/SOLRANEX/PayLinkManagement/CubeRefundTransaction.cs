using Common.Constants;
using Common.Exceptions;
using Common.Message.CubeMessages;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using SOLRANEX.DBHelper;
using System;
using System.Linq;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// Refunds a sub-merchant's share of a card payment at the card switch that took it, as a card refund of the share's transaction
    /// (by its RRN); an approved refund is stored as a card refund of that transaction and recorded on the share.
    /// </summary>
    public class CubeRefundTransaction : CubeOperationBase<CubeRefundReq, CubeRefundRes>
    {
        protected override void Execute(CubeRefundReq requestParameter, CubeRefundRes responseParameter)
        {
            var transaction = TransactionDBHelper.GetTransaction(requestParameter.TransactionId);
            var merchant = MerchantDBHelper.GetMerchantByMerchantId(requestParameter.MerchantId, false);
            // The share's own merchant asks for it (MTNRefundService), or the master merchant of its payment (MomoPayRefundTransferService).
            if (transaction == null || merchant == null || (transaction.MerchantRefId != merchant.MerchantRefId
                && TransactionDBHelper.GetTransaction(requestParameter.MasterTransactionId)?.MerchantRefId != merchant.MerchantRefId))
            {
                throw new SOLRANEXBusinessException(MwServerConstants.TransactionNotFound);
            }
            long amount = requestParameter.TransactionAmount + requestParameter.TransactionDeliveryAmount + requestParameter.TransactionLogisticFees
                + requestParameter.TransactionDiscountAmount;
            var reply = new ExecuteTransaction { AllowAnonymous = true }.ExecuteOperation(new ExecuteTransactionReq
            {
                MessageTypeID = MiGSConstants.MTID,
                ProcessingCode = MiGSConstants.refundPC,
                HostID = transaction.HostRefId.GetValueOrDefault(),
                OriginalTransactionId = transaction.ID,
                TransactionNo = Convert.ToString(transaction.RRN),
                AmountTrxn = amount.ToString(),
                CurrencyCodeTrxn = Convert.ToString(transaction.CurrencyId)
            });
            responseParameter.ActionCode = reply.ActionCode;
            if (reply.ActionCode != MiGSConstants.SuccessActionCode)
            {
                throw new SOLRANEXBusinessException(reply.MWMessage ?? reply.Message ?? MwServerConstants.ErrorInReadingMessageFromServer);
            }
            responseParameter.TransactionId = reply.SystemReference.ToString();
            var share = MomoPaySettelmentAfterDeliveryDbHelper.GetAllMasterTransactionSubMerchantsData(requestParameter.MasterTransactionId)
                .First(x => !x.IsRefund && x.TransactionId == requestParameter.TransactionId);
            MomoPaySettelmentAfterDeliveryDbHelper.SaveRefund(share.Id, requestParameter.TransactionAmount, requestParameter.TransactionDeliveryAmount,
                requestParameter.TransactionLogisticFees, requestParameter.TransactionCommissionAmount, requestParameter.TransactionDiscountAmount);
            responseParameter.Success = true;
        }
    }
}
