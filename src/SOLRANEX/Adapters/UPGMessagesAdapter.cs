/*
 * Copies a UPG request field by field into the outgoing message and attaches a secure hash
 * computed over three of its fields.
 */
using Common.Constants;
using Common.Message.IntegrationMessages;
using Common.Message.IntegrationMessages.UPG;
using SOLRANEX.Security;
using System.Collections.Generic;

namespace SOLRANEX.Adapters
{
    /// <summary>Builds UPG requests, signed with the merchant's UPG secret key.</summary>
    public class UPGMessagesAdapter : MessagesAdapter
    {
        public ExternalUPGRequestBase ConvertToExternalRequest(UPGReq request, MessageFormat messageFormat)
        {
            // Only merchant id, terminal id and local transaction time feed the hash. The other
            // fields are sent but not covered by it, so changing this key set changes every hash
            // produced.
            var fields = new Dictionary<string, string>
            {
                { "MerchantId", request.MerchantId },
                { "TerminalId", request.TerminalId },
                { "DateTimeLocalTrxn", request.DateTimeLocalTrxn }
            };
            return new ExternalUPGRequestBase
            {
                MerchantId = request.MerchantId,
                TerminalId = request.TerminalId,
                DateTimeLocalTrxn = request.DateTimeLocalTrxn,
                AmountTrxn = request.AmountTrxn,
                Amount = request.Amount,
                Currency = request.Currency,
                MobileNumber = request.MobileNumber,
                MerchantReference = request.MerchantReference,
                Validity = request.Validity,
                TxnId = request.TxnId,
                ISOQR = request.ISOQR,
                SecureHash = SecureHash.GenerateSecureHash(SecureHash.ComposeData(fields), request.SecureHash ?? string.Empty)
            };
        }
    }
}
