using Common.Constants;
using Common.DbPropertyLayer;
using System;

namespace SOLRANEX.DBHelper
{
    public static class PushPaymentOrderDBHelper
    {
        /// <summary>Inserts a new order (Id 0) or stores the status, transaction and update time of an existing one; returns its id.</summary>
        public static long SavePushPaymentOrder(PushPaymentOrder order)
        {
            if (order.Id == 0)
            {
                return Convert.ToInt64(DataAccess.Scalar("insert into \"PushPaymentOrder\" (\"Amount\", \"Currency\", \"Email\", \"MerchantReference\", \"MobileNumber\","
                    + " \"OriginalTxnId\", \"TxnType\", \"Status\", \"TxnId\", \"ExpiryDateTime\", \"TerminalNodeId\", \"MerchantRefId\", \"CreationTime\") values (@Amount,"
                    + " @Currency, @Email, @MerchantReference, @MobileNumber, @OriginalTxnId, @TxnType, @Status, @TxnId, @ExpiryDateTime, @TerminalNodeId, @MerchantRefId,"
                    + " @CreationTime) returning \"Id\"", order));
            }
            DataAccess.Execute("update \"PushPaymentOrder\" set \"Status\" = @Status, \"TxnId\" = @TxnId, \"UpdateTime\" = @UpdateTime where \"Id\" = @Id", order);
            return order.Id;
        }

        /// <summary>The order with this id made by this merchant and terminal.</summary>
        public static PushPaymentOrder PushOrderDetail(long orderId, int merchantRefId, int nodeId)
        {
            return DataAccess.QueryFirst<PushPaymentOrder>("select * from \"PushPaymentOrder\" where \"Id\" = @orderId and \"MerchantRefId\" = @merchantRefId"
                + " and \"TerminalNodeId\" = @nodeId", new { orderId, merchantRefId, nodeId });
        }

        /// <summary>The terminal's latest order that is still new and has not expired at the given time.</summary>
        public static PushPaymentOrder GetLastPushOrder(int merchantRefId, int terminalNodeId, DateTime now)
        {
            return DataAccess.QueryFirst<PushPaymentOrder>("select * from \"PushPaymentOrder\" where \"MerchantRefId\" = @merchantRefId"
                + " and \"TerminalNodeId\" = @terminalNodeId and \"Status\" = @status and \"ExpiryDateTime\" > @now order by \"Id\" desc limit 1",
                new { merchantRefId, terminalNodeId, status = PushPaymentOrderEnums.PushOrderStatus.New, now });
        }
    }
}
