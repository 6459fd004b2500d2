/*
 * Tests a MoMo Pay split payment from start to finish: creating it, approving it, delivering each
 * share, paying shares out, reading their status and refunding them. CreateOrder links a master
 * and two sub-merchants to MoMo Pay accounts and posts a 300.00 request whose shares are 100.00
 * for A and 200.00 for B. It then reads each sub-merchant's own transaction id from the
 * settlement-after-delivery rows. The tests rely on this order of calls: Deliver queues a share,
 * SettleNow pays it out, and the refund services check amounts against what is left of each share.
 * Amounts are stored in hundredths, so 72.00 reads as 7200. WaitFor polls the database for results
 * that the background pending-request run writes later.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading;
using Xunit;
using static PayLinkManagement.Tests.TestClient;

namespace PayLinkManagement.Tests
{
    /// <summary>A MoMo Pay split payment between two sub-merchants: request to pay, transfer after delivery, settle now, status, refunds.</summary>
    public class MoMoPaySettlementTests
    {
        private class Order
        {
            /// <summary>
            /// Master makes the request; A and B are the sub-merchants whose shares are split out
            /// of it.
            /// </summary>
            public TestMerchant Master, A, B;
            /// <summary>
            /// MasterId is the customer-facing transaction, and TxnA and TxnB are the per-share
            /// transactions found by Share.
            /// </summary>
            public long MasterId, TxnA, TxnB;
            /// <summary>
            /// The MoMo request-to-pay reference, later matched against the IdGuid of the callback
            /// row.
            /// </summary>
            public string Reference;
        }

        /// <summary>
        /// A split payment made by RequestToPayService: 300.00 EGP asked of the customer at the MTN MoMo host, 100.00 for sub-merchant A
        /// (80.00, with 15.00 delivery, 5.00 logistic fees and 8.00 commission) and 200.00 for B; approved here unless the test waits for
        /// the pending-request run to approve it.
        /// </summary>
        private static Order CreateOrder(bool approve = true)
        {
            // CreateMerchant(false) is used for all three merchants, so each one signs requests
            // with its own key.
            var o = new Order { Master = CreateMerchant(false), A = CreateMerchant(false), B = CreateMerchant(false) };
            foreach (var m in new[] { o.Master, o.A, o.B })
            {
                // A single statement inserts the MoMo account and links the merchant to it. The
                // CTE hands the new Id to the update, and IsMaster is true only for the master.
                // The number '23324' followed by the merchant id must match the value restored in
                // the failed-transfer test.
                Scalar("with a as (insert into \"MomoPayAccount\" (\"BankId\", \"MomoPayMobileNumber\", \"IsMaster\") values (1, '23324' || @m, @master) returning \"Id\")"
                    + " update \"Merchant\" set \"IsMoMoPay\" = true, \"CanRefund\" = true, \"MomoPayAccountId\" = (select \"Id\" from a) where \"MerchantId\" = @m::numeric",
                    ("m", m.MerchantId), ("master", m == o.Master));
            }
            // A's 80 already includes the 8 commission, so A's net is 72. Adding the 15 delivery
            // and 5 logistic fees gives A's share of 100. B has only an amount, so B carries no
            // logistic fees or discounts for refunds to check against.
            var shares = new { SubMerchantsData = new object[] { new { o.A.MerchantId, o.A.TerminalId, Amount = 80, DeliveryAmount = 15, LogisticFees = 5, CommissionAmount = 8 },
                new { o.B.MerchantId, o.B.TerminalId, Amount = 200 } } };
            // The shares go in as a JSON string field, not as a nested object. The request is
            // signed by the master.
            var res = Post("RequestToPayService", Signed(o.Master, new { Amount = 300, Currency = 818, MobileNumber = "233249999999", MomoPaySubMerchantsDataStr = JsonConvert.SerializeObject(shares) }));
            Assert.True((bool)res["Success"], (string)res["Message"]);
            o.Reference = (string)res["MoMoPayR2PRef"];
            o.MasterId = (long)res["SystemReference"];
            // This step must come after SystemReference has been read, because Share looks up the
            // children by MasterId.
            o.TxnA = Share(o, o.A);
            o.TxnB = Share(o, o.B);
            if (approve)
            {
                // This approves the master directly in the database so the tests need not wait for
                // the pending-request run. The test that sets approve to false waits for that run
                // instead.
                Scalar("update \"Transaction\" set \"ResponseCode\" = 0 where \"ID\" = @id", ("id", o.MasterId));
            }
            return o;
        }

        private static long Share(Order o, TestMerchant child)
        {
            // Joins the settlement row to Merchant on MerchantRefId to pick the child's
            // transaction under this master. The merchant id is cast because the column is
            // numeric.
            return Convert.ToInt64(Scalar("select \"TransactionId\" from \"MomoPaySettelmentAfterDelivery\" s join \"Merchant\" m using (\"MerchantRefId\")"
                + " where s.\"MasterTransactionId\" = @id and m.\"MerchantId\" = @m::numeric", ("id", o.MasterId), ("m", child.MerchantId)));
        }

        /// <summary>Waits, a minute at most, until the pending-request run (every 5 s, from 30 s after a request) has made the query answer the value.</summary>
        private static void WaitFor(object expected, string sql, params (string, object)[] args)
        {
            // Polls once a second until the value matches or a minute has passed. The comparison
            // uses object.Equals, so the boxed type of expected must match what Scalar returns,
            // not just its number.
            for (var end = DateTime.Now.AddMinutes(1); !expected.Equals(Scalar(sql, args)) && DateTime.Now < end;)
            {
                Thread.Sleep(1000);
            }
            // Asserts once more after the loop, so a timeout fails and shows the actual value.
            Assert.Equal(expected, Scalar(sql, args));
        }

        private static void WaitForProcessed(string reference)
        {
            // Waits until the callback row of the request reaches CallBackStatus 2.
            WaitFor(2, "select \"CallBackStatus\" from \"MomoPayCallBackRequest\" where \"IdGuid\" = @g::uuid", ("g", reference));
        }

        private static JObject Deliver(Order o, TestMerchant child, long masterId = 0)
        {
            // A masterId of 0 means the order's own master. Passing another id lets a test name a
            // master transaction that does not exist. The master authenticates with basic auth.
            return Post("MomoPayTransferAfterDeliveryService", new { DateTimeLocalTrxn = NewDateTimeLocalTrxn(), MasterTransactionId = masterId > 0 ? masterId : o.MasterId,
                ChildMerchantId = decimal.Parse(child.MerchantId), CallBackRequestURL = "http://127.0.0.1:8090/push/delivered" }, Basic(o.Master.UserName));
        }

        private static JObject SettleNow(long transactionId)
        {
            // Settling is a bank operation, so it runs as bankadmin and not as the merchant.
            return Post("FinancialTransactionsOperationSettleNowService", new { DateTimeLocalTrxn = NewDateTimeLocalTrxn(), TransactionId = transactionId }, Basic("bankadmin"));
        }

        private static JObject CheckTransferStatus(Order o, TestMerchant child)
        {
            return Post("MomoPayCheckTransferStatusService", new { DateTimeLocalTrxn = NewDateTimeLocalTrxn(), MasterTransactionId = o.MasterId,
                ChildMerchantId = decimal.Parse(child.MerchantId) }, Basic(o.Master.UserName));
        }

        private static JObject Refund(string service, Order o, TestMerchant child, decimal amount)
        {
            // Wraps one sub-merchant and amount into a single refund item.
            return Refund(service, o, Item(child, amount));
        }

        private static JObject Refund(string service, Order o, params object[] items)
        {
            // Sends the master's ids and the master transaction, with every item in
            // RefundMerchants. Several items may name the same sub-merchant.
            return Post(service, new { o.Master.MerchantId, o.Master.TerminalId, TransactionId = o.MasterId, RefundMerchants = items });
        }

        private static object Item(TestMerchant child, decimal amount, decimal? logisticFees = null, decimal? discount = null)
        {
            // Logistic fees and discount stay null unless a test sets them. The refund checks only
            // reject them when the share had none.
            return new { MerchantId = decimal.Parse(child.MerchantId), TerminalId = decimal.Parse(child.TerminalId), Amount = amount, LogisticFees = logisticFees, DiscountAmount = discount };
        }

        [Fact]
        public void RequestToPay_makes_a_split_payment_that_is_approved_once_MTN_reports_it_paid_and_is_settled()
        {
            var o = CreateOrder(false);
            // Reads A's original settlement row, the one where DeliveryOriginalId equals Id. The
            // amounts 80, 15, 5 and 8 appear as 8000/1500/500/800, and the net amount is 8000 -
            // 800 = 7200.
            Assert.Equal("8000/1500/500/800/7200", Scalar("select s.\"Amount\" || '/' || s.\"DeliveryAmount\" || '/' || s.\"LogisticFeesAmount\" || '/' || s.\"CommissionAmount\""
                + " || '/' || a.\"NetAmount\" from \"MomoPaySettelmentAfterDelivery\" s join \"AMSTransactions\" a on a.\"TxnId\" = s.\"TransactionId\""
                + " where s.\"TransactionId\" = @t and s.\"DeliveryOriginalId\" = s.\"Id\"", ("t", o.TxnA)));
            // Before approval, B's share cannot be refunded yet.
            Assert.Equal("The transaction cannot be refunded", (string)Refund("MTNRefundService", o, o.B, 50)["Message"]);

            WaitForProcessed(o.Reference);
            // Once the callback is processed, the master and both shares all have ResponseCode 0,
            // which gives the count of 3.
            Assert.Equal(3L, Scalar("select count(*) from \"Transaction\" where \"ID\" in (@m, @a, @b) and \"ResponseCode\" = 0", ("m", o.MasterId), ("a", o.TxnA), ("b", o.TxnB)));
            Deliver(o, o.A);
            Assert.True((bool)SettleNow(o.TxnA)["Success"]);
            // The payout callback, type 7, carries A's net of 72.00 and not the 100.00 share.
            Assert.Equal(7200L, Scalar("select \"TransactionAmount\" from \"MomoPayCallBackRequest\" where \"CallBackType\" = 7 and \"TransactionId\" = @t", ("t", o.TxnA)));
            Deliver(o, o.B);
            Assert.True((bool)SettleNow(o.TxnB)["Success"]);

            var legs = Post("FinancialTransactionsOperationGetLegsService", new { DateTimeLocalTrxn = NewDateTimeLocalTrxn(), TransactionId = o.MasterId }, Basic("bankadmin"));
            // The legs add up to the total: 72 + 200 = 272 to the merchants, plus 15 + 5 + 8 =
            // 300.
            Assert.Equal("300/272/15/5/8", string.Join("/", new[] { "Total", "MerchantSettlement", "LogisticPartnerSettlement", "LogisticFees", "MarketplaceCommission" }
                .Select(f => ((decimal)legs[f]).ToString("0.##"))));
            // The master's total transferred is the 272 paid to both sub-merchants.
            Assert.Equal(272m, (decimal)Call("FinancialTransactionsMerchantService", o.Master, new { PageSize = 1, PageNumber = 1 })["TotalTransfer"]);
            var exchange = Post("FinancialTransactionsOperationGetRequestAndResponceService", new { DateTimeLocalTrxn = NewDateTimeLocalTrxn(), TransactionId = o.MasterId },
                Basic("bankadmin"))["RequestsAndResponces"].Single();
            // The one logged exchange sent the master transaction id as externalId.
            Assert.Equal(o.MasterId.ToString(), (string)JObject.Parse((string)exchange["Request"])["externalId"]);
            Assert.Equal("Transaction not found", (string)Post("FinancialTransactionsOperationGetLegsService", new { DateTimeLocalTrxn = NewDateTimeLocalTrxn(), TransactionId = -1 }, Basic("bankadmin"))["Message"]);
        }

        [Fact]
        public void TransferAfterDelivery_queues_the_share_of_a_sub_merchant()
        {
            var o = CreateOrder();
            var res = Deliver(o, o.A);
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal(7200L, Convert.ToInt64(Scalar("select \"NetAmount\" from \"MomoPayTransferAfterDeliveryStatus\" where \"TransactionId\" = @t and \"Status\" = 1",
                ("t", o.TxnA))));
            // Adding one million to the master id names a transaction that does not exist.
            Assert.Equal("Invalid transaction", (string)Deliver(o, o.A, o.MasterId + 1000000)["Message"]);
        }

        [Fact]
        public void SettleNow_pays_the_share_out_and_its_status_is_read()
        {
            var o = CreateOrder();
            Deliver(o, o.A);
            // The share is delivered but not yet settled, so a status check is refused.
            Assert.Equal("The transaction is not settled yet", (string)CheckTransferStatus(o, o.A)["Message"]);

            var res = SettleNow(o.TxnA);
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.True((bool)CheckTransferStatus(o, o.A)["Success"]);

            // The settlement reference stored with the transfer status is the id used to ask for
            // the transfer status.
            var reference = (Guid)Scalar("select \"SettlementTransactionId\" from \"MomoPayTransferAfterDeliveryStatus\" where \"TransactionId\" = @t", ("t", o.TxnA));
            var status = Post("MomoPayGetTransferStatusService", new { ReferenceId = reference });
            Assert.Equal(200, (int)status["ResponseCode"]);
            Assert.Equal("SUCCESSFUL", (string)JObject.Parse((string)status["ResponseStr"])["status"]);
        }

        [Fact]
        public void SettleNow_refuses_undelivered_and_held_transfers_and_retries_a_failed_one()
        {
            var o = CreateOrder();
            // B has not been delivered yet, so settling it is refused.
            Assert.Equal("The transaction cannot be settled before it is delivered", (string)SettleNow(o.TxnB)["Message"]);

            Deliver(o, o.B);
            // Forcing Status to 2 puts the queued transfer on hold.
            Scalar("update \"MomoPayTransferAfterDeliveryStatus\" set \"Status\" = 2 where \"TransactionId\" = @t", ("t", o.TxnB));
            Assert.Equal("The transfer is on hold", (string)SettleNow(o.TxnB)["Message"]);

            Deliver(o, o.A);
            // An invalid receiving number makes A's transfer fail.
            Scalar("update \"MomoPayAccount\" set \"MomoPayMobileNumber\" = 'closed' where \"Id\" = (select \"MomoPayAccountId\" from \"Merchant\" where \"MerchantId\" = @m::numeric)",
                ("m", o.A.MerchantId));
            Assert.StartsWith("The MoMo transfer failed", (string)SettleNow(o.TxnA)["Message"]);
            // Restores the number exactly as CreateOrder built it, so the retry can succeed.
            Scalar("update \"MomoPayAccount\" set \"MomoPayMobileNumber\" = '23324' || @m where \"Id\" = (select \"MomoPayAccountId\" from \"Merchant\" where \"MerchantId\" = @m::numeric)",
                ("m", o.A.MerchantId));
            Assert.True((bool)SettleNow(o.TxnA)["Success"]);
            // A's transaction has exactly two status rows after the failed attempt and the
            // successful retry.
            Assert.Equal(2L, Convert.ToInt64(Scalar("select count(*) from \"MomoPayTransferAfterDeliveryStatus\" where \"TransactionId\" = @t", ("t", o.TxnA))));
        }

        [Fact]
        public void MTNRefund_transfers_a_queued_share_back_holding_its_payout_until_it_is_through_or_has_failed_and_the_payout_is_less()
        {
            var o = CreateOrder();
            Deliver(o, o.B);
            // B's share is queued but not paid, so the refund is made as a transfer, and its
            // payout is held until that transfer is done.
            var res = Refund("MTNRefundService", o, o.B, 50);
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal("transfer", (string)res["refundType"]);
            // 350 is more than B's 200.00 share.
            Assert.Equal("Invalid amount", (string)Refund("MTNRefundService", o, o.B, 350)["Message"]);
            // A second refund is refused while the first one still holds the transfer.
            Assert.Equal("The transfer is on hold against a refund", (string)Refund("MTNRefundService", o, o.B, 10)["Message"]);
            Assert.Equal("The transfer is on hold", (string)SettleNow(o.TxnB)["Message"]);
            var failing = CreateOrder();
            Deliver(failing, failing.B);
            // An unknown customer number makes this refund transfer fail. The request still
            // succeeds, and the payout stays whole.
            Scalar("update \"Transaction\" set \"Mobile\" = 'unknown' where \"ID\" = @id", ("id", failing.MasterId));
            Assert.True((bool)Refund("MTNRefundService", failing, failing.B, 50)["Success"]);
            var twice = CreateOrder();
            Deliver(twice, twice.B);
            // Two items for the same sub-merchant, 20 + 30 = 50, are treated like one refund of
            // 50.
            Assert.True((bool)Refund("MTNRefundService", twice, Item(twice.B, 20), Item(twice.B, 30))["Success"]);

            // Expected payouts: 20000 - 5000 = 15000 after a 50 refund, 20000 when the refund
            // failed, and 15000 for 20 + 30.
            foreach (var (order, payout) in new[] { (o, 15000L), (failing, 20000L), (twice, 15000L) })
            {
                // The hold is lifted when HoldReason is null or 0, and only then can the payout go
                // through.
                WaitFor(0, "select coalesce(\"HoldReason\", 0) from \"MomoPayTransferAfterDeliveryStatus\" where \"TransactionId\" = @t", ("t", order.TxnB));
                Assert.True((bool)SettleNow(order.TxnB)["Success"]);
                Assert.Equal(payout, Scalar("select \"TransactionAmount\" from \"MomoPayCallBackRequest\" where \"CallBackType\" = 7 and \"TransactionId\" = @t", ("t", order.TxnB)));
            }
            // 50 is already refunded, and 50 + 160 = 210 is more than the 200 share.
            Assert.Equal("Invalid amount", (string)Refund("MTNRefundService", o, o.B, 160)["Message"]);
        }

        [Fact]
        public void A_refund_keeps_to_the_share_with_every_entry_of_its_sub_merchant_and_to_the_fees_it_had()
        {
            var o = CreateOrder();
            // 250 is more than B's 200.00 share.
            Assert.Equal("Invalid amount", (string)Refund("MTNRefundService", o, o.B, 250)["Message"]);
            foreach (var service in new[] { "MTNRefundService", "MomoPayRefundTransferService" })
            {
                // Both services add up items for the same sub-merchant: 150 + 150 = 300 is more
                // than 200.
                Assert.Equal("Invalid amount", (string)Refund(service, o, Item(o.B, 150), Item(o.B, 150))["Message"]);
            }
            // B's share had no logistic fees, so a refund may not claim any.
            Assert.Equal("Invalid logistic fees", (string)Refund("MTNRefundService", o, Item(o.B, 10, logisticFees: 5))["Message"]);
            // B's share had no discount, so a refund may not claim one.
            Assert.Equal("Invalid discounts", (string)Refund("MTNRefundService", o, Item(o.B, 10, discount: 5))["Message"]);
        }

        [Fact]
        public void MTNRefund_refunds_a_card_share_at_the_card_switch()
        {
            var o = CreateOrder();
            // A real card sale is made only to copy its host references onto the order's
            // transactions.
            var sale = Call("PayByCardService", CreateMerchant(), new { AmountTrxn = 300, PAN = NewCard(), DateExpiration = DateTime.Now.AddYears(2).ToString("yyMM"), cvv2 = "123" });
            // Master, A and B get the sale's HostRefId. Only B has its RRN cleared, which leaves
            // B's transaction without a match at the switch.
            Scalar("update \"Transaction\" t set \"HostRefId\" = s.\"HostRefId\", \"RRN\" = case when t.\"ID\" = @b then null else s.\"RRN\" end from \"Transaction\" s"
                + " where s.\"ID\" = @s and t.\"ID\" in (@m, @a, @b)", ("s", long.Parse((string)sale["SystemReference"])), ("m", o.MasterId), ("a", o.TxnA), ("b", o.TxnB));
            var res = Refund("MTNRefundService", o, o.A, 30);
            Assert.True((bool)res["Success"], (string)res["Message"]);
            // A share with card references is refunded as a card refund and not as a MoMo
            // transfer.
            Assert.Equal("refund", (string)res["refundType"]);
            // The refund row of type 2 against A's transaction holds 30.00 as 3000.
            Assert.Equal(3000m, Scalar("select \"Amount\" from \"Transaction\" where \"OriginalTxnId\" = @a and \"TxnTypeId\" = 2", ("a", o.TxnA)));
            // 30 is already refunded, and 30 + 60 = 90 is more than A's share.
            Assert.Equal("Invalid amount", (string)Refund("MTNRefundService", o, o.A, 60)["Message"]);
            // 30 + 10 = 40 is still inside A's share.
            Assert.True((bool)Refund("MomoPayRefundTransferService", o, o.A, 10)["Success"]);

            // B's transaction is unknown at the switch: its refund fails, and so does the request, whatever A's refund gives.
            Assert.False((bool)Refund("MTNRefundService", o, Item(o.B, 20), Item(o.A, 10))["Success"]);
            Deliver(o, o.A);
            // After delivery, a mixed request through the transfer refund fails too.
            Assert.False((bool)Refund("MomoPayRefundTransferService", o, Item(o.B, 20), Item(o.A, 10))["Success"]);
        }

        [Fact]
        public void MTNRefund_of_a_settled_share_asks_the_sub_merchant_to_pay_it_back()
        {
            var o = CreateOrder();
            Deliver(o, o.A);
            // A's share is already paid out before the refund.
            SettleNow(o.TxnA);
            Assert.True((bool)Refund("MTNRefundService", o, o.A, 30)["Success"]);
            // The refund of a settled share is sent as a type 2 callback of 30.00, asking A to pay
            // it back.
            Assert.Equal(3000L, Convert.ToInt64(Scalar("select \"TransactionAmount\" from \"MomoPayCallBackRequest\" where \"CallBackType\" = 2 and \"TransactionId\" = @t",
                ("t", o.TxnA))));
        }

        [Fact]
        public void MomoPayRefundTransfer_refunds_through_the_refund_API_up_to_the_share()
        {
            var o = CreateOrder();
            var res = Refund("MomoPayRefundTransferService", o, o.B, 50);
            Assert.True((bool)res["Success"], (string)res["Message"]);
            // A refund through the refund API leaves a callback of type 6 under the reference that
            // is returned.
            Assert.Equal(6L, Convert.ToInt64(Scalar("select \"CallBackType\" from \"MomoPayCallBackRequest\" where \"IdGuid\" = @g::uuid", ("g", (string)res["ReferenceId"]))));
            // 50 is already refunded, and 50 + 160 = 210 is more than B's 200.00 share.
            Assert.Equal("Invalid amount", (string)Refund("MomoPayRefundTransferService", o, o.B, 160)["Message"]);
        }
    }
}
