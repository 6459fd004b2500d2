/*
 * Drives the bill-payment services against the invoice cloud the way the merchant app would.
 * Helpers create a merchant flagged for the cloud, then a service and invoices through Cloud. The
 * tests call the services with TerminalCall and check responses, database rows, the SMS log and
 * short links. Each test builds its own merchant, service and invoices, so no test sees another's
 * invoices. An invoice's amount plus its fees is what a payment must match.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Xunit;
using static PayLinkManagement.Tests.TestClient;

namespace PayLinkManagement.Tests
{
    /// <summary>Bills and invoices through the invoice cloud (the /invc stand-in, set up through its /setup routes), called as the merchant app does.</summary>
    public class InvoicePaymentTests
    {
        /// <summary>An invoice-cloud merchant with an account of the given balance and credit at the cloud.</summary>
        private static TestMerchant InvoiceMerchant(decimal balance = 500, decimal credit = 0)
        {
            var merchant = CreateMerchant();
            // Flags the merchant as an invoice-cloud merchant in the database. Without this flag
            // the billers inquiry refuses the merchant, as the first test shows with a plain
            // merchant.
            Scalar("update \"Merchant\" set \"IsInvoiceCloud\" = true where \"MerchantId\" = @m::numeric", ("m", merchant.MerchantId));
            // Registers the same merchant id at the cloud with its balance and credit limit, which
            // the balance test later reads back.
            Cloud("merchant", new { merchant.MerchantId, Balance = balance, CreditLimit = credit });
            return merchant;
        }

        private static int NewService(string biller, bool cashOut = false)
        {
            // Every service gets one input field, Meter, which Inquiry fills as field Id 1.
            // Commission is fixed, so services differ only in biller name and cash-out flag.
            return (int)Cloud("service", new { Category = "Utilities", Biller = biller, Name = biller + " bill", IsCashOut = cashOut, Commission = 1.5m, Fields = new[] { "Meter" } })["ServiceId"];
        }

        private static string NewInvoice(int serviceId, string account, decimal amount, decimal fees = 0)
        {
            return (string)Cloud("invoice", new { ServiceId = serviceId, Account = account, AccountName = "Ahmed Ali", Title = "March bill", InvoiceAmount = amount, InvoiceFees = fees })["InvoiceNo"];
        }

        private static object Inquiry(int serviceId, string account)
        {
            // Asks for the first page of up to ten invoices for the account, keyed by the
            // service's only field.
            return new { ServiceId = serviceId, CurrentPage = 1, PageSize = 10, Fields = new[] { new { Id = 1, Value = account, Name = "Meter" } } };
        }

        [Fact]
        public void BillersInq_lists_the_payments_or_cash_out_services_and_refuses_a_merchant_without_the_invoice_cloud()
        {
            var merchant = InvoiceMerchant();
            int bill = NewService("Delta Water"), cashOut = NewService("Delta Wallet", cashOut: true);
            var res = TerminalCall("BillersInqService", merchant);
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Contains(res["Payments"], p => (int)p["Id"] == bill && (string)p["Fields"][0]["FieldName"] == "Meter");
            // Cash-out services are left out of the default list and appear only when
            // GetCashOutServices is true.
            Assert.DoesNotContain(res["Payments"], p => (int)p["Id"] == cashOut);
            Assert.Contains(res["Categories"], c => c["Billers"].Any(b => (string)b["Name"] == "Delta Water"));

            res = TerminalCall("BillersInqService", merchant, new { GetCashOutServices = true });
            Assert.True((bool)res["IsCashOutServices"]);
            Assert.Contains(res["Payments"], p => (int)p["Id"] == cashOut);

            Assert.Equal("The merchant is not registered with the invoice cloud", (string)TerminalCall("BillersInqService", CreateMerchant())["Message"]);
        }

        [Fact]
        public void InvoiceInq_pages_the_unpaid_invoices_of_an_account_and_passes_on_the_cloud_error_ticket()
        {
            var merchant = InvoiceMerchant();
            int service = NewService("Giza Gas");
            string first = NewInvoice(service, "G-1", 40, 2);
            NewInvoice(service, "G-1", 30);
            // Two invoices exist for G-1 and a page holds one. TotalCount therefore counts both,
            // while Invoices holds the first one created: its amount 40 plus fees 2 gives 42.
            var res = TerminalCall("InvoiceInqService", merchant, new { ServiceId = service, CurrentPage = 1, PageSize = 1, Fields = new[] { new { Id = 1, Value = "G-1", Name = "Meter" } } });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal("Ahmed Ali", (string)res["AccountName"]);
            Assert.Equal(2, (int)res["TotalCount"]);
            var invoice = res["Invoices"].Single();
            Assert.Equal(first, (string)invoice["InvoiceNo"]);
            Assert.Equal(42m, (decimal)invoice["Amount"]);

            res = TerminalCall("InvoiceInqService", merchant, Inquiry(service, "G-404"));
            Assert.False((bool)res["Success"]);
            // An account with no invoices fails, and the cloud's error ticket, starting with
            // INVC-, is passed on to the caller.
            Assert.StartsWith("INVC-", (string)res["InvErrorTicket"]);
        }

        [Fact]
        public void PayInvoice_in_cash_stores_the_transaction_sends_the_SMS_receipt_and_marks_the_invoice_paid()
        {
            var merchant = InvoiceMerchant();
            int service = NewService("Cairo Power");
            string invoiceNo = NewInvoice(service, "P-9", 80, 2.5m), mobile = "2012" + merchant.MerchantId;
            // A zero amount is refused as an invalid request.
            Assert.Equal("Invalid request", (string)TerminalCall("PayInvoiceService", merchant, new { Amount = 0, PaymentMethod = 1, InvoiceNo = invoiceNo })["Message"]);

            // The amount equals the invoice amount plus its fees: 80 + 2.5 = 82.5.
            var res = TerminalCall("PayInvoiceService", merchant, new { Amount = 82.5m, PaymentMethod = 1, InvoiceNo = invoiceNo, MobileNo = mobile });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal(invoiceNo, (string)res["InvoiceNumber"]);
            // The stored amount is in hundredths, so 82.5 is kept as 8250. The row also records
            // the transaction type, the method and the mobile the receipt went to.
            Assert.Equal("8250|41|4|" + mobile, Scalar("select \"Amount\" || '|' || \"TxnTypeId\" || '|' || \"TransactionMethodId\" || '|' || \"Mobile\" from \"Transaction\" where \"InvoiceNumber\" = @i", ("i", invoiceNo)));
            JToken sms = null;
            // Polls the SMS log up to 40 times, 250 ms apart (about ten seconds), since the
            // message may arrive after the response. The sleep sits in the loop's increment, so it
            // also runs once after the message is found.
            for (int i = 0; i < 40 && sms == null; i++, Thread.Sleep(250))
            {
                sms = JArray.Parse(new HttpClient().GetStringAsync("http://127.0.0.1:8090/sms/messages?mobile=" + mobile).Result).LastOrDefault();
            }
            Assert.NotNull(sms);
            // The short-link code is the last path segment of the SMS text. Its stored long URL
            // must end in the receipt link for the transaction's MessageId.
            string code = ((string)sms["Text"]).Split('/').Last();
            Assert.Contains((string)res["ReferenceNumber"], (string)sms["Text"]);
            Assert.EndsWith("/Receipt?id=" + Scalar("select \"MessageId\" from \"Transaction\" where \"InvoiceNumber\" = @i", ("i", invoiceNo)),
                (string)Scalar("select \"LongUrl\" from \"ShortUrl\" where \"Code\" = @c", ("c", code)));

            // Once paid, the invoice drops out of the unpaid list, and a second payment of it is
            // refused.
            Assert.Empty(TerminalCall("InvoiceInqService", merchant, Inquiry(service, "P-9"))["Invoices"]);
            Assert.Equal("The invoice is already paid", (string)TerminalCall("PayInvoiceService", merchant, new { Amount = 82.5m, PaymentMethod = 1, InvoiceNo = invoiceNo })["Message"]);
        }

        [Fact]
        public void GetMerchantInvoiceBalance_shows_the_credit_drawn_once_the_balance_is_spent()
        {
            var merchant = InvoiceMerchant(balance: 50, credit: 100);
            string invoiceNo = NewInvoice(NewService("Alex Water"), "W-3", 70);
            Assert.True((bool)TerminalCall("PayInvoiceService", merchant, new { Amount = 70, PaymentMethod = 1, InvoiceNo = invoiceNo })["Success"]);
            // The balance of 50 covers only part of the 70 bill, so 20 is drawn from the credit
            // limit of 100. That leaves available balance 0, available credit 80 and credit due
            // 20.
            var res = TerminalCall("GetMerchantInvoiceBalanceService", merchant);
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal(0m, (decimal)res["AvailableBalance"]);
            Assert.Equal(80m, (decimal)res["AvaliableCreditLimit"]);
            Assert.Equal(20m, (decimal)res["CreditDue"]);
        }
    }
}
