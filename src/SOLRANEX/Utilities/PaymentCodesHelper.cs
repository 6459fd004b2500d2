/*
 * Maps the one-letter 3-D Secure verification status and the transaction response code to fixed
 * English texts.
 */
namespace SOLRANEX.Utilities
{
    /// <summary>The texts of the MiGS (VPC) 3-D Secure status and transaction response codes.</summary>
    public static class PaymentCodesHelper
    {
        public static string GetVerStatusDescription(string verStatus)
        {
            // Matching is exact and case-sensitive. Null, an empty string or any code not listed,
            // including a lower-case letter, gets the unknown-status text.
            switch (verStatus)
            {
                case "N": return "The cardholder was not verified";
                case "U": return "The card issuer could not verify the cardholder";
                case "F": return "The 3-D Secure authentication failed";
                case "A": return "The 3-D Secure authentication was attempted only";
                case "D": return "The 3-D Secure directory could not be reached";
                default: return "The 3-D Secure status is unknown";
            }
        }

        public static string GetTxnResponseCodeDescription(string txnResponseCode)
        {
            // Only 1, 2, 4, 5 and 7 have their own texts. Every other code, null included, gets
            // the general decline text.
            switch (txnResponseCode)
            {
                case "1": return "The transaction could not be processed";
                case "2": return "The bank declined the transaction";
                case "4": return "The card has expired";
                case "5": return "Insufficient funds";
                case "7": return "The payment details are invalid";
                default: return "The transaction was declined";
            }
        }
    }
}
