/*
 * Refunds an earlier card transaction by turning it into a single ExecuteTransaction call. The
 * stored transaction supplies the host, RRN, currency and terminal, and the request supplies the
 * card data, the amount and the refund details. The host's action code decides the outcome:
 * success copies the host's transaction number back, and anything else adds one error and leaves
 * Success unset.
 */
using Common.Constants;
using Common.Message.CubeMessages;
using Common.Message.NPSMessages;
using Framework.Core;
using Framework.Definitions;
using SOLRANEX.Utilities;
using System;
using System.Linq;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>A card refund of a transaction taken by an NPS (NBD ISO) host, sent to that host as a card refund.</summary>
    public class RefundSaleNPS : CubeOperationBase<RefundSaleNPSReq, RefundSaleNPSRes>
    {
        protected override void Execute(RefundSaleNPSReq requestParameter, RefundSaleNPSRes responseParameter)
        {
            var txn = requestParameter.Transaction;
            // A missing HostRefId is sent as host 0, and missing refund details send RefundSource
            // 0. The amount is scaled into the currency's smallest unit by its decimal fraction
            // before it goes out as a string. Terminal ids use the format "0", so they are plain
            // digits with no separators.
            var response = new ExecuteTransaction { AllowAnonymous = true }.ExecuteOperation(new ExecuteTransactionReq
            {
                MessageTypeID = MiGSConstants.MTID,
                ProcessingCode = MiGSConstants.refundPC,
                HostID = txn.HostRefId.GetValueOrDefault(),
                OriginalTransactionId = txn.ID,
                TransactionNo = Convert.ToString(txn.RRN),
                PAN = requestParameter.PAN,
                DateExpiration = requestParameter.DateExpiration,
                cvv2 = requestParameter.CVV,
                Track2Data = requestParameter.Track2Data,
                ICCardSystemRelatedData = requestParameter.ICCardSystemRelatedData,
                PinBlock = requestParameter.PinBlock,
                AmountTrxn = AmountConverter.ConvertToPiaster(requestParameter.Amount, CurrencyManagement.GetDecimalFraction(txn.CurrencyId)).ToString(),
                CurrencyCodeTrxn = Convert.ToString(txn.CurrencyId),
                CardAcceptorTerminalID = txn.TerminalId.ToString("0"),
                AcquirerTerminalId = txn.TerminalId.ToString("0"),
                RefundReason = requestParameter.RefundTransactionDetails?.RefundReason,
                RefundSource = requestParameter.RefundTransactionDetails?.RefundSource ?? 0,
                RefundUserCreatorId = requestParameter.RefundTransactionDetails?.RefundUserCreatorId
            });
            // Only the exact success action code counts, and any other code stops here.
            if (response.ActionCode != MiGSConstants.SuccessActionCode)
            {
                // The first non-null text in this order is reported: MWMessage, then Message, then
                // the first listed error, then the generic RequestError.
                responseParameter.Errors.Add(response.MWMessage ?? response.Message ?? response.Errors.FirstOrDefault() ?? MwServerConstants.RequestError);
                return;
            }
            // The host's TransactionNo is returned as the external id that identifies the refund
            // at the host.
            responseParameter.ExternalTxnId = response.TransactionNo;
            responseParameter.Success = SuccessEnum.Success;
        }
    }
}
