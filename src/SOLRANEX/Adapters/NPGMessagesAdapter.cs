/*
 * Maps transactions to the card switch's NPGRequest and reads its NPGResponse. On the way out, the
 * middleware message type id picks the ISO 8583 MTI and a default processing code from a fixed
 * table. On the way back, the reply's action code decides Success.
 */
using Common.Constants;
using Common.Message.CubeMessages;
using Common.Message.IntegrationMessages;
using Common.Message.IntegrationMessages.NPG;
using Framework.Definitions;
using System.Collections.Generic;

namespace SOLRANEX.Adapters
{
    /// <summary>Card switch (NPG) messages: the middleware's message type becomes the ISO 8583 MTI and processing code.</summary>
    public class NPGMessagesAdapter : MessagesAdapter
    {
        /// <summary>
        /// Each entry is {MTI, default processing code}. A message type id missing from this table
        /// makes the lookups below throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<int, string[]> MessageTypes = new Dictionary<int, string[]>
        {
            { MessageTypeConstants.MT1100, new[] { "1100", "310000" } },
            { MessageTypeConstants.MT100, new[] { "1100", "000000" } },
            { MessageTypeConstants.MT200, new[] { "1200", "000000" } },
            { MessageTypeConstants.MT220, new[] { "1220", "000000" } },
            { MessageTypeConstants.MT400, new[] { "1420", "000000" } }
        };

        /// <summary>
        /// Declared with its own NPGRequest return type instead of overriding the base method. It
        /// therefore runs when the call is made through an NPGMessagesAdapter reference.
        /// </summary>
        public NPGRequest ConvertToExternalRequest(ExecuteTransactionReq request, MessageFormat messageFormat)
        {
            return new NPGRequest
            {
                MTI = MessageTypes[request.MessageTypeID][0],
                ProcessingCode = request.ProcessingCode ?? MessageTypes[request.MessageTypeID][1],
                PAN = request.PAN,
                Expiry = request.DateExpiration,
                CVV2 = request.cvv2,
                Amount = string.IsNullOrEmpty(request.AmountTrxn) ? (long?)null : long.Parse(request.AmountTrxn),
                Currency = request.CurrencyCodeTrxn,
                STAN = request.SystemTraceNr,
                TerminalId = request.AcquirerTerminalId,
                MerchantName = request.MerchantName,
                MCC = request.CardAcceptorBusinessCode,
                AcquiringInstID = request.AcquiringInstID,
                AcquirerCode = request.NPGAcquirerCode,
                OriginalRRN = request.OriginalNetworkReference
            };
        }

        public override void ConvertFromExternalResponse(ExternalResponseBase externalResponse, ExecuteTransactionRes response)
        {
            var npgResponse = (NPGResponse)externalResponse;
            response.ActionCode = npgResponse.ActionCode;
            response.Message = npgResponse.Message;
            response.AmountTrxn = npgResponse.Amount;
            response.AuthCode = npgResponse.AuthCode;
            response.UniqueReferenceNumber = npgResponse.RRN;
            // Success only when ActionCode equals MiGSConstants.SuccessActionCode exactly. Any
            // other value, null included, counts as Fail.
            response.Success = npgResponse.ActionCode == MiGSConstants.SuccessActionCode ? SuccessEnum.Success : SuccessEnum.Fail;
        }
    }
}
