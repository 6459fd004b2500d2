using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Xunit;
using static PayLinkManagement.Tests.TestClient;

namespace PayLinkManagement.Tests
{
    /// <summary>Card sales, authorisations with their capture and void, balance inquiries and 3-D Secure, against the card stand-ins.</summary>
    public class CardPaymentTests
    {
        /// <summary>
        /// Computed once when the class loads: two years ahead, written as year then month in four
        /// digits, so every test card is in date unless a test passes its own expiry.
        /// </summary>
        private static readonly string Expiry = DateTime.Now.AddYears(2).ToString("yyMM");

        /// <summary>
        /// Every call sends the same CVV2 and holder name; authorizeOnly makes the sale an
        /// authorisation that a later capture or void works on.
        /// </summary>
        private static JObject Pay(TestMerchant merchant, string pan, decimal amount, bool authorizeOnly = false, string expiry = null)
        {
            return Call("PayByCardService", merchant, new { AmountTrxn = amount, PAN = pan, DateExpiration = expiry ?? Expiry, cvv2 = "123", CardHolderName = "Test Holder", AuthorizeOnly = authorizeOnly });
        }

        /// <summary>
        /// Blocks on the POST and parses the reply; a reply that is not a JSON object makes
        /// JObject.Parse throw and fails the test.
        /// </summary>
        private static JObject PostToStandIn(string url, object body)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return JObject.Parse(new HttpClient().PostAsync(url, content).Result.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void A_card_sale_is_paid_and_stored()
        {
            var merchant = CreateMerchant();
            string pan = NewCard();
            var sale = Pay(merchant, pan, 120.50m);
            Assert.True((bool)sale["Success"], (string)sale["Message"]);
            Assert.Equal("00", (string)sale["ActionCode"]);
            // The 120.50 sale must be stored as 12050, the amount in hundredths, on a row with
            // ResponseCode 0 and a masked card number starting with 4; the reply's SystemReference
            // is that row's ID.
            Assert.Equal(12050m, Scalar("select \"Amount\" from \"Transaction\" where \"ID\" = @id and \"ResponseCode\" = 0 and \"CardNo\" like '4%****%'",
                ("id", long.Parse((string)sale["SystemReference"]))));

            // "2001" read as yyMM is long past, so the card must be refused as expired.
            Assert.Equal("Expired card", (string)Pay(merchant, NewCard(), 10, expiry: "2001")["Message"]);
            // Changes only the sixteenth digit, adding one and wrapping 9 to 0 (…7 becomes …8, …9
            // becomes …0), so the number keeps its length and prefix yet must be refused.
            Assert.Equal("Invalid card number", (string)Pay(merchant, pan.Substring(0, 15) + (pan[15] == '9' ? '0' : (char)(pan[15] + 1)), 10)["Message"]);
        }

        [Fact]
        public void The_balance_of_a_card_is_read_from_the_switch()
        {
            var merchant = CreateMerchant();
            string pan = NewCard();
            Assert.True((bool)Pay(merchant, pan, 250)["Success"]);
            var balance = Call("BalanceInquiryService", merchant, new { PAN = pan, DateExpiration = Expiry, CurrencyCode = "818" });
            Assert.True((bool)balance["Success"], (string)balance["Message"]);
            // The 250 sale leaves 4750, so a fresh card is expected to hold 5000 at the switch;
            // the void test below checks the same starting figure.
            Assert.Equal(4750m, (decimal)balance["Amount"]);
            Assert.Equal("Invalid card number", (string)Call("BalanceInquiryService", merchant, new { PAN = "4000000000000001", DateExpiration = Expiry, CurrencyCode = "818" })["Message"]);
        }

        [Fact]
        public void An_authorisation_is_captured_once()
        {
            var merchant = CreateMerchant();
            string pan = NewCard("5");
            var auth = Pay(merchant, pan, 300, authorizeOnly: true);
            Assert.True((bool)auth["Success"], (string)auth["Message"]);
            // Names the authorisation by both references and captures 250 of the 300 authorised;
            // the same object is sent again below to prove a second capture fails.
            var capture = new { SystemReference = (string)auth["SystemReference"], NetworkReference = (string)auth["NetworkReference"], AmountTrxn = 250 };
            var captured = Call("CaptureService", merchant, capture);
            Assert.True((bool)captured["Success"], (string)captured["Message"]);
            Assert.Equal("00", (string)captured["ActionCode"]);
            Assert.Equal(true, Scalar("select \"IsCaptured\" from \"Transaction\" where \"ID\" = @id", ("id", long.Parse((string)auth["SystemReference"]))));
            // The balance falls by the captured amount, not the authorised one: 5000 - 250 = 4750.
            Assert.Equal(4750m, (decimal)Call("BalanceInquiryService", merchant, new { PAN = pan, DateExpiration = Expiry, CurrencyCode = "818" })["Amount"]);

            Assert.Equal("The transaction is already captured or voided", (string)Call("CaptureService", merchant, capture)["Message"]);
            // The refund targets the capture's own SystemReference, for less than the 250
            // captured.
            var refund = Call("RefundTransactionService", merchant, new { TxnId = (string)captured["SystemReference"], Amount = 100, PAN = pan, DateExpiration = Expiry });
            Assert.True((bool)refund["Success"], (string)refund["Message"]);
        }

        [Fact]
        public void A_voided_authorisation_gives_the_amount_back()
        {
            var merchant = CreateMerchant();
            string pan = NewCard();
            var auth = Pay(merchant, pan, 200, authorizeOnly: true);
            var voided = Call("VoidAuthTransactionService", merchant, new { TransactionId = (string)auth["SystemReference"] });
            Assert.True((bool)voided["Success"], (string)voided["Message"]);
            // Voiding the 200 authorisation returns the card to its full 5000.
            Assert.Equal(5000m, (decimal)Call("BalanceInquiryService", merchant, new { PAN = pan, DateExpiration = Expiry, CurrencyCode = "818" })["Amount"]);

            Assert.Equal("Transaction not found", (string)Call("VoidAuthTransactionService", merchant, new { TransactionId = "999999999" })["Message"]);
        }

        [Fact]
        public void A_3DS_sale_is_fetched_composed_and_processed_through_the_Meeza_gateway()
        {
            var merchant = CreateMerchant();
            // Enforces 3-D Secure above 100 for this merchant, so the 400 sale below must come
            // back with a ThreeDSTransactionToken; the ::numeric cast makes the parameter compare
            // as a number.
            Scalar("update \"Merchant\" set \"Enforce3DSecure\" = true, \"AmountEnforce3DS\" = 100 where \"MerchantId\" = @m::numeric", ("m", merchant.MerchantId));
            string pan = NewCard();
            var sale = Pay(merchant, pan, 400);
            Assert.True((bool)sale["Success"], (string)sale["Message"]);

            var fetched = Call("Fetch3DSTransaction", merchant, new { TransactionToken = (string)sale["ThreeDSTransactionToken"] });
            Assert.True((bool)fetched["Success"], (string)fetched["Message"]);
            Assert.Equal(pan, (string)fetched["CardNumber"]);
            Assert.Equal("Egyptian Pound", (string)fetched["IsoCurrency"]);

            var compose = new { AmountTrxn = 400, CurrencyCodeTrxn = 818, PAN = pan, DateExpiration = Expiry, CVV2 = "123", MerchantReference = "ref-1", ReturnURL = "http://shop.example/back" };
            var fields = Call("Compose3DSTransactionService", merchant, compose);
            Assert.True((bool)fields["Success"], (string)fields["Message"]);
            Assert.Equal(3, (int)fields["GatewayType"]);
            var result = PostToStandIn((string)fields["PaymentServerURL"], new { Amount = (string)fields["Amount"], CardNum = pan, CardExp = Expiry, AccessCode = (string)fields["AccessCode"],
                Currency = (string)fields["Currency"], MerchantName = (string)fields["MerchantName"], MerchTxnRef = (string)fields["MerchTxnRef"], SecureHash = (string)fields["SecureHash"] });

            var processed = Call("Process3DSTransactionService", merchant, new { ThreeDSResponseData = (string)result["ThreeDSResponseData"], GatewayType = 3 });
            Assert.True((bool)processed["Success"], (string)processed["Message"]);
            Assert.False(string.IsNullOrEmpty((string)processed["VerToken"]));

            // The response data is Base64 of ASCII JSON; changing Amount to "1" and re-encoding
            // keeps the format but breaks the signature, so processing must refuse it.
            var forged = JObject.Parse(Encoding.ASCII.GetString(Convert.FromBase64String((string)result["ThreeDSResponseData"])));
            forged["Amount"] = "1";
            Assert.Equal("The signature of the 3-D Secure result is wrong", (string)Call("Process3DSTransactionService", merchant,
                new { ThreeDSResponseData = Convert.ToBase64String(Encoding.ASCII.GetBytes(forged.ToString())), GatewayType = 3 })["Message"]);
            Assert.Equal("Request fields required: CVV2", (string)Call("Compose3DSTransactionService", merchant, new { AmountTrxn = 400, PAN = pan, DateExpiration = Expiry })["Message"]);
        }

        [Fact]
        public void A_routed_card_authenticates_at_its_ACS_and_its_PaRes_is_checked_once()
        {
            var merchant = CreateMerchant();
            // Adds an MPGSAccount row built from the merchant's own reference and name; the
            // compose below must then answer with gateway type 1, not the 3 seen in the previous
            // test.
            Scalar("insert into \"MPGSAccount\" (\"MerchantRefId\", \"BankId\", \"MerchantName\") select \"MerchantRefId\", 1, \"MerchantName\" from \"Merchant\" where \"MerchantId\" = @m::numeric",
                ("m", merchant.MerchantId));
            var fields = Call("Compose3DSTransactionService", merchant, new { AmountTrxn = 75, CurrencyCodeTrxn = 818, PAN = NewCard("512345"), DateExpiration = Expiry, CVV2 = "123",
                OrderId = "order-7", ReturnURL = "http://shop.example/back" });
            Assert.True((bool)fields["Success"], (string)fields["Message"]);
            Assert.Equal(1, (int)fields["GatewayType"]);
            var acs = PostToStandIn((string)fields["PaymentServerURL"], new { PaReq = (string)fields["Command"] });

            var process = new { ThreeDSResponseData = (string)acs["PaRes"], GatewayType = 1 };
            var processed = Call("Process3DSTransactionService", merchant, process);
            Assert.True((bool)processed["Success"], (string)processed["Message"]);
            Assert.Equal("02", (string)processed["ThreeDSECI"]);
            Assert.Equal("Y", (string)processed["ThreeDSstatus"]);
            // Sending the same PaRes again must fail, so each response is accepted only once.
            Assert.Equal("The 3-D Secure response is unknown or already used", (string)Call("Process3DSTransactionService", merchant, process)["Message"]);
        }

        [Fact]
        public void A_MiGS_result_counts_only_with_its_signature_and_a_result_of_another_gateway_is_refused()
        {
            var merchant = CreateMerchant();
            // The MiGS key is hex; these are the bytes of "migs-key", which Sign takes as text.
            Scalar("insert into \"MiGSAccount\" (\"MerchantRefId\", \"BankId\", \"AMASecretHashKey\") values (@r, 1, @k)", ("r", MerchantRefId(merchant)), ("k", Rc4("6D16047D41054DB8")));
            // Sign runs over these three fields before vpc_SecureHash, vpc_SecureHashType and
            // vpc_VerType are added, so the signature covers only them.
            var result = new Dictionary<string, string> { ["vpc_3DSECI"] = "05", ["vpc_TxnResponseCode"] = "0", ["vpc_VerStatus"] = "Y" };
            result["vpc_SecureHash"] = Sign(result, "migs-key");
            result["vpc_SecureHashType"] = "SHA256";
            result["vpc_VerType"] = "";
            // Builds response data as the other gateway results here travel: JSON, then ASCII
            // bytes, then Base64.
            Func<object, string> encode = data => Convert.ToBase64String(Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(data)));

            var processed = Call("Process3DSTransactionService", merchant, new { ThreeDSResponseData = encode(result), GatewayType = 2 });
            Assert.True((bool)processed["Success"], (string)processed["Message"]);
            Assert.Equal("05", (string)processed["ThreeDSECI"]);
            // Changing the ECI after signing must make the hash check fail.
            result["vpc_3DSECI"] = "07";
            Assert.Equal("3DS Response Hash Error", (string)Call("Process3DSTransactionService", merchant, new { ThreeDSResponseData = encode(result), GatewayType = 2 })["Message"]);
            Assert.Equal("Invalid request", (string)Call("Process3DSTransactionService", merchant, new { ThreeDSResponseData = encode(new { Status = "Y" }), GatewayType = 4 })["Message"]);
        }
    }
}
