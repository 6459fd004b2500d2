/*
 * Tests the refund service on both payment routes. One route is a card sale made through
 * PayByCardService and refunded against the same card. The other is a wallet payment whose
 * Transaction row is written directly and refunded to the payer's wallet. Sale and Refund wrap the
 * two service calls as the merchant's Basic-authenticated user, and StandIn posts to the local
 * wallet service to open wallets and move money. Each test creates its own merchant and card, so
 * partial refunds add up only against that test's sale.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Xunit;
using static PayLinkManagement.Tests.TestClient;

namespace PayLinkManagement.Tests
{
    /// <summary>RefundTransactionService: card sales refunded at the card switch, wallet payments at the wallet system, and the refund rules.</summary>
    public class RefundTests
    {
        /// <summary>
        /// Card expiry two years ahead in yyMM form, so no sale or refund uses an expired card.
        /// </summary>
        private static readonly string Expiry = DateTime.Now.AddYears(2).ToString("yyMM");

        /// <summary>A card sale of the merchant; its SystemReference.</summary>
        private static long Sale(TestMerchant merchant, string pan, decimal amount)
        {
            var sale = Call("PayByCardService", merchant, new { AmountTrxn = amount, PAN = pan, DateExpiration = Expiry, cvv2 = "123", CardHolderName = "Refund Holder" });
            Assert.True((bool)sale["Success"], (string)sale["Message"]);
            // The SystemReference comes back as a string and becomes the TxnId of later refunds.
            return long.Parse((string)sale["SystemReference"]);
        }

        private static JObject Refund(TestMerchant merchant, long txnId, decimal amount, string pan = null)
        {
            // PAN stays null for wallet refunds; for card refunds it must be the sale's card.
            return Call("RefundTransactionService", merchant, new { TxnId = txnId, Amount = amount, PAN = pan, DateExpiration = Expiry, RefundReason = "Returned goods" });
        }

        private static JObject StandIn(string path, object body)
        {
            var content = new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json");
            return JObject.Parse(new HttpClient().PostAsync("http://127.0.0.1:8090/pwms/" + path, content).Result.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void A_card_sale_is_refunded_in_part_then_in_full()
        {
            var merchant = CreateMerchant();
            // Gives the user a push token of fb- plus the user name, so this user's push messages
            // can be read back below.
            Scalar("update \"UserProfile\" set \"FBToken\" = 'fb-' || @u where \"UserName\" = @u", ("u", merchant.UserName));
            string pan = NewCard();
            long sale = Sale(merchant, pan, 100);

            var part = Refund(merchant, sale, 30, pan);
            Assert.True((bool)part["Success"], (string)part["Message"]);
            // After 30 of 100 is refunded, 70 is left and refunds stay enabled; after the second
            // refund nothing is left and they are disabled.
            Assert.True((bool)part["IsEnableRefund"]);
            var full = Refund(merchant, sale, 70, pan);
            Assert.True((bool)full["Success"], (string)full["Message"]);
            Assert.False((bool)full["IsEnableRefund"]);

            // Both refunds together are 30 + 70 = 100, stored as 10000 in minor units, and the
            // sale is flagged refunded with that total.
            Assert.Equal(10000m, Scalar("select sum(\"Amount\") from \"Transaction\" where \"OriginalTxnId\" = @id and \"TxnTypeId\" = 2", ("id", sale)));
            Assert.Equal(10000m, Scalar("select \"TotalAmountRefunded\" from \"Transaction\" where \"ID\" = @id and \"IsRefunded\"", ("id", sale)));
            // Counts refund details through the refund rows whose OriginalTxnId is the sale, one
            // per refund.
            Assert.Equal(2L, Scalar("select count(*) from \"RefundTransactionDetails\" d join \"Transaction\" x on x.\"ID\" = d.\"OriginalTxnId\""
                + " where x.\"OriginalTxnId\" = @id and d.\"RefundReason\" = 'Returned goods'", ("id", sale)));
            // The latest notification is for the second refund of 70.00, while the push messages
            // include the first refund of 30.00.
            Assert.Equal("You refunded EGP 70.00 to Refund Holder", Scalar("select \"Message\" from \"UserNotification\" where \"UserName\" = @u order by \"Id\" desc limit 1",
                ("u", merchant.UserName)));
            Assert.Contains("You refunded EGP 30.00", new HttpClient().GetStringAsync("http://127.0.0.1:8090/push/messages?token=fb-" + merchant.UserName).Result);
        }

        [Fact]
        public void A_wallet_payment_is_refunded_to_the_payer_until_nothing_is_left()
        {
            var merchant = CreateMerchant();
            string payer = "011" + merchant.MerchantId;
            Scalar("update \"Terminal\" set \"IsDigitalQR\" = true where \"TerminalId\" = @t::numeric", ("t", merchant.TerminalId));
            StandIn("OpenWallet", new { Id = payer, Name = "Wallet Payer", Balance = 500 });
            StandIn("OpenWallet", new { Id = merchant.MerchantId, Name = "Test Merchant", Balance = 0 });
            // Moves 100 from the payer's 500 to the merchant, leaving the payer 400; its
            // ExternalTxnId ties the Transaction row below to this transfer.
            var payment = StandIn("M2MTransfer", new { ChannelId = 1, SecureHash = "payer-app", MID = payer, To = merchant.MerchantId, Amount = 100 });
            // Writes the payment as the merchant's transaction of 10000 minor units, the 100
            // transferred, with the payer's mobile and response code 0, since no service records
            // it in this test.
            long txnId = (long)Scalar("insert into \"Transaction\" (\"MerchantRefId\", \"TerminalNodeId\", \"TxnTypeId\", \"TransactionMethodId\", \"Amount\", \"CurrencyId\","
                + " \"ResponseCode\", \"Mobile\", \"ExternalReceiptNo\", \"Date\") select m.\"MerchantRefId\", t.\"NodeId\", 42, 2, 10000, 818, 0, @p, @x, now()"
                + " from \"Merchant\" m, \"Terminal\" t where m.\"MerchantId\" = @m::numeric and t.\"TerminalId\" = @t::numeric returning \"ID\"",
                ("p", payer), ("x", (string)payment["ExternalTxnId"]), ("m", merchant.MerchantId), ("t", merchant.TerminalId));

            var part = Refund(merchant, txnId, 40);
            Assert.True((bool)part["Success"], (string)part["Message"]);
            // The refund goes to the payer, the account stored in the payment's Mobile column.
            Assert.Equal(payer, (string)part["ReceiverAccountNumber"]);
            Assert.True((bool)Refund(merchant, txnId, 60)["Success"]);
            // 40 + 60 returns the full 100, so the payer is back at 500.
            Assert.Contains("\"Balance\":500", new HttpClient().GetStringAsync("http://127.0.0.1:8090/pwms/Wallet?id=" + payer).Result);
            Assert.Equal(2L, Scalar("select count(*) from \"Transaction\" where \"OriginalTxnId\" = @id and \"TxnTypeId\" = 43", ("id", txnId)));

            // Once the full amount is refunded, even 1 more is refused with the already-refunded
            // message rather than an amount message.
            Assert.Equal("The transaction is already refunded", (string)Refund(merchant, txnId, 1)["Message"]);
        }

        [Fact]
        public void A_refund_above_the_sale_or_above_what_is_left_is_refused()
        {
            var merchant = CreateMerchant();
            string pan = NewCard();
            long sale = Sale(merchant, pan, 50);
            // 50.01 exceeds the 50 sale; after 20 is refunded only 30 is left, so 30.01 is over
            // what remains.
            Assert.Equal("The refund amount is more than the transaction amount", (string)Refund(merchant, sale, 50.01m, pan)["Message"]);
            Assert.True((bool)Refund(merchant, sale, 20, pan)["Success"]);
            Assert.Equal("The refund amount is more than what is left to refund of the transaction", (string)Refund(merchant, sale, 30.01m, pan)["Message"]);
            // A fresh card number differs from the sale's card and is refused.
            Assert.Equal("The card is not the card of the transaction", (string)Refund(merchant, sale, 1, NewCard())["Message"]);
        }

        [Fact]
        public void Only_the_merchant_of_a_transaction_may_refund_it_and_only_while_it_allows_refunds()
        {
            var merchant = CreateMerchant();
            string pan = NewCard();
            long sale = Sale(merchant, pan, 40);
            // Another merchant refunding this sale and a transaction id that does not exist both
            // get the same generic reply.
            Assert.Equal("Invalid request", (string)Refund(CreateMerchant(), sale, 10, pan)["Message"]);
            Assert.Equal("Invalid request", (string)Refund(merchant, long.MaxValue, 10, pan)["Message"]);
            // With CanRefund off, even a valid refund of the merchant's own sale is refused.
            Scalar("update \"Merchant\" set \"CanRefund\" = false where \"MerchantId\" = @m::numeric", ("m", merchant.MerchantId));
            Assert.Equal("The merchant is not allowed to refund", (string)Refund(merchant, sale, 10, pan)["Message"]);
        }
    }
}
