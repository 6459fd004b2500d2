/*
 * Captures an open authorisation: Execute finds it, picks the amount, and sends an MT220 message
 * through the host's adapter. On success it saves a Capture transaction linked to the
 * authorisation and then closes the authorisation. GetOpenAuthorization and SendToHost are static
 * and take all their input as arguments.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages;
using Common.Message.Framework.core;
using Framework.Definitions;
using SOLRANEX.Adapters;
using SOLRANEX.DBHelper;
using SOLRANEX.Utilities;
using System;
using System.Linq;

namespace Framework.Core
{
    /// <summary>Captures an open authorisation at the host that authorised it and stores the capture as a transaction.</summary>
    public class CaptureTransactionBase : CubeOperationBase<CaptureTransactionBaseReq, CaptureTransactionBaseRes>
    {
        protected override void Execute(CaptureTransactionBaseReq requestParameter, CaptureTransactionBaseRes responseParameter)
        {
            RequestLanguage = requestParameter.RequestLanguage;
            // Throws when no open authorisation matches, so nothing is sent to the host.
            var auth = GetOpenAuthorization(requestParameter.TransactionId, requestParameter.NetworkReference, requestParameter.TerminalId);
            // A positive requested amount is converted to minor units with the currency's decimal
            // fraction. Zero or a negative amount captures the full authorised amount.
            long amount = requestParameter.Amount > 0
                ? AmountConverter.ConvertToPiaster(requestParameter.Amount, CurrencyManagement.GetDecimalFraction(auth.CurrencyId)) : (long)auth.Amount;
            var response = SendToHost(auth, MessageTypeConstants.MT220, amount, requestParameter.PAN, requestParameter.ExpiryDate, requestParameter.CVV2);
            // On success Message carries the action code; otherwise it carries the host's message,
            // which is also added to Errors before returning without saving anything.
            responseParameter.Message = response.Success == SuccessEnum.Success ? response.ActionCode : response.Message;
            if (response.Success != SuccessEnum.Success)
            {
                responseParameter.Errors.Add(response.Message);
                return;
            }
            // The capture copies card, merchant, terminal and STAN from the authorisation and
            // points OriginalTxnId at it. The host reference becomes RRN only when it parses as a
            // decimal, and the request's MerchantReference overrides the authorisation's when
            // given.
            long id = CardTransactionDBHelper.SaveTransaction(new Transaction
            {
                MerchantRefId = auth.MerchantRefId,
                TerminalNodeId = auth.TerminalNodeId,
                TxnTypeId = (int)CardTransactionType.Capture,
                TransactionMethodId = auth.TransactionMethodId,
                MessageTypeId = MessageTypeConstants.MT220,
                Amount = amount,
                CurrencyId = auth.CurrencyId,
                ResponseCode = 0,
                CardNo = auth.CardNo,
                CardHolderName = auth.CardHolderName,
                HostRefId = auth.HostRefId,
                RRN = decimal.TryParse(response.UniqueReferenceNumber, out decimal rrn) ? rrn : (decimal?)null,
                STAN = auth.STAN,
                AuthCode = response.AuthCode,
                ExternalReceiptNo = response.UniqueReferenceNumber,
                MerchantReference = requestParameter.MerchantReference ?? auth.MerchantReference,
                OriginalTxnId = auth.ID
            });
            // Closed only after the capture is saved. The saved id serves as both the external and
            // the system reference, and the authorisation's STAN as the receipt number.
            CardTransactionDBHelper.CloseAuthTransaction(auth.ID, true);
            responseParameter.ExternalTxnId = id.ToString();
            responseParameter.SystemReference = id.ToString();
            responseParameter.NetworkReference = response.UniqueReferenceNumber;
            responseParameter.AuthCode = response.AuthCode;
            responseParameter.ReceiptNumber = auth.STAN;
            responseParameter.Success = SuccessEnum.Success;
        }

        protected override void FillErrorResponse(CaptureTransactionBaseRes responseParameter, Exception ex)
        {
            base.FillErrorResponse(responseParameter, ex);
            // Message shows the last entry of Errors after the base fill, or null when Errors is
            // empty.
            responseParameter.Message = responseParameter.Errors.LastOrDefault();
        }

        /// <summary>The approved authorisation of the terminal by its id (and network reference, when given) that is neither captured nor voided.</summary>
        public static Transaction GetOpenAuthorization(string transactionId, string networkReference, decimal terminalId)
        {
            // A non-numeric id is treated as not found. A network reference, when given, must
            // equal the stored RRN padded to 12 digits; for example, RRN 123 must be sent as
            // 000000000123.
            long id;
            var auth = long.TryParse(transactionId, out id) ? CardTransactionDBHelper.GetAuthTransaction(id, terminalId) : null;
            if (auth == null || (!string.IsNullOrWhiteSpace(networkReference) && networkReference != auth.RRN?.ToString("000000000000")))
            {
                throw new SOLRANEXSystemException(MwServerConstants.TransactionNotFound);
            }
            // Captured or voided authorisations exist but are no longer open, so they get a
            // separate error.
            if (auth.IsCaptured || auth.IsVoided)
            {
                throw new SOLRANEXSystemException(MwServerConstants.TransactionNotOpen);
            }
            return auth;
        }

        /// <summary>Sends a message about the authorisation to the host that authorised it.</summary>
        public static ExecuteTransactionRes SendToHost(Transaction auth, int messageType, long amount, string pan, string expiry, string cvv2)
        {
            // Uses the host recorded on the authorisation, or 0 when none is recorded. The
            // original STAN and padded RRN tie the message to the authorisation, and the currency
            // goes as its id and the amount as minor units in text.
            var host = MWServer.Instance.HostsFactory.GetHost(auth.HostRefId.GetValueOrDefault());
            var adapter = (NPGMessagesAdapter)MessagesAdapter.CreateAdapter(host.MessageType, host.MessageFormat);
            var request = adapter.ConvertToExternalRequest(new ExecuteTransactionReq
            {
                MessageTypeID = messageType,
                PAN = pan,
                DateExpiration = expiry,
                cvv2 = cvv2,
                AmountTrxn = amount.ToString(),
                CurrencyCodeTrxn = auth.CurrencyId.ToString(),
                SystemTraceNr = auth.STAN,
                OriginalNetworkReference = auth.RRN?.ToString("000000000000")
            }, host.MessageFormat);
            var response = new ExecuteTransactionRes();
            adapter.ConvertFromExternalResponse(host.SendMessage(request), response);
            return response;
        }
    }
}
