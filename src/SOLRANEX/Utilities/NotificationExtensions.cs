/*
 * Fills a payment-link notification template from the payer and payment fields of a
 * NotificationData.
 */
using Common.Message.CubeMessages.PayLink;

namespace SOLRANEX.Utilities
{
    public static class NotificationExtensions
    {
        /// <summary>The template with {PayerName}, {TransactionAmount}, {PaymentRefNumber}, {PayLink} and {Description} filled from the data.</summary>
        public static string ReplaceMailTemplete(this string template, NotificationData data)
        {
            // A null template or null data returns the template as is, placeholders included.
            if (template == null || data == null)
            {
                return template;
            }
            // Each placeholder is replaced wherever it occurs, case-sensitively, and a null field
            // becomes empty text.
            return template.Replace("{PayerName}", data.PayerName ?? string.Empty).Replace("{TransactionAmount}", data.TransactionAmount ?? string.Empty)
                .Replace("{PaymentRefNumber}", data.PaymentRefNumber ?? string.Empty).Replace("{PayLink}", data.PayLink ?? string.Empty)
                .Replace("{Description}", data.Description ?? string.Empty);
        }
    }
}
