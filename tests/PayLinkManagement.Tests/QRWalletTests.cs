using Newtonsoft.Json.Linq;
using SOLRANEX.Security;
using System;
using System.Web;
using Xunit;
using static PayLinkManagement.Tests.TestClient;

namespace PayLinkManagement.Tests
{
    /// <summary>QR and wallet: static QR, parsing ISO QRs, the MoMo QR link, quick codes, transfers and requests to pay.</summary>
    public class QRWalletTests
    {
        static QRWalletTests()
        {
            Environment.SetEnvironmentVariable("PAYLINK_AESGCM256_KEY", "Q+KPYBLfNDG0uhD3CbSnpxObJ1wImn7+FTJ2pZO8pck=");
        }

        /// <summary>A merchant with a Meeza Digital wallet (its id at the wallet system) and a digital-QR terminal.</summary>
        private static TestMerchant CreateWalletMerchant(out string walletId)
        {
            var merchant = CreateMerchant();
            walletId = "TW" + merchant.MerchantId;
            Scalar("with w as (insert into \"WalletAccount\" (\"MobileNumber\", \"MerchantIdTahweel\") values ('010' || @m, @w) returning \"Id\")"
                + " update \"Merchant\" set \"IsTahweel\" = true, \"IsSVAAccount\" = true, \"WalletAccountId\" = (select \"Id\" from w) where \"MerchantId\" = @m::numeric",
                ("m", merchant.MerchantId), ("w", walletId));
            Scalar("update \"Terminal\" set \"IsDigitalQR\" = true where \"TerminalId\" = @t::numeric", ("t", merchant.TerminalId));
            return merchant;
        }

        private static JObject Signed(TestMerchant merchant, object fields)
        {
            var body = merchant.Signed();
            body.Merge(JObject.FromObject(fields));
            return body;
        }

        [Fact]
        public void The_static_QR_parses_back_to_the_merchant()
        {
            var merchant = CreateWalletMerchant(out string walletId);
            var qr = Post("GetStaticQRService", merchant.Signed());
            Assert.True((bool)qr["Success"], (string)qr["Message"]);
            Assert.Equal(walletId, (string)qr["TahweelMerchantId"]);

            var parsed = Post("ParseISOQRService", Signed(merchant, new { ISOQR = (string)qr["ISOQR"] }));
            Assert.True((bool)parsed["Success"], (string)parsed["Message"]);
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
            Assert.Equal("InvalidQRField", (string)Post("ParseISOQRService", Signed(merchant, new { ISOQR = qr.Substring(0, qr.Length - 1) + "0" }))["Message"]);

            long paid = Convert.ToInt64(Scalar("insert into \"UserNotification\" (\"UserName\", \"ISOQR\", \"IsPaid\") values (@u, @q, true) returning \"Id\"",
                ("u", merchant.UserName), ("q", qr)));
            Assert.Equal("The order is already paid", (string)Post("ParseISOQRService", Signed(merchant, new { NotificationId = paid }))["Message"]);
        }

        [Fact]
        public void The_MoMo_QR_link_carries_the_merchant_and_terminal()
        {
            var merchant = CreateMerchant();
            string mobile = "23320" + merchant.MerchantId;
            Scalar("update \"Terminal\" set \"IsDefaultTerminal\" = true where \"TerminalId\" = @t::numeric", ("t", merchant.TerminalId));
            Scalar("with a as (insert into \"MomoPayAccount\" (\"MobileNumber\", \"EnableMomoQRGenerator\") values (@n, true) returning \"Id\")"
                + " update \"Merchant\" set \"IsMoMoPay\" = true, \"MomoPayAccountId\" = (select \"Id\" from a) where \"MerchantId\" = @m::numeric", ("n", mobile), ("m", merchant.MerchantId));

            var link = Post("MTNQrGeneratorService", new { MerchantNumber = "+" + mobile, DateTimeLocalTrxn = NewDateTimeLocalTrxn() });
            Assert.True((bool)link["Success"], (string)link["Message"]);
            string token = HttpUtility.ParseQueryString(new Uri((string)link["Url"]).Query)["mtoken"];
            var ids = JObject.Parse(AesGcm256.decrypt(token));
            Assert.Equal(merchant.MerchantId, (string)ids["MID"]);
            Assert.Equal(merchant.TerminalId, (string)ids["TID"]);

            Assert.Equal("Invalid mobile number", (string)Post("MTNQrGeneratorService", new { MerchantNumber = "+23320", DateTimeLocalTrxn = NewDateTimeLocalTrxn() })["Message"]);
        }
    }
}
