/*
 * Starts the transfer-after-delivery settlement of one transaction at once. CheckRequiredFields
 * confirms the transaction exists and loads its transfer-after-delivery status. A missing status
 * is rejected with CantSettleUndeliveredTransaction. ExecuteInternal hands that status to the
 * background job, except that a failed status not yet retried is first copied into a new retry
 * record, linked to the original, and that copy is transferred instead.
 */
namespace SOLRANEX.PayLinkManagement
{
    using Common.Constants;
    using Common.DbPropertyLayer;
    using Common.Exceptions;
    using Common.Message.FinancialTransactions;
    using DBHelper;
    using Framework.Core;
    using System;

    public class FinancialTransactionsOperationSettleNowService : FinancialTransactionsOperationSettleNowService<SettleNowReq, SettleNowRes> 
    { }

    public class FinancialTransactionsOperationSettleNowService<T, R> : PayLinkOperationBase<T, R>
       where T : SettleNowReq, new()
       where R : SettleNowRes, new()
    {
        /// <summary>
        /// Loaded in CheckRequiredFields, which throws when it is null, so ExecuteInternal depends
        /// on that call having run first.
        /// </summary>
        private MomoPayTransferAfterDeliveryStatus momoPayTransferAfterDeliveryStatus;

        protected override void CheckRequiredFields(T requestParameter)
        {
            Transaction transaction = TransactionDBHelper.GetTransaction(requestParameter.TransactionId);

            if (transaction == null)
                throw new SOLRANEXBusinessException(MwServerConstants.TransactionNotFound);

            momoPayTransferAfterDeliveryStatus = FinancialTransactionsOperationDbHelper.GetMomoPayTransferAfterDeliveryStatusByTransactionId(requestParameter.TransactionId);
            if (momoPayTransferAfterDeliveryStatus == null)
                throw new SOLRANEXBusinessException(MwServerConstants.CantSettleUndeliveredTransaction);
        }

        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            // A retry record is created only when the status is Failed and RetryId is empty. A
            // failed status that already has a retry, or any other status, is transferred as it
            // stands.
            if (momoPayTransferAfterDeliveryStatus.Status == MomoPayTransferAfterDeliveryStatusEum.Failed && !momoPayTransferAfterDeliveryStatus.RetryId.HasValue)
            {
                // The copy carries every field except Id, with TransferDateTime set to now. Status
                // stays Failed, and RetryId copies the empty value.
                MomoPayTransferAfterDeliveryStatus retry = new MomoPayTransferAfterDeliveryStatus
                {
                    TransactionId = momoPayTransferAfterDeliveryStatus.TransactionId,
                    TransferDateTime = DateTime.Now,
                    Status = momoPayTransferAfterDeliveryStatus.Status,
                    CallBackRequestURL = momoPayTransferAfterDeliveryStatus.CallBackRequestURL,
                    CurrencyId = momoPayTransferAfterDeliveryStatus.CurrencyId,
                    MerchantRefId = momoPayTransferAfterDeliveryStatus.MerchantRefId,
                    BankId = momoPayTransferAfterDeliveryStatus.BankId,
                    IsSettled = momoPayTransferAfterDeliveryStatus.IsSettled,
                    NetAmount = momoPayTransferAfterDeliveryStatus.NetAmount,
                    RefundAmount = momoPayTransferAfterDeliveryStatus.RefundAmount,
                    RefundDeliveryAmount = momoPayTransferAfterDeliveryStatus.RefundDeliveryAmount,
                    RefundedLogisticFees = momoPayTransferAfterDeliveryStatus.RefundedLogisticFees,
                    HoldReason = momoPayTransferAfterDeliveryStatus.HoldReason,
                    SettlementTransactionId = momoPayTransferAfterDeliveryStatus.SettlementTransactionId,
                    HoldRequestRefId = momoPayTransferAfterDeliveryStatus.HoldRequestRefId,
                    RetryId = momoPayTransferAfterDeliveryStatus.RetryId
                };
                // Saving the copy returns its new id.
                long retryId = MomoPayTransferAfterDeliveryStatusDbHelper.SaveMomoPayTransfetAfterDeliveryStatus(retry);
                // The new id becomes both the copy's Id and the original's RetryId. This links the
                // pair, so this branch is skipped on a later call for the same original.
                momoPayTransferAfterDeliveryStatus.RetryId = retry.Id = retryId;
                // Saves the original again so the link is stored.
                MomoPayTransferAfterDeliveryStatusDbHelper.SaveMomoPayTransfetAfterDeliveryStatus(momoPayTransferAfterDeliveryStatus);
                // The new retry record is transferred, not the failed original.
                Framework.Core.BackgroundJobs.MomoPayTransferAfterDeliveryBgJob.Transfer(retry);
            }
            else
                Framework.Core.BackgroundJobs.MomoPayTransferAfterDeliveryBgJob.Transfer(momoPayTransferAfterDeliveryStatus);
            // Success only means the job was called; it says nothing about the transfer's outcome.
            responseParameter.Success = true;
        }
    }
}
