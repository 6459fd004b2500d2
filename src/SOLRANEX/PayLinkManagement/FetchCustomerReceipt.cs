/*
 * Looks up one transaction and turns it into a customer receipt response plus a receipt
 * notification. The merchant filter is resolved first, then the transaction is found by numeric
 * TransactionId or by ExternalReceiptNo. A transaction outside that filter is reported as not
 * found. The merchant and the cached currency then supply the name, the decimal places and the
 * code used in the formatted amount, and the receipt link is built from the transaction's token.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Message.CubeMessages.PayLink;
using Common.Message.TransactionMessages;
using Framework.Core;
using Framework.Definitions;
using Framework.Manager;
using SOLRANEX.DBHelper;
using SOLRANEX.Utilities;
using System.Linq;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// The receipt of a transaction, found by TransactionId or else ExternalReceiptNo, and only among the merchant's
    /// transactions when MerchantRefId or MerchantId is given; NotificationObject fills the receipt templates.
    /// </summary>
    public class FetchCustomerReceipt : CubeOperationBase<FetchCustomerReceiptReq, FetchCustomerReceiptRes>
    {
        protected override void Execute(FetchCustomerReceiptReq requestParameter, FetchCustomerReceiptRes responseParameter)
        {
            decimal merchantId;
            // MerchantRefId wins. Otherwise a numeric MerchantId is looked up, and an unknown one
            // yields 0, so only a transaction whose MerchantRefId is 0 could match. With neither,
            // merchantRefId stays null and no merchant check is made.
            int? merchantRefId = requestParameter.MerchantRefId ?? (decimal.TryParse(requestParameter.MerchantId, out merchantId)
                ? MerchantDBHelper.GetMerchantByMerchantId(merchantId)?.MerchantRefId ?? 0 : (int?)null);
            long transactionId;
            // A TransactionId that parses as a number is used alone, and ExternalReceiptNo is then
            // ignored. Otherwise a non-blank ExternalReceiptNo is searched within the resolved
            // merchant. With neither, the transaction is null.
            var transaction = long.TryParse(requestParameter.TransactionId, out transactionId) ? TransactionDBHelper.GetTransaction(transactionId)
                : string.IsNullOrWhiteSpace(requestParameter.ExternalReceiptNo) ? null : TransactionDBHelper.GetTransactionByExternalReceiptNo(requestParameter.ExternalReceiptNo, merchantRefId);
            // A transaction found by id but belonging to another merchant is treated exactly like
            // a missing one.
            if (transaction == null || (merchantRefId.HasValue && transaction.MerchantRefId != merchantRefId))
            {
                responseParameter.Errors.Add(MwServerConstants.TransactionNotFound);
                return;
            }
            var merchant = MerchantDBHelper.GetMerchant(transaction.MerchantRefId.GetValueOrDefault());
            var currency = CacheManager.Instance.CurrencyList.FirstOrDefault(c => c.Id == transaction.CurrencyId);
            responseParameter.TransactionId = transaction.ID;
            responseParameter.MerchantName = merchant.MerchantName;
            responseParameter.MerchantRefId = transaction.MerchantRefId.ToString();
            responseParameter.TerminalNodeId = transaction.TerminalNodeId.ToString();
            // Transactions without an external receipt number use their own id as the receipt
            // number.
            responseParameter.ReceiptNo = transaction.ExternalReceiptNo ?? transaction.ID.ToString();
            // The total adds amount, tip and fee, with missing parts counting as zero: 10000 + 500
            // + 250 gives 10750 in minor units.
            responseParameter.TransTotalAmount = transaction.Amount.GetValueOrDefault() + transaction.TipAmount.GetValueOrDefault() + transaction.FeeAmount.GetValueOrDefault();
            responseParameter.CurrencyId = transaction.CurrencyId.GetValueOrDefault();
            responseParameter.CardHolderName = transaction.CardHolderName;
            responseParameter.MaskCard = transaction.CardNo.MaskCard() ?? string.Empty;
            responseParameter.TransactionDateTime = transaction.Date.GetValueOrDefault();
            responseParameter.ReceiptToken = transaction.ReceiptToken;
            // Two decimal places are assumed when the transaction's currency is not in the cache.
            // The same number drives both the conversion and the "N" format, and an uncached
            // currency leaves only a trailing space after the amount.
            int decimalPlace = currency?.DecimalPlace ?? 2;
            responseParameter.NotificationObject = new NotificationData
            {
                NotificationType = NotificationType.Receipt,
                TransactionAmount = AmountConverter.ConvertFromPiaster(responseParameter.TransTotalAmount, decimalPlace).ToString("N" + decimalPlace) + " " + currency?.Code,
                PaymentRefNumber = responseParameter.ReceiptNo,
                PayerName = transaction.CardHolderName,
                PayLink = string.Format(MwServerConstants.ReceiptLongURLFormat, SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.BraroNiaRoot), transaction.ReceiptToken),
                Description = merchant.MerchantName
            };
            responseParameter.Success = SuccessEnum.Success;
        }
    }
}
