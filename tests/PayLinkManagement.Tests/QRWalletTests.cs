/*
 * Exercises the QR and wallet services end to end. Each test builds a fresh merchant in the
 * database and, where needed, opens wallets at the local wallet service. It then calls the service
 * under test over HTTP and checks both the reply and what the wallet service or database holds
 * afterwards. CreateWalletMerchant links the new merchant to a WalletAccount row and marks its
 * terminal as digital QR, which the wallet-based tests need before any call. Wallet opens an
 * account when given a body and reads it back otherwise, so tests open accounts first and read
 * balances after the call under test.
 */
using Newtonsoft.Json.Linq;
using SOLRANEX.Security;
using System;
using System.Net.Http;
using System.Text;
using System.Web;
using Xunit;
using static PayLinkManagement.Tests.TestClient;

namespace PayLinkManagement.Tests
{
    /// <summary>QR and wallet: static QR, parsing ISO QRs, the MoMo QR link, quick codes, transfers and requests to pay.</summary>
    public class QRWalletTests
    {
        /// <summary>
        /// Runs once, before any test of this class, so the variable is set for the whole process
        /// before any call reads it.
        /// </summary>
        static QRWalletTests()
        {
            Environment.SetEnvironmentVariable("PAYLINK_AESGCM256_KEY", "Q+KPYBLfNDG0uhD3CbSnpxObJ1wImn7+FTJ2pZO8pck=");
        }

        /// <summary>A merchant with a Meeza Digital wallet (its id at the wallet system) and a digital-QR terminal.</summary>
        private static TestMerchant CreateWalletMerchant(out string walletId)
        {
            var merchant = CreateMerchant();
            walletId = "TW" + merchant.MerchantId;
            // One statement inserts the wallet account and points the merchant at it through the
            // CTE's returned Id, so the merchant never refers to a missing account. The wallet's
            // mobile number is 010 followed by the merchant id, which keeps it distinct per
            // merchant.
            Scalar("with w as (insert into \"WalletAccount\" (\"MobileNumber\", \"MerchantIdTahweel\") values ('010' || @m, @w) returning \"Id\")"
                + " update \"Merchant\" set \"IsTahweel\" = true, \"IsSVAAccount\" = true, \"WalletAccountId\" = (select \"Id\" from w) where \"MerchantId\" = @m::numeric",
                ("m", merchant.MerchantId), ("w", walletId));
            // The QR and wallet services in these tests are called on this terminal, so it must
            // carry the digital-QR flag.
            Scalar("update \"Terminal\" set \"IsDigitalQR\" = true where \"TerminalId\" = @t::numeric", ("t", merchant.TerminalId));
            return merchant;
        }

        /// <summary>Opens a wallet at the wallet system's stand-in, or reads one back when body is null.</summary>
        private static JObject Wallet(string id, object body = null)
        {
            var http = new HttpClient();
            // A null body selects the read path; any other body is serialized to JSON and posted
            // to open a wallet. Either reply must be a JSON object, or JObject.Parse throws.
            string reply = body == null ? http.GetStringAsync("http://127.0.0.1:8090/pwms/Wallet?id=" + id).Result
                : http.PostAsync("http://127.0.0.1:8090/pwms/OpenWallet", new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
            return JObject.Parse(reply);
        }

        [Fact]
        public void The_static_QR_parses_back_to_the_merchant()
        {
            var merchant = CreateWalletMerchant(out string walletId);
            // A static QR carries no amount, which is why the parsed Amount below is 0.
            var qr = Post("GetStaticQRService", merchant.Signed());
            Assert.True((bool)qr["Success"], (string)qr["Message"]);
            Assert.Equal(walletId, (string)qr["TahweelMerchantId"]);

            var parsed = Post("ParseISOQRService", Signed(merchant, new { ISOQR = (string)qr["ISOQR"] }));
            Assert.True((bool)parsed["Success"], (string)parsed["Message"]);
            // Parsing maps the QR back to the wallet id ("TW" plus the merchant id), not to the
            // merchant id itself, and the first additional data field holds the terminal id.
            Assert.Equal(walletId, (string)parsed["MID"]);
            Assert.Equal("Test Merchant " + merchant.MerchantId, (string)parsed["MName"]);
            Assert.Equal(0m, (decimal)parsed["Amount"]);
            Assert.Equal(merchant.TerminalId, (string)parsed["AdditionalDataFields"][0]["Value"]);
        }

        [Fact]
        public void A_QR_with_a_wrong_check_sum_or_a_paid_notification_is_refused()
        {
            var merchant = CreateWalletMerchant(out _);
            string qr = (string)Post("GetStaticQRService", merchant.Signed())["ISOQR"];
            // Replaces the last character with 0, or with 1 when it already ends in 0, so the
            // string always differs from the valid QR in its final character and the parse must
            // refuse it.
            Assert.Equal("InvalidQRField", (string)Post("ParseISOQRService", Signed(merchant, new { ISOQR = qr.Substring(0, qr.Length - 1) + (qr.EndsWith("0") ? "1" : "0") }))["Message"]);

            // A notification already marked paid that carries the same valid QR; parsing by
            // NotificationId must refuse it even though the QR itself is correct.
            long paid = Convert.ToInt64(Scalar("insert into \"UserNotification\" (\"UserName\", \"ISOQR\", \"IsPaid\") values (@u, @q, true) returning \"Id\"",
                ("u", merchant.UserName), ("q", qr)));
            Assert.Equal("The order is already paid", (string)Post("ParseISOQRService", Signed(merchant, new { NotificationId = paid }))["Message"]);
        }

        [Fact]
        public void The_MoMo_QR_link_carries_the_merchant_and_terminal()
        {
            var merchant = CreateMerchant();
            // The account's mobile number is 23320 followed by the merchant id; the service is
            // later called with it prefixed by +.
            string mobile = "23320" + merchant.MerchantId;
            // The link is expected to name this terminal, which is marked as the merchant's
            // default.
            Scalar("update \"Terminal\" set \"IsDefaultTerminal\" = true where \"TerminalId\" = @t::numeric", ("t", merchant.TerminalId));
            Scalar("with a as (insert into \"MomoPayAccount\" (\"MomoPayMobileNumber\", \"EnableMomoQRGenerator\") values (@n, true) returning \"Id\")"
                + " update \"Merchant\" set \"IsMoMoPay\" = true, \"MomoPayAccountId\" = (select \"Id\" from a) where \"MerchantId\" = @m::numeric", ("n", mobile), ("m", merchant.MerchantId));

            var link = Post("MTNQrGeneratorService", new { MerchantNumber = "+" + mobile, DateTimeLocalTrxn = NewDateTimeLocalTrxn() });
            Assert.True((bool)link["Success"], (string)link["Message"]);
            // The link's mtoken query parameter is an AesGcm256 ciphertext whose plain text is a
            // JSON object with MID and TID.
            string token = HttpUtility.ParseQueryString(new Uri((string)link["Url"]).Query)["mtoken"];
            var ids = JObject.Parse(AesGcm256.decrypt(token));
            Assert.Equal(merchant.MerchantId, (string)ids["MID"]);
            Assert.Equal(merchant.TerminalId, (string)ids["TID"]);

            // The bare prefix without the merchant digits matches no account and is refused.
            Assert.Equal("Invalid mobile number", (string)Post("MTNQrGeneratorService", new { MerchantNumber = "+23320", DateTimeLocalTrxn = NewDateTimeLocalTrxn() })["Message"]);
        }

        [Fact]
        public void A_wallet_merchant_gets_a_quick_code()
        {
            var merchant = CreateWalletMerchant(out _);
            Wallet(merchant.MerchantId, new { Id = merchant.MerchantId, Name = "Shop", Balance = 0 });
            var app = ("ProductId", "MerchantApp");
            // The calls carry a ProductId header of MerchantApp alongside the signed body; a
            // successful reply holds a code of exactly eight digits.
            var code = Post("GenerateQuickCodeServices", Signed(merchant, new { AmountValue = 25.5m }), app);
            Assert.True((bool)code["Success"], (string)code["Message"]);
            Assert.Matches("^[0-9]{8}$", (string)code["QuickCode"]);

            // A negative amount is refused before any code is issued.
            Assert.Equal("Invalid AmountValue.", (string)Post("GenerateQuickCodeServices", Signed(merchant, new { AmountValue = -1m }), app)["Message"]);
        }

        [Fact]
        public void A_transfer_moves_money_between_two_merchants_wallets_and_holds_the_shadow_balance()
        {
            var sender = CreateWalletMerchant(out _);
            var receiver = CreateWalletMerchant(out _);
            // Gives the sender an AMSBalance row with 100000 in its second column; Shadow later
            // reads this row's ShadowBalance. The receiver gets no row.
            Scalar("insert into \"AMSBalance\" select \"MerchantRefId\", 100000 from \"Merchant\" where \"MerchantId\" = @m::numeric", ("m", sender.MerchantId));
            Wallet(sender.MerchantId, new { Id = sender.MerchantId, Name = "Sender", Balance = 1000 });
            Wallet(receiver.MerchantId, new { Id = receiver.MerchantId, Name = "Receiver", Balance = 0 });
            var app = ("ProductId", "MerchantApp");
            // Every transfer in this test is signed by the sender, in currency 818, to the given
            // wallet id.
            object Transfer(decimal amount, string to) => Signed(sender, new { Amount = amount, Currency = "818", RecieverNumber = to });
            // Reads the sender's ShadowBalance through the MerchantRefId join.
            object Shadow() => Scalar("select \"ShadowBalance\" from \"AMSBalance\" b join \"Merchant\" m using (\"MerchantRefId\") where m.\"MerchantId\" = @m::numeric", ("m", sender.MerchantId));

            var sent = Post("M2MTransactionService", Transfer(150.25m, receiver.MerchantId), app);
            Assert.True((bool)sent["Success"], (string)sent["Message"]);
            Assert.True((long)sent["PWMSTxnId"] > 0);
            Assert.Equal(150.25m, (decimal)Wallet(receiver.MerchantId)["Balance"]);
            // The 150.25 transferred is held as 15025, the amount in minor units.
            Assert.Equal(15025m, Shadow());

            Assert.Equal("Invalid amount", (string)Post("M2MTransactionService", Transfer(0, receiver.MerchantId), app)["Message"]);
            // The wallet started at 1000 and has 849.75 left after the first transfer, so 900 is
            // more than the balance.
            Assert.Equal("The balance is not enough for this transaction", (string)Post("M2MTransactionService", Transfer(900, receiver.MerchantId), app)["Message"]);
            Assert.Equal("Unknown wallet", (string)Post("M2MTransactionService", Transfer(10, "nobody"), app)["Message"]);
            // None of the three refused transfers changed the held amount; it is still the 15025
            // of the one that succeeded.
            Assert.Equal(15025m, Shadow());
        }

        [Fact]
        public void A_request_to_pay_reaches_the_consumers_wallet()
        {
            var merchant = CreateWalletMerchant(out _);
            string mobile = "011" + merchant.MerchantId;
            // Both the merchant's and the consumer's wallets must exist, since the reply names
            // each account holder.
            Wallet(merchant.MerchantId, new { Id = merchant.MerchantId, Name = "Corner Shop", Balance = 0 });
            Wallet(mobile, new { Id = mobile, Name = "Mona Adel", Balance = 300 });

            var sent = Post("RequestToPayService", Signed(merchant, new { Amount = 42.5m, Currency = 818, MobileNumber = mobile, MerchantReference = "INV-9", Tip = 2.5m, BillNumber = "B-77" }));
            Assert.True((bool)sent["Success"], (string)sent["Message"]);
            Assert.Equal("Mona Adel", (string)sent["ReceiverName"]);
            Assert.Equal("Corner Shop", (string)sent["MName"]);
            // Reads back the requests the wallet service holds for the consumer's mobile; the
            // first must be the one just sent, with its tip and bill number.
            var asked = JArray.Parse(new HttpClient().GetStringAsync("http://127.0.0.1:8090/pwms/RequestToPay?mobile=" + mobile).Result);
            Assert.Equal((long)sent["SystemReference"], (long)asked[0]["SystemReference"]);
            Assert.Equal(42.5m, (decimal)asked[0]["Amount"]);
            Assert.Equal(2.5m, (decimal)asked[0]["Tip"]);
            Assert.Equal("B-77", (string)asked[0]["BillNumber"]);

            // A five-digit mobile number is refused.
            Assert.Equal("Invalid MobileNumber.", (string)Post("RequestToPayService", Signed(merchant, new { Amount = 42.5m, Currency = 818, MobileNumber = "01199" }))["Message"]);
        }
    }
}
