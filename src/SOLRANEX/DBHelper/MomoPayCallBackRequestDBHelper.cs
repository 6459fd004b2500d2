/*
 * Stores and looks up callback requests, keyed by a Guid and tied to a transaction, merchant and
 * terminal. Saving is an upsert on IdGuid, so the same request object can be saved when it arrives
 * and again after it is answered. The lookups serve either one callback, the newest non-failed
 * callback of a type for a transaction, or a merchant's whole history with the newest first.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using System;
using System.Collections.Generic;

namespace SOLRANEX.DBHelper
{
    public static class MomoPayCallBackRequestDBHelper
    {
        public static MomoPayCallBackRequest GetMomoPayCallBackRequest(Guid idGuid)
        {
            // Looks up by the request's own Guid and not by the transaction, so it finds exactly
            // the row that SaveMomoPayCallBackRequest wrote with that IdGuid.
            return DataAccess.QueryFirst<MomoPayCallBackRequest>("select * from \"MomoPayCallBackRequest\" where \"IdGuid\" = @idGuid", new { idGuid });
        }

        public static void SaveMomoPayCallBackRequest(MomoPayCallBackRequest request)
        {
            // On a repeated IdGuid only CallBackStatus and ResponseStr are overwritten; the
            // amounts, references and request text keep the values from the first save. The
            // parameter names match the request's property names, which DataAccess binds by name.
            DataAccess.Execute("insert into \"MomoPayCallBackRequest\" (\"IdGuid\", \"CallBackType\", \"CallBackStatus\", \"MobileNumber\", \"HostRefId\", \"RequestStr\","
                + " \"ResponseStr\", \"MerchantRefId\", \"TerminalNodeId\", \"TransactionId\", \"MasterTransactionId\", \"MerchantReference\", \"TransactionAmount\","
                + " \"TransactionDeliveryAmount\", \"TransactionLogisticFees\", \"TransactionCommissionAmount\", \"TransactionDiscountAmount\") values (@IdGuid,"
                + " @CallBackType, @CallBackStatus, @MobileNumber, @HostRefId, @RequestStr, @ResponseStr, @MerchantRefId, @TerminalNodeId, @TransactionId,"
                + " @MasterTransactionId, @MerchantReference, @TransactionAmount, @TransactionDeliveryAmount, @TransactionLogisticFees, @TransactionCommissionAmount,"
                + " @TransactionDiscountAmount) on conflict (\"IdGuid\") do update set \"CallBackStatus\" = excluded.\"CallBackStatus\", \"ResponseStr\" = excluded.\"ResponseStr\"",
                request);
        }

        /// <summary>The latest request of a type about a transaction that did not fail.</summary>
        public static MomoPayCallBackRequest GetNotFailedMomoPayCallBackByTransactionIdAndCallBackType(long transactionId, int callBackType)
        {
            // The status filter uses the Failed value of MoMoPayCallBackStatusEum, so pending or
            // successful rows both qualify, and the newest by CreateDate wins when several match.
            return DataAccess.QueryFirst<MomoPayCallBackRequest>("select * from \"MomoPayCallBackRequest\" where \"TransactionId\" = @transactionId"
                + " and \"CallBackType\" = @callBackType and \"CallBackStatus\" <> @failed order by \"CreateDate\" desc",
                new { transactionId, callBackType, failed = MoMoPayCallBackStatusEum.Failed });
        }

        public static List<MomoPayCallBackRequest> GetCallBackRequestByMerchantRefId(int merchantRefId)
        {
            // Returns every callback of the merchant regardless of type or status, newest first.
            return DataAccess.Query<MomoPayCallBackRequest>("select * from \"MomoPayCallBackRequest\" where \"MerchantRefId\" = @merchantRefId"
                + " order by \"CreateDate\" desc", new { merchantRefId });
        }
    }
}
