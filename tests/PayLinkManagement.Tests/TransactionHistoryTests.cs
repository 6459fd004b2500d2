/*
 * Checks the reporting and notification services over transactions each test writes itself.
 * AddTransaction inserts rows straight into the Transaction table for a fresh merchant. Pay goes
 * through PayByCardService when the card switch's own references and logged messages are needed.
 * Results are read back through FilterTransactions, BuildTransactionChart and the
 * FinancialTransactions services, and each expected total is derived from the inserted amounts.
 * Mail tests read delivered messages from a maildir through Mails. Amounts are in minor units, so
 * 15050 appears as 150.50 in texts and 150.5 in the financial reports.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Xunit;
using static PayLinkManagement.Tests.TestClient;

namespace PayLinkManagement.Tests
{
    /// <summary>Transaction history, dashboard, receipts, mail and SMS, and the financial reports, over transactions stored as test data.</summary>
    public class TransactionHistoryTests
    {
        /// <summary>Stores an approved card transaction (type 1 sale, 2 refund) of the merchant's terminal, amounts in minor units.</summary>
        private static long AddTransaction(TestMerchant merchant, int type, long amount, int responseCode = 0, long tip = 0, long? originalId = null,
            string receiptNo = null, double hoursAgo = 1, string invoiceNo = null)
        {
            // The date is set hoursAgo hours back, so a test can put rows on an earlier day or
            // well within today. OrderId is ORD- plus the amount, which the CSV test searches by,
            // and card number and holder name are the same for every row.
            return (long)Scalar("insert into \"Transaction\" (\"MerchantRefId\", \"TerminalNodeId\", \"TxnTypeId\", \"TransactionMethodId\", \"MessageTypeId\", \"Amount\","
                + " \"TipAmount\", \"CurrencyId\", \"ResponseCode\", \"CardNo\", \"CardHolderName\", \"ExternalReceiptNo\", \"OriginalTxnId\", \"InvoiceNumber\", \"OrderId\", \"Date\")"
                + " select m.\"MerchantRefId\", t.\"NodeId\", @type, 1, 200, @amount, @tip, 818, @rc, '4111111111111111', 'MONA ALI', @receipt, @orig, @inv, 'ORD-' || @amount,"
                + " now() - make_interval(secs => @hours * 3600) from \"Merchant\" m, \"Terminal\" t where m.\"MerchantId\" = @m::numeric and t.\"TerminalId\" = @t::numeric returning \"ID\"",
                ("type", type), ("amount", amount), ("tip", tip), ("rc", responseCode), ("receipt", receiptNo), ("orig", originalId), ("inv", invoiceNo),
                ("hours", hoursAgo), ("m", merchant.MerchantId), ("t", merchant.TerminalId));
        }

        private static string[] Mails(string text)
        {
            // Delivered mails appear as files in the new subfolder of the directory named by
            // MAILDIR_PAYLINK.
            string dir = Path.Combine(Environment.GetEnvironmentVariable("MAILDIR_PAYLINK") ?? "", "new");
            // Polls up to 40 times with 250 ms between tries, about 10 seconds, because a mail may
            // arrive after the service has replied.
            for (int i = 0; i < 40; i++, System.Threading.Thread.Sleep(250))
            {
                var mails = Directory.Exists(dir) ? Directory.GetFiles(dir).Select(File.ReadAllText).Where(m => m.Contains(text)).ToArray() : new string[0];
                if (mails.Any())
                {
                    return mails;
                }
            }
            // The empty result makes the caller's Single fail the test when no matching mail
            // arrived in time.
            return new string[0];
        }

        [Fact]
        public void FilterTransactions_groups_the_history_by_day_with_net_totals_and_refund_state()
        {
            var merchant = CreateMerchant();
            // Thirty hours back is always a different calendar day from the rows written one hour
            // back, so the history has more than one day group.
            long sale = AddTransaction(merchant, 1, 15050, hoursAgo: 30);
            // 2000 plus a tip of 100 counts as 2100 in the totals.
            AddTransaction(merchant, 1, 2000, tip: 100);
            // Declined with response code 5: counted among the transactions but not in the amount.
            AddTransaction(merchant, 1, 999, responseCode: 5);
            // A refund of 5000 against the first sale.
            AddTransaction(merchant, 2, 5000, originalId: sale);

            var res = Call("FilterTransactionsService", merchant, new { DateFrom = "20200101", DateTo = DateTime.Now.AddDays(1).ToString("yyyyMMdd") });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal(4, (int)res["TotalCountAllTransaction"]);
            // 15050 + 2100 - 5000 = 12150: refunds subtract, tips add and the declined 999 is left
            // out.
            Assert.Equal(15050 + 2100 - 5000, (decimal)res["TotalAmountAllTransaction"]);
            // The per-day totals must add up to the overall total.
            Assert.Equal((decimal)res["TotalAmountAllTransaction"], res["Transactions"].Sum(d => (decimal)d["DateTotalAmount"]));
            var saleRow = res["Transactions"].SelectMany(d => d["DateTransactions"]).Single(t => (long)t["TransactionId"] == sale);
            Assert.True((bool)saleRow["IsRefundEnabled"]);
            // 15050 less the 5000 refunded leaves 10050, so the sale can still be refunded.
            Assert.Equal("10050", (string)saleRow["RemainingRefundAmount"]);
            Assert.Equal("Declined", (string)res["Transactions"].SelectMany(d => d["DateTransactions"]).Single(t => (string)t["Amnt"] == "999")["Status"]);
        }

        private static readonly string Expiry = DateTime.Now.AddYears(2).ToString("yyMM");

        private static JObject Pay(TestMerchant merchant, decimal amount, bool authorizeOnly = false, string pan = null)
        {
            var res = Call("PayByCardService", merchant, new { AmountTrxn = amount, PAN = pan ?? NewCard(), DateExpiration = Expiry, cvv2 = "123",
                CardHolderName = "Sara Adel", AuthorizeOnly = authorizeOnly });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            return res;
        }

        [Fact]
        public void Card_authorisation_capture_and_cash_payments_made_by_the_jobs_show_in_the_history_chart_and_reports()
        {
            var merchant = CreateMerchant();
            string pan = NewCard();
            // A sale of 100 on a known card, so it can later be refunded with the same card.
            var sale = Pay(merchant, 100, pan: pan);
            Pay(merchant, 40);
            // An authorisation of 30 that is captured next, and further down one of 20 that is
            // never captured.
            var auth = Pay(merchant, 30, authorizeOnly: true);
            Assert.True((bool)Call("CaptureService", merchant, new { SystemReference = (string)auth["SystemReference"], NetworkReference = (string)auth["NetworkReference"] })["Success"]);
            Pay(merchant, 20, authorizeOnly: true);
            Assert.True((bool)TerminalCall("PayByCashService", merchant, new { AmountTrxn = 2500, CurrencyCodeTrxn = 818 })["Success"]);
            Assert.True((bool)TerminalCall("PayByCashService", merchant, new { AmountTrxn = 1500, CurrencyCodeTrxn = 818 })["Success"]);
            // A refund of 25 by the merchant's user with Basic authentication.
            var refund = Call("RefundTransactionService", merchant, new { TxnId = (string)sale["SystemReference"], Amount = 25, PAN = pan, DateExpiration = Expiry, RefundReason = "Damaged box" });
            Assert.True((bool)refund["Success"], (string)refund["Message"]);
            string token = Guid.NewGuid().ToString("N");
            // Gives the user a Bearer token valid for five minutes, so the next refund is made
            // with Bearer authentication and recorded with a different source.
            Scalar("update \"UserProfile\" set \"AuthToken\" = @t, \"AuthTokenExpiration\" = now() + interval '5 minutes' where \"UserName\" = @u", ("t", token), ("u", merchant.UserName));
            var appRefund = Post("RefundTransactionService", new { TxnId = (string)sale["SystemReference"], Amount = 5, PAN = pan, DateExpiration = Expiry,
                DateTimeLocalTrxn = NewDateTimeLocalTrxn() }, ("Authorization", "Bearer " + token));
            Assert.True((bool)appRefund["Success"], (string)appRefund["Message"]);
            // The authorisation row itself cannot be refunded, even after its capture.
            Assert.Equal("The transaction cannot be refunded", (string)Call("RefundTransactionService", merchant, new { TxnId = (string)auth["SystemReference"], Amount = 5, PAN = pan, DateExpiration = Expiry })["Message"]);

            var history = Call("FilterTransactionsService", merchant, new { DateFrom = "20200101", DateTo = DateTime.Now.AddDays(1).ToString("yyyyMMdd") });
            var rows = history["Transactions"].SelectMany(d => d["DateTransactions"]).ToList();
            // Nine rows: sales of 100 and 40, two authorisations, the capture, two cash payments
            // and two refunds.
            Assert.Equal(9, (int)history["TotalCountAllTransaction"]);
            // In minor units: sales 100 and 40, the captured 30, cash 25 and 15, less refunds of
            // 25 and 5, give 18000. The uncaptured authorisation of 20 adds nothing.
            Assert.Equal(10000 + 4000 + 3000 + 2500 + 1500 - 2500 - 500, (decimal)history["TotalAmountAllTransaction"]);
            Assert.Equal((decimal)history["TotalAmountAllTransaction"], history["Transactions"].Sum(d => (decimal)d["DateTotalAmount"]));
            Assert.Equal(new[] { "Card Authorisation", "Card Authorisation", "Card Capture", "Cash", "Cash" },
                rows.Select(r => (string)r["TransType"]).Where(t => t != "Card Sale" && t != "Card Refund").OrderBy(t => t));
            // Authorisations can be neither sent nor refunded.
            Assert.All(rows.Where(r => (string)r["TransType"] == "Card Authorisation"), r => Assert.False((bool)r["IsSend"] || (bool)r["IsRefundEnabled"]));
            var refundRow = rows.Single(r => (string)r["TransactionId"] == (string)refund["SystemReference"]);
            Assert.Equal("Damaged box", (string)refundRow["RefundReason"]);
            Assert.Equal(merchant.UserName, (string)refundRow["RefundUserCreator"]);
            // The Basic call is recorded as MerchantPortal and the Bearer call as MerchantApp.
            Assert.Equal("MerchantPortal", (string)refundRow["RefundSource"]);
            // For card rows, the receipt number is the card switch's NetworkReference.
            Assert.Equal((string)refund["NetworkReference"], (string)refundRow["ReceiptNo"]);
            Assert.Equal("MerchantApp", (string)rows.Single(r => (string)r["TransactionId"] == (string)appRefund["SystemReference"])["RefundSource"]);
            var saleRow = rows.Single(r => (string)r["TransactionId"] == (string)sale["SystemReference"]);
            Assert.Equal(3, (int)saleRow["TxnIcon"]);
            Assert.Equal((string)sale["NetworkReference"], (string)saleRow["ReceiptNo"]);

            // The chart covers yesterday to tomorrow, which includes every row made above.
            var chart = Call("BuildTransactionChartService", merchant, new { DateFrom = DateTime.Now.AddDays(-1).ToString("yyyyMMdd"), DateTo = DateTime.Now.AddDays(1).ToString("yyyyMMdd") });
            Assert.Equal(2, (int)chart["TotalCountCashTransaction"]);
            // Seven card rows and two cash rows make up the nine, and the chart total is the same
            // 18000.
            Assert.Equal(7, (int)chart["TotalCountCardTransaction"]);
            Assert.Equal("18000", (string)chart["TotalAmountAllTransaction"]);

            var report = Call("FinancialTransactionsMerchantService", merchant, new { PageSize = 20, PageNumber = 1 });
            Assert.Equal(9, (int)report["OrderTransactions"]["TotalCount"]);
            // 100 + 40 + 30 + 25 + 15 = 210, leaving out refunds and the uncaptured authorisation.
            Assert.Equal(210m, (decimal)report["TotalSales"]);
            string name = (string)Scalar("select \"MerchantName\" from \"Merchant\" where \"MerchantId\" = @m::numeric", ("m", merchant.MerchantId));
            // The bank's CSV export filtered by this merchant's name lists the same nine rows.
            Assert.Equal(9, Call("FinancialTransactionsOperationCSVService", merchant, new { BankId = 1, MerchantName = name })["OrderTransactionsRes"].Count());
        }

        [Fact]
        public void FilterTransactions_pages_the_external_transactions_of_an_invoice_cloud_merchant()
        {
            // A merchant whose terminal is not a card terminal, then flagged as an invoice-cloud
            // merchant.
            var merchant = CreateMerchant(false);
            Scalar("update \"Merchant\" set \"IsInvoiceCloud\" = true where \"MerchantId\" = @m::numeric", ("m", merchant.MerchantId));
            AddTransaction(merchant, 1, 12000, invoiceNo: "501");
            AddTransaction(merchant, 1, 8000, invoiceNo: "502");
            AddTransaction(merchant, 1, 3000, responseCode: 5, invoiceNo: "503");

            // InvoiceStatus 1 leaves the two approved invoices without the declined 503, and the
            // page of two holds 501 then 502.
            var res = Call("FilterTransactionsService", merchant, new { ItemPerPage = 2, PageNumber = 1, InvoiceStatus = 1, SortOrder = "desc", SortColumn = 2 });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal(2, (int)res["TotalCount"]);
            Assert.Equal(new[] { "501", "502" }, res["TransactionsList"].Select(t => (string)t["InvoiceId"]));
            // Filtering by InvoiceId finds 503 even though it was declined.
            Assert.Equal("503", (string)Call("FilterTransactionsService", merchant, new { ItemPerPage = 5, PageNumber = 1, InvoiceId = 503 })["TransactionsList"].Single()["InvoiceId"]);
        }

        [Fact]
        public void BuildTransactionChart_totals_the_channels_and_draws_the_days()
        {
            var merchant = CreateMerchant();
            // Placed six and three minutes back, on the day the chart is asked for.
            long sale = AddTransaction(merchant, 1, 15050, hoursAgo: 0.1);
            AddTransaction(merchant, 2, 5000, originalId: sale, hoursAgo: 0.05);
            AddTransaction(merchant, 1, 700, responseCode: 5, hoursAgo: 0.05);
            string today = DateTime.Now.ToString("yyyyMMdd");

            var res = Call("BuildTransactionChartService", merchant, new { DateFrom = today, DateTo = today });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            // The sale and its refund are the two card rows; the declined 700 is not counted.
            Assert.Equal(2, (int)res["TotalCountCardTransaction"]);
            // 15050 - 5000 = 10050, both for the card channel and overall.
            Assert.Equal("10050", (string)res["TotalAmountCardTransaction"]);
            Assert.Equal("10050", (string)res["TotalAmountAllTransaction"]);
            // The timeline series is keyed by day as dd/MM, and today's point holds the same
            // 10050.
            Assert.Equal(10050, (long)res["TransactionsTimeline"]["ChartSeriesList"][0]["ChartData"][DateTime.Now.ToString("dd/MM")]);

            var day = Call("BuildTransactionChartService", merchant, new { DurationType = 1 });
            // With DurationType 1 the mobile chart's values add back to the same 10050.
            Assert.Equal(10050m, day["TransactionsByDurationCategory"]["ChartDataMobile"].Children<JProperty>().Sum(p => (decimal)p.Value));
            // A DateFrom with dashes is not in yyyyMMdd form and is refused.
            Assert.False((bool)Call("BuildTransactionChartService", merchant, new { DateFrom = "2026-01-01" })["Success"]);
        }

        [Fact]
        public void GetReceiptLink_gives_the_receipt_page_of_the_merchants_own_transaction_only()
        {
            var merchant = CreateMerchant();
            long id = AddTransaction(merchant, 1, 2500);
            var res = Call("GetReceiptLinkService", merchant, new { TransactionId = id });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            // The link is the receipt page with the transaction's ReceiptToken as its id.
            Assert.Equal("http://127.0.0.1:8080/Receipt?id=" + Scalar("select \"ReceiptToken\" from \"Transaction\" where \"ID\" = @id", ("id", id)), (string)res["ReceiptLink"]);

            var other = CreateMerchant();
            // Another merchant's user cannot get the link for this transaction.
            Assert.Equal("Transaction not related to this merchant", (string)Call("GetReceiptLinkService", other, new { TransactionId = id })["Message"]);
        }

        [Fact]
        public void SendReceiptToEmail_mails_the_receipt_and_fails_without_an_address()
        {
            var merchant = CreateMerchant();
            string receiptNo = "R" + merchant.MerchantId;
            long id = AddTransaction(merchant, 1, 15050, receiptNo: receiptNo);
            Assert.True((bool)Call("SendReceiptToEmailService", merchant, new { TransactionId = id, EmailTo = "mona@customer.example" })["Success"]);
            // The text Your receipt plus this test's receipt number finds its mail, which must
            // show 15050 as EGP 150.50.
            var mail = Mails("Your receipt " + receiptNo).Single();
            Assert.Contains("EGP 150.50", mail);
            // Without EmailTo the call fails.
            Assert.False((bool)Call("SendReceiptToEmailService", merchant, new { TransactionId = id })["Success"]);
        }

        [Fact]
        public void SendEmail_fills_the_banks_templates_with_the_payment_link_or_the_receipt_and_requires_the_address()
        {
            var merchant = CreateMerchant();
            // NotificationType 1 fills the payment-request template with the link, the amount and
            // the payer name.
            var res = Call("SendEmailService", merchant, new
            {
                EmailAddress = "hany@customer.example",
                EmailSubject = "Payment request",
                NotificationData = new { NotificationType = 1, TransactionAmount = "EGP 99.00", PayLink = "http://pay.example/" + merchant.MerchantId, PayerName = "Hany" }
            });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            // Other tests may send the same amount, so the mail is picked by the merchant id in
            // its link.
            Assert.Contains("Dear Hany, please pay EGP 99.00: http://pay.example/" + merchant.MerchantId, Mails("Payment request of EGP 99.00").Single(m => m.Contains(merchant.MerchantId)));

            var sale = Pay(merchant, 64.25m);
            // NotificationType 2 builds the receipt from the sale given by its SystemReference,
            // with that sale's card holder and merchant names.
            Assert.True((bool)Call("SendEmailService", merchant, new { EmailAddress = "sara@customer.example", EmailSubject = "Receipt", BraroNiaRefNo = (long)sale["SystemReference"],
                NotificationData = new { NotificationType = 2 } })["Success"]);
            Assert.Contains("Dear Sara Adel, you paid 64.25 EGP to Test Merchant " + merchant.MerchantId, Mails("Payment receipt " + (string)sale["NetworkReference"]).Single());
            // With no address the reply names Email as the missing field.
            Assert.Equal("Request fields required: Email", (string)Call("SendEmailService", merchant, new { EmailSubject = "x" })["Message"]);

            // A mail with its own body and a base64 PDF attachment; it is found by the subject
            // holding the merchant id and must carry the attachment data.
            Assert.True((bool)Call("SendEmailService", merchant, new { EmailAddress = "doc@customer.example", EmailSubject = "Statement " + merchant.MerchantId, EmailBody = "Attached",
                EmailAttachment = "JVBERg==", AttachmentType = 1, EmailAttachmentMediaType = "application/pdf", EmailAttachmentName = "statement.pdf" })["Success"]);
            Assert.Contains("JVBERg==", Mails("Statement " + merchant.MerchantId).Single());
        }

        [Fact]
        public void SendSms_sends_the_receipt_of_a_transaction_through_the_gateway()
        {
            var merchant = CreateMerchant();
            string mobile = "2010" + merchant.MerchantId;
            long id = AddTransaction(merchant, 1, 15050, receiptNo: "S" + merchant.MerchantId);
            // The text is built from the transaction: the holder name, 15050 shown as 150.50 EGP,
            // and the receipt number.
            Assert.True((bool)Call("SendSmsService", merchant, new { MobileNumber = mobile, TransactionId = id.ToString() })["Success"]);
            // Last is the newest message the gateway holds for this mobile.
            var sms = JArray.Parse(new HttpClient().GetStringAsync("http://127.0.0.1:8090/sms/messages?mobile=" + mobile).Result).Last;
            Assert.Equal("Dear MONA ALI, your payment of 150.50 EGP was received. Ref S" + merchant.MerchantId, (string)sms["Text"]);
            // With neither a transaction nor notification data there is no message to send.
            Assert.Equal("Request fields required: SmsMessage", (string)Call("SendSmsService", merchant, new { MobileNumber = mobile })["Message"]);
            // Notification data without a transaction id, and the id 0, both find no transaction.
            Assert.Equal("Transaction not found", (string)Call("SendSmsService", merchant, new { MobileNumber = mobile, NotificationData = new { NotificationType = 3 } })["Message"]);
            Assert.Equal("Transaction not found", (string)Call("SendSmsService", merchant, new { MobileNumber = mobile, TransactionId = "0" })["Message"]);
        }

        [Fact]
        public void FinancialTransactionsMerchant_totals_sales_and_refunds_and_lists_the_orders()
        {
            var merchant = CreateMerchant();
            long sale = AddTransaction(merchant, 1, 15050);
            AddTransaction(merchant, 1, 2000);
            AddTransaction(merchant, 2, 5000, originalId: sale);

            var res = Call("FinancialTransactionsMerchantService", merchant, new { PageSize = 2, PageNumber = 1 });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            // 150.50 + 20.00 = 170.50 in sales; less the 50.00 refund this leaves 120.50
            // available, with no transfers.
            Assert.Equal(170.5m, (decimal)res["TotalSales"]);
            Assert.Equal(50m, (decimal)res["TotalCustomerRefund"]);
            Assert.Equal(0m, (decimal)res["TotalTransfer"]);
            Assert.Equal(120.5m, (decimal)res["AvailableBalance"]);
            // Three orders in all, two of them on the first page because PageSize is 2.
            Assert.Equal(3, (int)res["OrderTransactions"]["TotalCount"]);
            Assert.Equal(2, res["OrderTransactions"]["Items"].Count());

            // Order ids are ORD- plus the stored amount, so ORD-15050 picks the first sale alone.
            var csv = Call("FinancialTransactionsMerchantCSVService", merchant, new { OrderId = "ORD-15050" });
            Assert.Equal(150.5m, (decimal)csv["OrderTransactionsRes"].Single()["Amount"]);
            // The bankadmin user has no merchant, so the merchant report refuses it.
            Assert.Equal("Merchant does not exist", (string)Post("FinancialTransactionsMerchantService", new { DateTimeLocalTrxn = NewDateTimeLocalTrxn(), PageSize = 2, PageNumber = 1 }, Basic("bankadmin"))["Message"]);
        }

        [Fact]
        public void FinancialTransactionsOperation_reports_the_banks_orders_with_their_settlement_day()
        {
            var merchant = CreateMerchant();
            AddTransaction(merchant, 1, 4200, hoursAgo: 0.01);
            string name = (string)Scalar("select \"MerchantName\" from \"Merchant\" where \"MerchantId\" = @m::numeric", ("m", merchant.MerchantId));

            var res = Call("FinancialTransactionsOperationService", merchant, new { PageSize = 10, PageNumber = 1, BankId = 1, MerchantName = name });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            var row = res["OrderTransactions"]["Items"].Single();
            Assert.Equal(42m, (decimal)row["Amount"]);
            // A row made now is expected to settle three days after today.
            Assert.Equal(DateTime.Today.AddDays(3), (DateTime)row["SettlementDate"]);
            // The bank's total also covers other merchants' rows, so it is only checked to be at
            // least this 42.
            Assert.True((decimal)res["TotalSales"] >= 42m);
            // Page numbers start at 1; 0 is refused.
            Assert.Equal("PageNumber must be 1 or more", (string)Call("FinancialTransactionsOperationService", merchant, new { PageSize = 10, PageNumber = 0 })["Message"]);

            var csv = Call("FinancialTransactionsOperationCSVService", merchant, new { BankId = 1, MerchantName = name });
            Assert.Equal(42m, (decimal)csv["OrderTransactionsRes"].Single()["Amount"]);
        }

        [Fact]
        public void FinancialTransactionsOperation_gives_the_card_switch_messages_of_a_card_sale()
        {
            var merchant = CreateMerchant();
            string pan = NewCard();
            var sale = Pay(merchant, 75, pan: pan);
            var logs = Call("FinancialTransactionsOperationGetRequestAndResponceService", merchant, new { TransactionId = (long)sale["SystemReference"] });
            Assert.True((bool)logs["Success"], (string)logs["Message"]);
            var exchange = logs["RequestsAndResponces"].Single();
            // One logged exchange with the card switch: its request holds the amount 7500 in minor
            // units, and its response's RRN equals the sale's NetworkReference.
            Assert.Equal("Card switch (NPG)", (string)exchange["HostName"]);
            Assert.Equal(7500, (long)JObject.Parse((string)exchange["Request"])["Amount"]);
            Assert.Equal((string)sale["NetworkReference"], (string)JObject.Parse((string)exchange["Response"])["RRN"]);
            var refund = Call("RefundTransactionService", merchant, new { TxnId = (string)sale["SystemReference"], Amount = 5, PAN = pan, DateExpiration = Expiry });
            logs = Call("FinancialTransactionsOperationGetRequestAndResponceService", merchant, new { TransactionId = (long)refund["SystemReference"] });
            // The logged refund request masks the card number as the first six digits, six
            // asterisks and the last four.
            Assert.Equal(pan.Substring(0, 6) + "******" + pan.Substring(12), (string)JObject.Parse((string)logs["RequestsAndResponces"].Single()["Request"])["PAN"]);
            // A negative transaction id finds nothing.
            Assert.Equal("Transaction not found", (string)Call("FinancialTransactionsOperationGetRequestAndResponceService", merchant, new { TransactionId = -1 })["Message"]);
        }
    }
}
