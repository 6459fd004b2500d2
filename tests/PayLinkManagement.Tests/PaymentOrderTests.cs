/*
 * Tests the payment-link order endpoints as a merchant terminal calls them, using TerminalCall,
 * and checks each result against the order store exposed by the local invoice service.
 * OrderMerchant gives a merchant a state, an address and a terminal of type 103. NewOrder creates
 * an order on it and fails the test at once if creation is refused. CloudOrder then finds that
 * same order in the invoice service's full order list by OrderId. Orders are created first and
 * then paid, cancelled or looked up, because every later call depends on the OrderId, OrderRefId
 * (POID) or YallaCode the earlier steps return. Several tests also check the resulting rows in the
 * database with Scalar.
 */
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;
using static PayLinkManagement.Tests.TestClient;

namespace PayLinkManagement.Tests
{
    /// <summary>Payment-link orders through the invoice cloud (the /invc stand-in), called as the merchant app does (Basic user of the terminal).</summary>
    public class PaymentOrderTests
    {
        /// <summary>A merchant in Cairo whose terminal is a PayLink terminal.</summary>
        private static TestMerchant OrderMerchant()
        {
            // StateId 1 makes the order details end their address with " - Cairo". Type 103 on the
            // terminal lets ConfirmPaymentOrderService accept this terminal, where a plain
            // CreateMerchant terminal is refused.
            var merchant = CreateMerchant();
            Scalar("update \"Merchant\" set \"StateId\" = 1, \"Address1\" = '12 Tahrir St' where \"MerchantId\" = @m::numeric", ("m", merchant.MerchantId));
            Scalar("update \"Terminal\" set \"TerminalTypeId\" = 103 where \"TerminalId\" = @t::numeric", ("t", merchant.TerminalId));
            return merchant;
        }

        /// <summary>
        /// Sends Amount in major units, so 80 stays 80 in the invoice service. The test asserts
        /// success here so that every caller can rely on OrderId and OrderRefId being present.
        /// </summary>
        private static JObject NewOrder(TestMerchant merchant, decimal amount = 80m, string reference = "INV-1")
        {
            var res = TerminalCall("InitiateOrderService", merchant, new { Amount = amount, Currency = 818, MerchantReference = reference, PayerName = "Sara Adel" });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            return res;
        }

        /// <summary>The order as the invoice-cloud stand-in keeps it.</summary>
        private static JToken CloudOrder(JObject order)
        {
            // Downloads every order the invoice service holds and matches by Id. Single throws on
            // zero or several matches, so the OrderId from the server's reply must be the invoice
            // service's own Id.
            var orders = JArray.Parse(new HttpClient().GetStringAsync("http://127.0.0.1:8090/invc/orders").Result);
            return orders.Single(o => (long)o["Id"] == (long)order["OrderId"]);
        }

        [Fact]
        public void InitiateOrder_creates_a_card_order_and_refuses_a_terminal_with_no_payment_method()
        {
            var merchant = OrderMerchant();
            // Uses AmountTrxn in minor units instead of Amount. The check below shows 2500 stored
            // as 25, a division by 100.
            var res = TerminalCall("InitiateOrderService", merchant, new { AmountTrxn = 2500, Currency = 818, MerchantReference = "INV-7", Message = "Two books" });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            // The payment link ends with a POID query parameter holding the order's OrderRefId.
            Assert.EndsWith("?POID=" + (string)res["OrderRefId"], (string)res["OrderURL"]);
            var order = CloudOrder(res);
            Assert.Equal(25m, (decimal)order["Amount"]);
            Assert.Equal("INV-7", (string)order["BillerRefNumber"]);
            // A terminal set up for cards gets payment method 2 on its orders, and new orders
            // start Pending.
            Assert.Equal(2, (int)order["PaymentMethod"]);
            Assert.Equal("Pending", (string)order["OrderStatus"]);

            // An unknown currency code is refused before any order is made.
            Assert.Equal("Invalid currency", (string)TerminalCall("InitiateOrderService", merchant, new { Amount = 10, Currency = 999 })["Message"]);
            // A merchant created with cardTerminal false has no payment method, so it is refused
            // even with a valid currency.
            var cashOnly = CreateMerchant(cardTerminal: false);
            Assert.Equal("No payment method is open to this terminal", (string)TerminalCall("InitiateOrderService", cashOnly, new { Amount = 10, Currency = 818 })["Message"]);
        }

        [Fact]
        public void FetchOrderDetails_finds_an_order_by_its_POID()
        {
            var merchant = OrderMerchant();
            var order = NewOrder(merchant, 150.5m);
            // The POID used here is the OrderRefId returned when the order was created.
            var res = TerminalCall("FetchOrderDetailsService", merchant, new { POID = (string)order["OrderRefId"] });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal((long)order["OrderId"], (long)res["Id"]);
            Assert.Equal(150.5m, (decimal)res["Amount"]);
            // MerchantAddress is Address1, then " - ", then the state name.
            Assert.Equal("12 Tahrir St - Cairo", (string)res["MerchantAddress"]);
            // The YallaCode in the details must match the code the invoice service assigned.
            Assert.Equal((string)CloudOrder(order)["YallaCode"], (string)res["YallaCode"]);

            Assert.Equal("Order not found", (string)TerminalCall("FetchOrderDetailsService", merchant, new { POID = "NO-SUCH-ORDER" })["Message"]);
        }

        [Fact]
        public void GetYallaOrderDetails_finds_an_order_by_its_Yalla_code()
        {
            var merchant = OrderMerchant();
            var order = NewOrder(merchant);
            // The YallaCode is not in the create reply, so it is read from the invoice service's
            // copy of the order.
            var res = TerminalCall("GetYallaOrderDetailsService", merchant, new { YallaCode = (string)CloudOrder(order)["YallaCode"] });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal((long)order["OrderId"], (long)res["Id"]);
            Assert.Equal("Pending", (string)res["OrderStatus"]);

            Assert.Equal("Order not found", (string)TerminalCall("GetYallaOrderDetailsService", merchant, new { YallaCode = "1" })["Message"]);
        }

        [Fact]
        public void Order_details_of_a_merchant_with_no_state_give_its_address_alone()
        {
            var merchant = OrderMerchant();
            // StateId is cleared before the order is created, so the details have no state name to
            // add.
            Scalar("update \"Merchant\" set \"StateId\" = null where \"MerchantId\" = @m::numeric", ("m", merchant.MerchantId));
            var order = NewOrder(merchant);
            // Both lookups, by POID and by YallaCode, build the address the same way, so one loop
            // checks both replies.
            foreach (var res in new[] { TerminalCall("FetchOrderDetailsService", merchant, new { POID = (string)order["OrderRefId"] }),
                TerminalCall("GetYallaOrderDetailsService", merchant, new { YallaCode = (string)CloudOrder(order)["YallaCode"] }) })
            {
                Assert.True((bool)res["Success"], (string)res["Message"]);
                // The separator is kept even with no state, so the address ends in " - ".
                Assert.Equal("12 Tahrir St - ", (string)res["MerchantAddress"]);
            }
        }

        [Fact]
        public void ConfirmPaymentOrder_pays_the_order_at_the_cloud_from_a_PayLink_terminal_only()
        {
            var merchant = OrderMerchant();
            var order = NewOrder(merchant);
            // OrderId is sent as a string here. Without PaymentRefNumber the call fails validation
            // before the order is touched.
            Assert.Equal("Request fields required: PaymentRefNumber", (string)TerminalCall("ConfirmPaymentOrderService", merchant, new { OrderId = (string)order["OrderId"] })["Message"]);
            // BraroNiaTxnSource is the payment channel. GetOrderStatus later reports it back as
            // PaidThrough.
            var res = TerminalCall("ConfirmPaymentOrderService", merchant, new { OrderId = (string)order["OrderId"], PaymentRefNumber = "RRN-1", BraroNiaTxnSource = "Card" });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            var cloud = CloudOrder(order);
            Assert.Equal("Paid", (string)cloud["OrderStatus"]);
            // The first payment recorded on the order has a MerchantEmail built from the calling
            // merchant's user name.
            Assert.Equal(merchant.UserName + "@shop.example", (string)cloud["Payments"][0]["MerchantEmail"]);

            // A merchant made with plain CreateMerchant keeps its default terminal type, so it is
            // refused even for an order that exists.
            var till = CreateMerchant();
            Assert.Equal("This terminal cannot do this", (string)TerminalCall("ConfirmPaymentOrderService", till, new { OrderId = (string)order["OrderId"], PaymentRefNumber = "RRN-2" })["Message"]);
        }

        [Fact]
        public void GetOrderStatus_shows_the_payment_of_a_paid_order()
        {
            var merchant = OrderMerchant();
            var order = NewOrder(merchant);
            // The order is paid first so the status has a payment to report.
            TerminalCall("ConfirmPaymentOrderService", merchant, new { OrderId = (string)order["OrderId"], PaymentRefNumber = "RRN-9", BraroNiaTxnSource = "Card" });
            var res = TerminalCall("GetOrderStatusService", merchant, new { OrderId = (string)order["OrderId"] });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal("Paid", (string)res["OrderStatus"]);
            // NetworkReference echoes the PaymentRefNumber and PaidThrough echoes
            // BraroNiaTxnSource from the confirm call.
            Assert.Equal("RRN-9", (string)res["NetworkReference"]);
            Assert.Equal("Card", (string)res["PaidThrough"]);

            // Order id "1" is not found for this merchant's terminal.
            Assert.Equal("Order not found", (string)TerminalCall("GetOrderStatusService", merchant, new { OrderId = "1" })["Message"]);
        }

        [Fact]
        public void CancelOrder_cancels_a_pending_order_once()
        {
            var merchant = OrderMerchant();
            var order = NewOrder(merchant);
            // OrderId is sent as a number here, where other calls send it as a string; both forms
            // are accepted.
            Assert.True((bool)TerminalCall("CancelOrderService", merchant, new { OrderId = (long)order["OrderId"] })["Success"]);
            Assert.Equal("Cancelled", (string)CloudOrder(order)["OrderStatus"]);
            // A second cancel is refused with a message naming the order's current status.
            Assert.Equal("Order is Cancelled", (string)TerminalCall("CancelOrderService", merchant, new { OrderId = (long)order["OrderId"] })["Message"]);
        }

        [Fact]
        public void CheckOpenOrders_gives_the_terminals_last_open_order_in_minor_units()
        {
            var merchant = OrderMerchant();
            // Checked before any order exists on this terminal.
            Assert.Equal("The terminal has no open order", (string)TerminalCall("CheckOpenOrdersService", merchant)["Message"]);
            NewOrder(merchant, 10m, "INV-1");
            // The second order is the most recent, so it is the one reported below.
            var last = NewOrder(merchant, 12.75m, "INV-2");
            var res = TerminalCall("CheckOpenOrdersService", merchant);
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal((long)last["OrderId"], (long)res["OrderId"]);
            // The open order's amount comes back in minor units: 12.75 becomes 1275.
            Assert.Equal(1275m, (decimal)res["AmountTrxn"]);
            Assert.Equal("INV-2", (string)res["MerchantReference"]);
        }

        [Fact]
        public void SearchOrders_pages_the_merchants_orders_with_status_totals()
        {
            var merchant = OrderMerchant();
            // Of three orders, A-1 (30) is paid, A-2 (20) stays pending, and B-1 (5) does not
            // match the "A-" reference filter used below.
            var paid = NewOrder(merchant, 30m, "A-1");
            NewOrder(merchant, 20m, "A-2");
            NewOrder(merchant, 5m, "B-1");
            TerminalCall("ConfirmPaymentOrderService", merchant, new { OrderId = (string)paid["OrderId"], PaymentRefNumber = "RRN-1" });
            // Page size 1 returns a single row, but the counts and totals cover every match: 2
            // orders, 30 paid and 20 due.
            var res = TerminalCall("SearchOrdersService", merchant, new { MerchantReference = "A-", PageSize = 1, CurrentPage = 1 });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal(2, (int)res["TotalCount"]);
            Assert.Equal(30m, (decimal)res["TotalPaidAmount"]);
            Assert.Equal(20m, (decimal)res["TotalDueAmount"]);
            // The only row on page 1 is A-2, the later of the two matches, so newer orders come
            // first.
            Assert.Equal("A-2", (string)Assert.Single(res["OrdersList"])["BillerRefNumber"]);
        }

        [Fact]
        public void SearchOrderPayments_lists_the_payments_made_against_the_terminals_orders()
        {
            var merchant = OrderMerchant();
            var order = NewOrder(merchant, 42m);
            // Pays the order with a wallet source so that a payment exists to search for.
            TerminalCall("ConfirmPaymentOrderService", merchant, new { OrderId = (string)order["OrderId"], PaymentRefNumber = "RRN-5", BraroNiaTxnSource = "Wallet" });
            var res = TerminalCall("SearchOrderPaymentsService", merchant, new { PageSize = 10, CurrentPage = 1 });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            // TotalAmount sums the listed payments, here the single payment of 42.
            Assert.Equal(42m, (decimal)res["TotalAmount"]);
            var payment = Assert.Single(res["PaymentsList"]);
            Assert.Equal((long)order["OrderId"], (long)payment["OrderId"]);
            Assert.Equal("RRN-5", (string)payment["PaymentRefNumber"]);
        }

        [Fact]
        public void PayOnDelivery_records_the_payer_and_address_for_delivery()
        {
            var merchant = OrderMerchant();
            var order = NewOrder(merchant);
            // With no order reference the validation message names POID, while the successful call
            // below identifies the order by OrderId.
            Assert.Equal("Request fields required: POID", (string)TerminalCall("PayOnDeliveryService", merchant, new { PayerName = "Mona" })["Message"]);
            var res = TerminalCall("PayOnDeliveryService", merchant, new { OrderId = (string)order["OrderId"], PayerName = "Mona Ali", PayerAddress = "5 Nile St, Giza" });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            // The payer's address is echoed in the reply. PayOnDelivery and PayerName are stored
            // on the order in the invoice service.
            Assert.Equal("5 Nile St, Giza", (string)res["PayerAddress"]);
            var cloud = CloudOrder(order);
            Assert.True((bool)cloud["PayOnDelivery"]);
            Assert.Equal("Mona Ali", (string)cloud["PayerName"]);
        }

        [Fact]
        public void PayYallaCodeOrder_pays_the_order_and_stores_a_cash_transaction()
        {
            var merchant = OrderMerchant();
            var order = NewOrder(merchant, 80m);
            string yallaCode = (string)CloudOrder(order)["YallaCode"];
            // Every other field is present, so the only thing missing is YallaCode.
            Assert.Equal("Request fields required: YallaCode", (string)TerminalCall("PayYallaCodeOrderService", merchant, new { OrderId = (string)order["OrderId"], PaymentRefNumber = "C-1", Amount = 80 })["Message"]);
            // The code read from the invoice service is used to pay, with PaymentMethod 4 and
            // Amount 80 in major units.
            var res = TerminalCall("PayYallaCodeOrderService", merchant, new { OrderId = (string)order["OrderId"], YallaCode = yallaCode, PaymentRefNumber = "C-1", PaymentMethod = 4, Amount = 80, MobileNumber = "201001112223" });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal("Paid", (string)CloudOrder(order)["OrderStatus"]);
            // TransNumber is the Transaction row's ID, sent as a string.
            long id = long.Parse((string)res["TransNumber"]);
            // The amounts and codes are joined with pipes and compared as one string. Amount 80 is
            // stored as 8000 in minor units with currency 818 and response code 0, and the
            // YallaCode becomes the invoice number.
            Assert.Equal("8000|818|0|" + yallaCode, Scalar("select \"Amount\" || '|' || \"CurrencyId\" || '|' || \"ResponseCode\" || '|' || \"InvoiceNumber\" from \"Transaction\" where \"ID\" = @id", ("id", id)));
            // Single requires exactly one logged request/response pair for the transaction; the
            // request holds the PaymentRefNumber and the response reports Success.
            var exchange = TerminalCall("FinancialTransactionsOperationGetRequestAndResponceService", merchant, new { TransactionId = id })["RequestsAndResponces"].Single();
            Assert.Equal("C-1", (string)JObject.Parse((string)exchange["Request"])["PaymentRefNumber"]);
            Assert.True((bool)JObject.Parse((string)exchange["Response"])["Success"]);

            // A second payment with a new reference is refused because the order is already Paid.
            res = TerminalCall("PayYallaCodeOrderService", merchant, new { OrderId = (string)order["OrderId"], YallaCode = yallaCode, PaymentRefNumber = "C-2", Amount = 80 });
            Assert.Equal("Order is Paid", (string)res["Message"]);
        }

        [Fact]
        public void MobilePayOTP_is_sent_by_SMS_and_accepted_once()
        {
            var merchant = OrderMerchant();
            var order = NewOrder(merchant);
            // The mobile number includes the merchant id, so the SMS inbox read below holds only
            // this test's messages.
            string poid = (string)order["OrderRefId"], mobile = "2011" + merchant.MerchantId;
            var sent = TerminalCall("SendMobilePayOTPService", merchant, new { POID = poid, Amount = 80, Currency = 818, MerchantName = "Nile Books", MobileNumber = mobile });
            Assert.True((bool)sent["Success"], (string)sent["Message"]);
            // The most recent SMS to the number is the one just sent.
            var sms = JArray.Parse(new HttpClient().GetStringAsync("http://127.0.0.1:8090/sms/messages?mobile=" + mobile).Result).Last;
            // The six-digit OTP follows the merchant name that was passed in the request.
            string otp = Regex.Match((string)sms["Text"], @"Nile Books is (\d{6})").Groups[1].Value;

            // Builds the check body with the notification id from the send reply and the same POID
            // and mobile.
            object Check(string code) => new { NotificationId = (long)sent["NotificationId"], POID = poid, MobileNumber = mobile, OTP = code };
            // Picks a code that cannot equal the real one: 111111 if the OTP happens to be 000000,
            // otherwise 000000.
            Assert.Equal("Invalid or expired OTP", (string)TerminalCall("CheckMobilePayOTPService", merchant, Check(otp == "000000" ? "111111" : "000000"))["Message"]);
            // The right code succeeds once, and repeating it fails, so an OTP is used up when it
            // is accepted.
            Assert.True((bool)TerminalCall("CheckMobilePayOTPService", merchant, Check(otp))["Success"]);
            Assert.False((bool)TerminalCall("CheckMobilePayOTPService", merchant, Check(otp))["Success"]);
            // An unknown POID is refused before any SMS is sent.
            Assert.Equal("Order not found", (string)TerminalCall("SendMobilePayOTPService", merchant, new { POID = "NO-SUCH-ORDER", MobileNumber = mobile })["Message"]);
        }
    }
}
