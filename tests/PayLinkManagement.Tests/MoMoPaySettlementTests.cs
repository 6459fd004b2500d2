using Newtonsoft.Json.Linq;
using System;
using Xunit;
using static PayLinkManagement.Tests.TestClient;

namespace PayLinkManagement.Tests
{
    /// <summary>A master MoMo Pay transaction split between two sub-merchants: transfer after delivery, settle now, status, refunds.</summary>
    public class MoMoPaySettlementTests
    {
        private class Order
        {
            public TestMerchant Master, A, B;
            public long MasterId, TxnA, TxnB;
        }

        /// <summary>A paid master transaction of 300.00 EGP at the MTN MoMo host: 100.00 for sub-merchant A and 200.00 for B.</summary>
        private static Order CreateOrder()
        {
            var o = new Order { Master = CreateMerchant(false), A = CreateMerchant(false), B = CreateMerchant(false) };
            foreach (var m in new[] { o.Master, o.A, o.B })
            {
                Scalar("with a as (insert into \"MomoPayAccount\" (\"BankId\", \"MomoPayMobileNumber\", \"IsMaster\") values (1, '23324' || @m, @master) returning \"Id\")"
                    + " update \"Merchant\" set \"IsMoMoPay\" = true, \"CanRefund\" = true, \"MomoPayAccountId\" = (select \"Id\" from a) where \"MerchantId\" = @m::numeric",
                    ("m", m.MerchantId), ("master", m == o.Master));
            }
            o.MasterId = Transaction(o.Master, 30000);
            o.TxnA = Transaction(o.A, 10000);
            o.TxnB = Transaction(o.B, 20000);
            Scalar("insert into \"MomoPaySettelmentAfterDelivery\" (\"MasterTransactionId\", \"TransactionId\", \"MerchantRefId\", \"TerminalNodeId\", \"Amount\")"
                + " select @master, \"ID\", \"MerchantRefId\", \"TerminalNodeId\", \"Amount\" from \"Transaction\" where \"ID\" in (@a, @b);"
                + " update \"MomoPaySettelmentAfterDelivery\" set \"DeliveryOriginalId\" = \"Id\" where \"MasterTransactionId\" = @master;"
                + " insert into \"MomoPayCallBackRequest\" (\"IdGuid\", \"CallBackType\", \"CallBackStatus\", \"MobileNumber\", \"HostRefId\", \"TransactionId\")"
                + " values (gen_random_uuid(), 2, 2, '233249999999', 20, @master)", ("master", o.MasterId), ("a", o.TxnA), ("b", o.TxnB));
            return o;
        }

        private static long Transaction(TestMerchant m, long amount)
        {
            return Convert.ToInt64(Scalar("with t as (insert into \"Transaction\" (\"MerchantRefId\", \"TerminalNodeId\", \"TxnTypeId\", \"TransactionMethodId\", \"Amount\","
                + " \"CurrencyId\", \"ResponseCode\", \"Mobile\", \"Date\", \"HostRefId\", \"URN\") select m.\"MerchantRefId\", t.\"NodeId\", 1, 1, @amount, 818, 0, '233249999999',"
                + " now(), 20, 'URN' || @m from \"Merchant\" m, \"Terminal\" t where m.\"MerchantId\" = @m::numeric and t.\"TerminalId\" = @t::numeric"
                + " returning \"ID\", \"MerchantRefId\", \"Amount\") insert into \"AMSTransactions\" (\"TxnId\", \"MerchantRefID\", \"NetAmount\") select * from t returning \"TxnId\"",
                ("m", m.MerchantId), ("t", m.TerminalId), ("amount", amount)));
        }

        private static JObject Deliver(Order o, TestMerchant child, long masterId = 0)
        {
            return Post("MomoPayTransferAfterDeliveryService", new { DateTimeLocalTrxn = NewDateTimeLocalTrxn(), MasterTransactionId = masterId > 0 ? masterId : o.MasterId,
                ChildMerchantId = decimal.Parse(child.MerchantId), CallBackRequestURL = "http://127.0.0.1:8090/push/delivered" }, Basic(o.Master.UserName));
        }

        private static JObject SettleNow(long transactionId)
        {
            return Post("FinancialTransactionsOperationSettleNowService", new { DateTimeLocalTrxn = NewDateTimeLocalTrxn(), TransactionId = transactionId }, Basic("bankadmin"));
        }

        private static JObject CheckTransferStatus(Order o, TestMerchant child)
        {
            return Post("MomoPayCheckTransferStatusService", new { DateTimeLocalTrxn = NewDateTimeLocalTrxn(), MasterTransactionId = o.MasterId,
                ChildMerchantId = decimal.Parse(child.MerchantId) }, Basic(o.Master.UserName));
        }

        private static JObject Refund(string service, Order o, TestMerchant child, decimal amount)
        {
            return Post(service, new { o.Master.MerchantId, o.Master.TerminalId, TransactionId = o.MasterId, Amount = amount,
                RefundMerchants = new[] { new { MerchantId = decimal.Parse(child.MerchantId), TerminalId = decimal.Parse(child.TerminalId), Amount = amount } } });
        }

        [Fact]
        public void TransferAfterDelivery_queues_the_share_of_a_sub_merchant()
        {
            var o = CreateOrder();
            var res = Deliver(o, o.A);
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal(10000L, Convert.ToInt64(Scalar("select \"NetAmount\" from \"MomoPayTransferAfterDeliveryStatus\" where \"TransactionId\" = @t and \"Status\" = 1",
                ("t", o.TxnA))));
            Assert.Equal("Invalid transaction", (string)Deliver(o, o.A, o.MasterId + 1000000)["Message"]);
        }

        [Fact]
        public void SettleNow_pays_the_share_out_and_its_status_is_read()
        {
            var o = CreateOrder();
            Deliver(o, o.A);
            Assert.Equal("The transaction is not settled yet", (string)CheckTransferStatus(o, o.A)["Message"]);

            var res = SettleNow(o.TxnA);
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.True((bool)CheckTransferStatus(o, o.A)["Success"]);

            var reference = (Guid)Scalar("select \"SettlementTransactionId\" from \"MomoPayTransferAfterDeliveryStatus\" where \"TransactionId\" = @t", ("t", o.TxnA));
            var status = Post("MomoPayGetTransferStatusService", new { ReferenceId = reference });
            Assert.Equal(200, (int)status["ResponseCode"]);
            Assert.Equal("SUCCESSFUL", (string)JObject.Parse((string)status["ResponseStr"])["status"]);
        }

        [Fact]
        public void SettleNow_refuses_undelivered_and_held_transfers_and_retries_a_failed_one()
        {
            var o = CreateOrder();
            Assert.Equal("The transaction cannot be settled before it is delivered", (string)SettleNow(o.TxnB)["Message"]);

            Deliver(o, o.B);
            Scalar("update \"MomoPayTransferAfterDeliveryStatus\" set \"Status\" = 2 where \"TransactionId\" = @t", ("t", o.TxnB));
            Assert.Equal("The transfer is on hold", (string)SettleNow(o.TxnB)["Message"]);

            Deliver(o, o.A);
            Scalar("update \"MomoPayAccount\" set \"MomoPayMobileNumber\" = 'closed' where \"Id\" = (select \"MomoPayAccountId\" from \"Merchant\" where \"MerchantId\" = @m::numeric)",
                ("m", o.A.MerchantId));
            Assert.StartsWith("The MoMo transfer failed", (string)SettleNow(o.TxnA)["Message"]);
            Scalar("update \"MomoPayAccount\" set \"MomoPayMobileNumber\" = '23324' || @m where \"Id\" = (select \"MomoPayAccountId\" from \"Merchant\" where \"MerchantId\" = @m::numeric)",
                ("m", o.A.MerchantId));
            Assert.True((bool)SettleNow(o.TxnA)["Success"]);
            Assert.Equal(2L, Convert.ToInt64(Scalar("select count(*) from \"MomoPayTransferAfterDeliveryStatus\" where \"TransactionId\" = @t", ("t", o.TxnA))));
        }

        [Fact]
        public void MTNRefund_transfers_a_share_back_to_the_customer()
        {
            var o = CreateOrder();
            var res = Refund("MTNRefundService", o, o.B, 50);
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal("transfer", (string)res["refundType"]);
            Assert.Equal("Invalid amount", (string)Refund("MTNRefundService", o, o.B, 350)["Message"]);

            Deliver(o, o.B);
            Scalar("update \"MomoPayTransferAfterDeliveryStatus\" set \"HoldReason\" = 2 where \"TransactionId\" = @t", ("t", o.TxnB));
            Assert.Equal("The transfer is on hold against a refund", (string)Refund("MTNRefundService", o, o.B, 10)["Message"]);
        }

        [Fact]
        public void MTNRefund_of_a_settled_share_asks_the_sub_merchant_to_pay_it_back()
        {
            var o = CreateOrder();
            Deliver(o, o.A);
            SettleNow(o.TxnA);
            Assert.True((bool)Refund("MTNRefundService", o, o.A, 30)["Success"]);
            Assert.Equal(3000L, Convert.ToInt64(Scalar("select \"TransactionAmount\" from \"MomoPayCallBackRequest\" where \"CallBackType\" = 2 and \"TransactionId\" = @t",
                ("t", o.TxnA))));
        }

        [Fact]
        public void MomoPayRefundTransfer_refunds_through_the_refund_API_up_to_the_share()
        {
            var o = CreateOrder();
            var res = Refund("MomoPayRefundTransferService", o, o.B, 50);
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal(6L, Convert.ToInt64(Scalar("select \"CallBackType\" from \"MomoPayCallBackRequest\" where \"IdGuid\" = @g::uuid", ("g", (string)res["ReferenceId"]))));
            Assert.Equal("Invalid amount", (string)Refund("MomoPayRefundTransferService", o, o.B, 160)["Message"]);
        }
    }
}
