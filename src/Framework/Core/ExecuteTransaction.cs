/*
 * Sends a refund of a stored transaction to the host named by HostID and stores the refund when it
 * is approved. The request goes through NPGMessagesAdapter into the host's MessageFormat, and the
 * reply comes back through it. The host is called only after the original transaction, the host
 * and the refund processing code all check out. The base class then logs the masked external
 * request and the reply.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Message.CubeMessages;
using Framework.Definitions;
using Newtonsoft.Json;
using SOLRANEX.Adapters;
using SOLRANEX.DBHelper;
using SOLRANEX.Utilities;

namespace Framework.Core
{
    /// <summary>
    /// A card refund (the refund processing code) of an earlier card transaction at its host (HostID), as an ISO 8583 message
    /// naming the original by its number at the host; an approved refund is stored.
    /// </summary>
    public class ExecuteTransaction : RefundOperationBase<ExecuteTransactionReq, ExecuteTransactionRes>
    {
        /// <summary>
        /// Action code set on every early rejection below.
        /// </summary>
        private const string SystemErrorActionCode = "96";

        protected override void Execute(ExecuteTransactionReq requestParameter, ExecuteTransactionRes responseParameter)
        {
            var original = TransactionDBHelper.GetTransaction(requestParameter.OriginalTransactionId);
            var host = MWServer.Instance.HostsFactory.GetHost(requestParameter.HostID);
            if (original == null || host == null || requestParameter.ProcessingCode != MiGSConstants.refundPC)
            {
                responseParameter.MWActionCode = SystemErrorActionCode;
                // Checked in order: a missing original wins over a missing host, which wins over a
                // wrong processing code.
                responseParameter.MWMessage = original == null ? MwServerConstants.TransactionNotFound
                    : host == null ? MwServerConstants.HostNotExist : MwServerConstants.InvalidRequest;
                return;
            }
            var adapter = new NPGMessagesAdapter();
            // Set before conversion so that the adapter carries TransactionNo in the message as
            // the original's reference.
            requestParameter.OriginalNetworkReference = requestParameter.TransactionNo;
            var request = adapter.ConvertToExternalRequest(requestParameter, host.MessageFormat);
            var reply = host.SendMessage(request);
            // Masked only after SendMessage, so the host gets the full card data while
            // ExternalRequest keeps the masked PAN and no CVV2.
            request.PAN = request.PAN.MaskCard();
            request.CVV2 = null;
            ExternalRequest = JsonConvert.SerializeObject(request);
            ExternalResponse = JsonConvert.SerializeObject(reply);
            adapter.ConvertFromExternalResponse(reply, responseParameter);
            // A declined or failed reply stores nothing, and the fields the adapter filled are the
            // whole answer.
            if (responseParameter.Success != SuccessEnum.Success)
            {
                return;
            }
            responseParameter.ApprovalCode = responseParameter.AuthCode;
            responseParameter.TransactionNo = responseParameter.RetrievalRefNr = responseParameter.UniqueReferenceNumber;
            decimal rrn;
            // AmountTrxn must be numeric, or long.Parse throws after the host has already replied.
            // The reference number is also stored as a decimal when it parses, e.g. "412345678901"
            // gives 412345678901; otherwise it is null.
            responseParameter.SystemReference = StoreRefund(original, long.Parse(requestParameter.AmountTrxn), new RefundTransactionDetails
            {
                RefundReason = requestParameter.RefundReason,
                RefundSource = requestParameter.RefundSource,
                RefundUserCreatorId = requestParameter.RefundUserCreatorId
            }, responseParameter.UniqueReferenceNumber, decimal.TryParse(responseParameter.UniqueReferenceNumber, out rrn) ? rrn : (decimal?)null, responseParameter.AuthCode).ID;
        }
    }
}
