/*
 * Turns a transaction into an Apple Pay start-session request. Every field comes from the
 * SharedReq that the caller put in AdditionalData; the transaction and format arguments are not
 * read.
 */
using Common.Constants;
using Common.Message.CubeMessages;
using Common.Message.IntegrationMessages;
using Common.Message.IntegrationMessages.ApplePay;
using System.Linq;

namespace SOLRANEX.Adapters
{
    /// <summary>Builds Apple Pay payment-session requests from the session data in AdditionalData (a SharedReq).</summary>
    public class ApplePayMessagesAdapter : MessagesAdapter
    {
        public override ExternalRequestBase ConvertToExternalRequest(ExecuteTransactionReq request, MessageFormat messageFormat)
        {
            // The cast throws InvalidCastException unless AdditionalData holds a SharedReq, so the
            // caller must set it before converting.
            var session = (SharedReq)AdditionalData;
            return new StartSessionReq
            {
                merchantIdentifier = session.InternalMerchantIdentifier,
                displayName = session.PartnerMerchantName,
                initiative = "web",
                initiativeContext = session.DomainNames.FirstOrDefault(),
                domainNames = session.DomainNames,
                encryptTo = session.EncryptTo
            };
        }
    }
}
