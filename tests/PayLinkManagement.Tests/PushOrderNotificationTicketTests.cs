/*
 * Tests push payment orders, the merchant app's notification list and support tickets through the
 * Call helper, and checks the database with Scalar. PushOrder creates a fixed order of 150.5 for a
 * merchant and returns its id, which the later details, cancel and expiry checks use.
 * AddNotification writes a transaction on the merchant's terminal and a notification that points
 * to it directly in the database, so the notification endpoints have known rows to page and mark.
 * Push messages to the app are read from the local push service by device token. That service is
 * polled because the message may not be there yet when the order call returns.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Xunit;
using static PayLinkManagement.Tests.TestClient;

namespace PayLinkManagement.Tests
{
    /// <summary>Push payment orders, the merchant app's notifications and support tickets.</summary>
    public class PushOrderNotificationTicketTests
    {
        /// <summary>
        /// Asserts success so that callers can use the returned OrderId directly.
        /// </summary>
        private static long PushOrder(TestMerchant merchant)
        {
            var res = Call("PushPaymentOrderService", merchant, new { AmountTrxn = 150.5m, Currency = 818, MerchantReference = "INV-1", MobileNumber = "201001234567" });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            return (long)res["OrderId"];
        }

        /// <summary>
        /// Writes a transaction of 15050 on the merchant's first terminal node, then a notification
        /// for userName linked to it by TransId, and returns the notification Id.
        /// </summary>
        private static long AddNotification(TestMerchant merchant, string userName)
        {
            // Amount 15050 with currency 818 is listed back as "EGP 150.50". TxnTypeId 1 is listed
            // as "Card Sale", and ExternalReceiptNo shows up as ExternalTxnId.
            var txnId = Scalar("insert into \"Transaction\" (\"TerminalNodeId\", \"TransactionMethodId\", \"Date\", \"MerchantRefId\", \"TxnTypeId\", \"Amount\", \"CurrencyId\", \"ExternalReceiptNo\") values ((select \"NodeId\" from \"TerminalMerchant\" where \"MerchantRefId\" = @r limit 1), 1, now(), @r, 1, 15050, 818, 'RCPT-1') returning \"ID\"",
                ("r", MerchantRefId(merchant)));
            return (long)Scalar("insert into \"UserNotification\" (\"UserName\", \"MerchantRefId\", \"Message\", \"From\", \"TransId\") values (@u, @r, 'You received EGP 150.50', '201001234567', @t) returning \"Id\"",
                ("u", userName), ("r", MerchantRefId(merchant)), ("t", txnId));
        }

        [Fact]
        public void PushPaymentOrder_saves_a_new_order_and_notifies_the_merchant_app()
        {
            var merchant = CreateMerchant();
            string token = "fb-" + merchant.MerchantId;
            // A per-merchant device token lets the push inbox below be filtered to this test
            // alone. It must be set before the order is pushed.
            Scalar("update \"UserProfile\" set \"FBToken\" = @t where \"UserName\" = @u", ("t", token), ("u", merchant.UserName));
            long orderId = PushOrder(merchant);
            // A newly pushed order is stored with Status 0.
            Assert.Equal(0, Scalar("select \"Status\" from \"PushPaymentOrder\" where \"Id\" = @id", ("id", orderId)));

            JToken sent = null;
            // Tries up to 20 times with 250 ms pauses, about five seconds, and stops at the first
            // message delivered to the token.
            for (int i = 0; i < 20 && sent == null; i++, Thread.Sleep(250))
            {
                sent = JArray.Parse(new HttpClient().GetStringAsync("http://127.0.0.1:8090/push/messages?token=" + token).Result).FirstOrDefault();
            }
            Assert.NotNull(sent);
            Assert.Equal("You have a new payment order no. " + orderId, (string)sent["Message"]);
            // Data is a JSON string inside the message, and its OrderId must match the pushed
            // order.
            Assert.Equal(orderId, (long)JObject.Parse((string)sent["Data"])["OrderId"]);
        }

        [Fact]
        public void PushPaymentOrder_refuses_a_past_expiry_and_a_refund_of_another_merchants_transaction()
        {
            var merchant = CreateMerchant();
            // The expiry is five minutes in the past, in yyyyMMddHHmm form, and is refused.
            var res = Call("PushPaymentOrderService", merchant, new { AmountTrxn = 10, Currency = 818, ExpiryDateTime = DateTime.Now.AddMinutes(-5).ToString("yyyyMMddHHmm") });
            Assert.Equal("Invalid expiry date", (string)res["Message"]);

            var other = CreateMerchant();
            // This transaction belongs to another merchant's terminal.
            var txnId = Scalar("insert into \"Transaction\" (\"TerminalNodeId\", \"TransactionMethodId\", \"Date\", \"MerchantRefId\", \"TxnTypeId\", \"Amount\", \"CurrencyId\") values ((select \"NodeId\" from \"TerminalMerchant\" where \"MerchantRefId\" = @r limit 1), 1, now(), @r, 1, 1000, 818) returning \"ID\"", ("r", MerchantRefId(other)));
            // A refund that points at the other merchant's transaction gets "not found", so the
            // original is looked up only among the caller's own transactions.
            res = Call("PushPaymentOrderService", merchant, new { AmountTrxn = 10, Currency = 818, TxnType = "Refund", OriginalTxnId = txnId });
            Assert.Equal("Transaction not found", (string)res["Message"]);
        }

        [Fact]
        public void PushOrderDetails_shows_an_open_order_only_to_its_merchant_until_it_expires()
        {
            var merchant = CreateMerchant();
            long orderId = PushOrder(merchant);
            var res = Call("PushOrderDetailsService", merchant, new { OrderId = orderId });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal(150.5m, (decimal)res["AmountTrxn"]);
            Assert.Equal("INV-1", (string)res["MerchantReference"]);

            // Another merchant asking for this order id is told it does not exist rather than
            // shown it.
            Assert.Equal("The pushed order was not found", (string)Call("PushOrderDetailsService", CreateMerchant(), new { OrderId = orderId })["Message"]);
            // Moves the expiry one minute into the past so the same order is now reported as
            // expired.
            Scalar("update \"PushPaymentOrder\" set \"ExpiryDateTime\" = now() - interval '1 minute' where \"Id\" = @id", ("id", orderId));
            Assert.Equal("The order has expired", (string)Call("PushOrderDetailsService", merchant, new { OrderId = orderId })["Message"]);
        }

        [Fact]
        public void CancelPushOrder_cancels_an_open_order_once()
        {
            var merchant = CreateMerchant();
            long orderId = PushOrder(merchant);
            Assert.True((bool)Call("CancelPushOrderService", merchant, new { OrderId = orderId })["Success"]);
            Assert.Equal("Order is Cancelled", (string)Call("CancelPushOrderService", merchant, new { OrderId = orderId })["Message"]);
            // After cancelling, the details call reports the cancelled status instead of the
            // order.
            Assert.Equal("Order is Cancelled", (string)Call("PushOrderDetailsService", merchant, new { OrderId = orderId })["Message"]);
            // An id that no order has is reported separately from a cancelled order.
            Assert.Equal("The order does not exist", (string)Call("CancelPushOrderService", merchant, new { OrderId = -1 })["Message"]);
        }

        [Fact]
        public void GetNotificationList_pages_the_users_notifications_with_their_transaction()
        {
            var merchant = CreateMerchant();
            long id = AddNotification(merchant, merchant.UserName);
            var res = Call("GetNotificationListService", merchant, new { CurrentPage = 1 });
            // Single fails unless page 1 holds exactly this merchant's one notification.
            var notification = res["Notifications"].Single();
            Assert.Equal(id, (long)notification["Id"]);
            Assert.Equal("EGP 150.50", (string)notification["Transaction"]["Amount"]);
            Assert.Equal("RCPT-1", (string)notification["Transaction"]["ExternalTxnId"]);
            Assert.Equal("Card Sale", (string)notification["Transaction"]["TransactionTypeName"]);
            // With only one notification, page 2 is empty.
            Assert.Empty(Call("GetNotificationListService", merchant, new { CurrentPage = 2 })["Notifications"]);
        }

        [Fact]
        public void ChangeNotificationSeen_marks_the_merchants_own_notification_only()
        {
            var merchant = CreateMerchant();
            long own = AddNotification(merchant, merchant.UserName);
            var other = CreateMerchant();
            // The other merchant's notification exists, but it belongs to another user.
            long others = AddNotification(other, other.UserName);
            // NotificationId is sent as a string, and success is reported in the Ischanging field.
            Assert.True((bool)Call("ChangeNotificationSeenService", merchant, new { NotificationId = own.ToString() })["Ischanging"]);
            Assert.True((bool)Scalar("select \"IsSeen\" from \"UserNotification\" where \"Id\" = @id", ("id", own)));

            // Marking someone else's notification returns a generic error and leaves its IsSeen
            // false.
            Assert.Equal("Request error", (string)Call("ChangeNotificationSeenService", merchant, new { NotificationId = others.ToString() })["Message"]);
            Assert.False((bool)Scalar("select \"IsSeen\" from \"UserNotification\" where \"Id\" = @id", ("id", others)));
        }

        [Fact]
        public void OpenSupportTicket_saves_the_ticket_with_its_first_message_and_refuses_an_unknown_type()
        {
            var merchant = CreateMerchant();
            // The ticket is opened for the UserId of the merchant's own profile.
            var userId = Scalar("select \"UserId\" from \"UserProfile\" where \"UserName\" = @u", ("u", merchant.UserName));
            var res = Call("OpenSupportTicketService", merchant, new { RequestTypeId = 6, SeverityTypeId = 2, UserId = userId, Details = "Card payments fail" });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            // The first message must be stored under the returned request id with the submitted
            // details.
            Assert.Equal("Card payments fail", Scalar("select \"MessageDetails\" from \"MerchantRequestMessage\" where \"Id\" = @id and \"MerchantRequestId\" = @r",
                ("id", (long)res["MerchantRequestMessageId"]), ("r", (long)res["MerchantRequestId"])));

            // An unknown request type 999 gives a generic error rather than a validation message.
            res = Call("OpenSupportTicketService", merchant, new { RequestTypeId = 999, SeverityTypeId = 2, UserId = userId, Details = "x" });
            Assert.Equal("An error occurred, please try again", (string)res["Message"]);
        }

        [Fact]
        public void OpenSupportTicketLookups_lists_the_request_types_the_app_may_open_and_the_severities()
        {
            // The service name is spelled as the server exposes it. Accept-Language "ar" makes the
            // lookups come back with Arabic display names.
            var res = Post("OpenSupportTickeLookupstService", new { DateTimeLocalTrxn = NewDateTimeLocalTrxn() }, Basic(CreateMerchant().UserName), ("Accept-Language", "ar"));
            // Exactly these three request types are offered, in this order, followed by the two
            // severities.
            Assert.Equal(new[] { "مشكلة في الدفع", "استفسار عن التسوية", "أخرى" }, res["MerchantrequestTypesLookup"].Select(l => (string)l["DisplayName"]));
            Assert.Equal(new[] { "عادي", "عالي" }, res["ServerityListLookup"].Select(l => (string)l["DisplayName"]));
        }
    }
}
