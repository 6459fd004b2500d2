/*
 * Keeps the split settlement of MoMo Pay master transactions. Each sub-merchant's share is written
 * together with an AMSTransactions row holding its net amount. Refunds are recorded as extra rows
 * that point back to the share through DeliveryOriginalId. Transfer status rows track the payout
 * of each share through ready, hold and retry states. Settling a share flags both its
 * AMSTransactions row and its non-refund share rows, using the two SetSettled methods. The cached
 * merchant list gives the MoMo Pay flag and account of every merchant that is not deleted.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using System;
using System.Collections.Generic;

namespace SOLRANEX.DBHelper
{
    public static class AMSTransactionsDBHelper
    {
        public static AMSTransactions GetAMSTransactionByTxnId(long txnId)
        {
            // Matches on TxnId, the sub-merchant transaction id that SaveShare writes into this
            // table.
            return DataAccess.QueryFirst<AMSTransactions>("select * from \"AMSTransactions\" where \"TxnId\" = @txnId", new { txnId });
        }

        public static void SetSettled(long txnId)
        {
            // Only flips IsSettled; the net amount written at share time is left as it is.
            DataAccess.Execute("update \"AMSTransactions\" set \"IsSettled\" = true where \"TxnId\" = @txnId", new { txnId });
        }
    }

    public static class MomoPaySettelmentAfterDeliveryDbHelper
    {
        public static List<MomoPaySettelmentAfterDelivery> GetByMasterTxnIdAndMerchantRefId(long masterTransactionId, int merchantRefId)
        {
            // Refund rows copy MasterTransactionId and MerchantRefId from their share, so this
            // returns a merchant's share and its refunds together, in insertion order.
            return DataAccess.Query<MomoPaySettelmentAfterDelivery>("select * from \"MomoPaySettelmentAfterDelivery\" where \"MasterTransactionId\" = @masterTransactionId"
                + " and \"MerchantRefId\" = @merchantRefId order by \"Id\"", new { masterTransactionId, merchantRefId });
        }

        public static List<MomoPaySettelmentAfterDelivery> GetAllMasterTransactionSubMerchantsData(long masterTransactionId)
        {
            // Returns the shares and refunds of every sub-merchant under the master transaction,
            // ordered by Id.
            return DataAccess.Query<MomoPaySettelmentAfterDelivery>("select * from \"MomoPaySettelmentAfterDelivery\" where \"MasterTransactionId\" = @masterTransactionId"
                + " order by \"Id\"", new { masterTransactionId });
        }

        /// <summary>The refunds of a share.</summary>
        public static List<MomoPaySettelmentAfterDelivery> GetSettelmentAfterDeliveryTransactionsByOriginalId(long originalId)
        {
            // Only rows flagged IsRefund are returned; a share row also carries its own Id in
            // DeliveryOriginalId, so this flag is what keeps it out of the result.
            return DataAccess.Query<MomoPaySettelmentAfterDelivery>("select * from \"MomoPaySettelmentAfterDelivery\" where \"DeliveryOriginalId\" = @originalId"
                + " and \"IsRefund\" order by \"Id\"", new { originalId });
        }

        /// <summary>Stores a sub-merchant's share of a master transaction (its own DeliveryOriginalId) and the AMSTransactions row of its
        /// transaction, whose net amount is the share less its commission.</summary>
        public static void SaveShare(MomoPaySettelmentAfterDelivery share)
        {
            // Both inserts run in one command. The net amount is computed in SQL; for example, an
            // Amount of 10000 with a CommissionAmount of 250 stores 9750. The share takes one
            // value from the Id sequence for both Id and DeliveryOriginalId, so the share points
            // to itself and later refunds can point to that same Id.
            DataAccess.Execute("insert into \"AMSTransactions\" (\"TxnId\", \"MerchantRefID\", \"NetAmount\") values (@TransactionId, @MerchantRefId, @Amount - @CommissionAmount);"
                + " insert into \"MomoPaySettelmentAfterDelivery\" (\"Id\", \"DeliveryOriginalId\", \"MasterTransactionId\", \"TransactionId\", \"MerchantRefId\","
                + " \"TerminalNodeId\", \"Amount\", \"DeliveryAmount\", \"LogisticFeesAmount\", \"CommissionAmount\", \"DiscountAmount\") select n, n, @MasterTransactionId,"
                + " @TransactionId, @MerchantRefId, @TerminalNodeId, @Amount, @DeliveryAmount, @LogisticFeesAmount, @CommissionAmount, @DiscountAmount"
                + " from nextval(pg_get_serial_sequence('\"MomoPaySettelmentAfterDelivery\"', 'Id')) n", share);
        }

        /// <summary>Records a refund of the share originalId.</summary>
        public static void SaveRefund(long originalId, long amount, long deliveryAmount, long logisticFeesAmount, long commissionAmount, long discountAmount)
        {
            // The refund's master, transaction, merchant, terminal and IsSettled values are copied
            // from the share by insert-select. If originalId matches no row, nothing is inserted
            // and no error is raised.
            DataAccess.Execute("insert into \"MomoPaySettelmentAfterDelivery\" (\"MasterTransactionId\", \"TransactionId\", \"MerchantRefId\", \"TerminalNodeId\","
                + " \"DeliveryOriginalId\", \"IsRefund\", \"IsSettled\", \"Amount\", \"DeliveryAmount\", \"LogisticFeesAmount\", \"CommissionAmount\", \"DiscountAmount\")"
                + " select \"MasterTransactionId\", \"TransactionId\", \"MerchantRefId\", \"TerminalNodeId\", \"Id\", true, \"IsSettled\", @amount, @deliveryAmount,"
                + " @logisticFeesAmount, @commissionAmount, @discountAmount from \"MomoPaySettelmentAfterDelivery\" where \"Id\" = @originalId",
                new { originalId, amount, deliveryAmount, logisticFeesAmount, commissionAmount, discountAmount });
        }

        public static void SetSettled(long transactionId)
        {
            // Refund rows of the transaction are left untouched; only its share rows are marked
            // settled.
            DataAccess.Execute("update \"MomoPaySettelmentAfterDelivery\" set \"IsSettled\" = true where \"TransactionId\" = @transactionId and not \"IsRefund\"",
                new { transactionId });
        }
    }

    public static class MomoPayTransferAfterDeliveryStatusDbHelper
    {
        /// <summary>The latest transfer of a sub-merchant's transaction (a retry comes after the transfer it retries).</summary>
        public static MomoPayTransferAfterDeliveryStatus GetByTxnId(long? transactionId)
        {
            // With a null transactionId the equality never holds, so no row is found.
            return DataAccess.QueryFirst<MomoPayTransferAfterDeliveryStatus>("select * from \"MomoPayTransferAfterDeliveryStatus\" where \"TransactionId\" = @transactionId"
                + " order by \"Id\" desc limit 1", new { transactionId });
        }

        /// <summary>A merchant's transfers in a status, queued between from and to when they are given.</summary>
        public static List<MomoPayTransferAfterDeliveryStatus> solranex_GetTransferRequests(long merchantRefId, DateTime? from, DateTime? to, int status)
        {
            // The casts let PostgreSQL type a null parameter; a null from or to drops that bound,
            // and both bounds are inclusive.
            return DataAccess.Query<MomoPayTransferAfterDeliveryStatus>("select * from \"MomoPayTransferAfterDeliveryStatus\" where \"MerchantRefId\" = @merchantRefId"
                + " and \"Status\" = @status and (@from::timestamp is null or \"TransferDateTime\" >= @from) and (@to::timestamp is null or \"TransferDateTime\" <= @to)"
                + " order by \"Id\"", new { merchantRefId, status, from, to });
        }

        /// <summary>A merchant's transfers not paid out yet (ready or held).</summary>
        public static List<MomoPayTransferAfterDeliveryStatus> GetMerchantInitialNotSettleTransactions(long merchantRefId)
        {
            // Rows whose IsSettled flag is already set are excluded even when their status is
            // still Ready or Hold.
            return DataAccess.Query<MomoPayTransferAfterDeliveryStatus>("select * from \"MomoPayTransferAfterDeliveryStatus\" where \"MerchantRefId\" = @merchantRefId"
                + " and not \"IsSettled\" and \"Status\" in (@ready, @hold) order by \"Id\"",
                new { merchantRefId, ready = MomoPayTransferAfterDeliveryStatusEum.Ready, hold = MomoPayTransferAfterDeliveryStatusEum.Hold });
        }

        /// <summary>Inserts a transfer (Id 0) or updates it, and returns its Id.</summary>
        public static long SaveMomoPayTransfetAfterDeliveryStatus(MomoPayTransferAfterDeliveryStatus status)
        {
            // An update changes only the status, settlement, refund-amount, hold-reason and retry
            // columns. Fields such as NetAmount, TransferDateTime and the refunded delivery and
            // logistic amounts keep the values from the insert.
            if (status.Id > 0)
            {
                DataAccess.Execute("update \"MomoPayTransferAfterDeliveryStatus\" set \"Status\" = @Status, \"IsSettled\" = @IsSettled, \"RefundAmount\" = @RefundAmount,"
                    + " \"RefundedCommissionAmount\" = @RefundedCommissionAmount, \"HoldReason\" = @HoldReason, \"SettlementTransactionId\" = @SettlementTransactionId, \"RetryId\" = @RetryId where \"Id\" = @Id", status);
                return status.Id;
            }
            // The new Id comes back through the returning clause and is not written into
            // status.Id, so a caller that saves the same object again must set the Id first, or it
            // inserts a second row.
            return (long)DataAccess.Scalar("insert into \"MomoPayTransferAfterDeliveryStatus\" (\"TransactionId\", \"TransferDateTime\", \"Status\", \"CallBackRequestURL\","
                + " \"CurrencyId\", \"MerchantRefId\", \"BankId\", \"IsSettled\", \"NetAmount\", \"RefundAmount\", \"RefundDeliveryAmount\", \"RefundedLogisticFees\","
                + " \"RefundedCommissionAmount\", \"HoldReason\", \"SettlementTransactionId\", \"HoldRequestRefId\", \"RetryId\") values (@TransactionId, @TransferDateTime,"
                + " @Status, @CallBackRequestURL, @CurrencyId, @MerchantRefId, @BankId, @IsSettled, @NetAmount, @RefundAmount, @RefundDeliveryAmount,"
                + " @RefundedLogisticFees, @RefundedCommissionAmount, @HoldReason, @SettlementTransactionId, @HoldRequestRefId, @RetryId) returning \"Id\"", status);
        }
    }

    public static partial class FinancialTransactionsOperationDbHelper
    {
        /// <summary>
        /// Returns the latest transfer row for the transaction, through the same query as
        /// GetByTxnId.
        /// </summary>
        public static MomoPayTransferAfterDeliveryStatus GetMomoPayTransferAfterDeliveryStatusByTransactionId(long transactionId)
        {
            return MomoPayTransferAfterDeliveryStatusDbHelper.GetByTxnId(transactionId);
        }
    }

    public static class MomoPayHoldRefundRequestDbHelper
    {
        public static void SaveMomoPayHoldRefundRequest(MomoPayHoldRefundRequest request)
        {
            // Writes a new row on every call; no conflict handling applies.
            DataAccess.Execute("insert into \"MomoPayHoldRefundRequest\" (\"MasterTransactionId\", \"TransactionID\", \"MerchantRefID\", \"TerminalNodeId\","
                + " \"RefundTransactionAmount\", \"Status\") values (@MasterTransactionId, @TransactionID, @MerchantRefID, @TerminalNodeId, @RefundTransactionAmount,"
                + " @Status)", request);
        }
    }

    public static class CachedMerchantDBHelper
    {
        public static List<CachedMerchant> GetAll()
        {
            // IsMoMoPay is renamed to IsMomoPay so the column matches the CachedMerchant property;
            // deleted merchants are left out.
            return DataAccess.Query<CachedMerchant>("select \"MerchantRefId\", \"MerchantId\", \"BankId\", \"IsMoMoPay\" as \"IsMomoPay\", \"MomoPayAccountId\""
                + " from \"Merchant\" where not \"IsDeleted\"");
        }
    }
}
