/*
 * Returns one page of a merchant's external transactions, filtered and sorted as the request asks.
 * CallINVCHost first builds a sort column string, then picks one of two
 * VWExternalTransactionDBHelper queries. The first is a reference lookup, used when a wallet
 * reference, journal number, invoice id, order id or payment method is set. Otherwise it runs a
 * query by merchant level and invoice status. Both queries take the same date range, page size,
 * page number, sort order and sort string. The response is filled only when the query returns a
 * list and a positive total; otherwise nothing is written to it here.
 */
using System.Linq;
using Framework.Core;
using Framework.Manager;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.Utilities;
using Newtonsoft.Json;
using SOLRANEX.LookupManagement;
using SOLRANEX.Security;
using Common.Constants;
using Common.Message.CubeMessages.PayLink;
using Common.DbPropertyLayer;
using Common.Message.IntegrationMessages.Invoice;

namespace SOLRANEX.PayLinkManagement
{
    public class FilterTransactionsService : FilterTransactionsService<FilterTransactionReq, FilterTransactionRes>
    {

    }

    public partial class FilterTransactionsService<T, R> : PayLinkOperationBase<T, R>
              where T : Common.Message.CubeMessages.PayLink.FilterTransactionReq, new()
              where R : Common.Message.CubeMessages.PayLink.FilterTransactionRes, new()
    {

        protected override void CallINVCHost(T requestParameter, R responseParameter)
        {
            VWExternalTransaction FilterTransactions = new VWExternalTransaction();
            string SortColumn;

            // A set SortColumn wins. With it at None, a non-empty SortColumnList is joined with
            // commas, so ["Amount","Date"] gives "Amount,Date". With neither, the string is the
            // name of the None value itself.
            if (requestParameter.SortColumn != SOLRANEX.Utilities.Helper.MerchantLevelColumn.None)
                SortColumn = requestParameter.SortColumn.ToString();
            else if (requestParameter.SortColumnList != null && requestParameter.SortColumnList.Count > 0)
                SortColumn = string.Join(",", requestParameter.SortColumnList);
            else
                SortColumn = requestParameter.SortColumn.ToString();

            // Any positive reference number, or a non-zero payment method, sends the search down
            // the reference path, where merchant level and invoice status are not passed at all.
            if ((requestParameter.WealetRefNumber.HasValue && requestParameter.WealetRefNumber > 0) || (requestParameter.JournalNo.HasValue && requestParameter.JournalNo > 0)
                      || (requestParameter.InvoiceId.HasValue && requestParameter.InvoiceId > 0) || (requestParameter.OrderId.HasValue && requestParameter.OrderId > 0) || (byte)requestParameter.PaymentMethod != 0)

            {
                // ItemPerPage and PageNumber must both hold values on either path, since .Value on
                // an empty nullable throws InvalidOperationException.
                FilterTransactions = SOLRANEX.DBHelper.VWExternalTransactionDBHelper.GetVwTransactionsByWalletRefrenceNumber(requestParameter.MerchantId, requestParameter.WealetRefNumber, requestParameter.InvoiceId, requestParameter.OrderId, (byte)requestParameter.PaymentMethod, requestParameter.JournalNo, requestParameter.StartDate, requestParameter.EndDate, requestParameter.ItemPerPage.Value, requestParameter.PageNumber.Value, requestParameter.SortOrder, SortColumn);
            }
            else
            {
                FilterTransactions = SOLRANEX.DBHelper.VWExternalTransactionDBHelper.GetVwTransactions(requestParameter.MerchantId, (byte)requestParameter.MerchantLevel, requestParameter.InvoiceStatus, requestParameter.StartDate, requestParameter.EndDate, requestParameter.ItemPerPage.Value, requestParameter.PageNumber.Value, requestParameter.SortOrder, SortColumn);

            }

            // A null list or a zero total leaves Success, the dates and the list as they were, so
            // an empty page is not marked successful here.
            if (FilterTransactions.ExternalTransaction != null && FilterTransactions.TotalCount > 0)
            {
                responseParameter.ToDate = requestParameter.EndDate;
                responseParameter.FromDate = requestParameter.StartDate;
                responseParameter.TotalCount = FilterTransactions.TotalCount;
                responseParameter.TransactionsList = FilterTransactions.ExternalTransaction;
                responseParameter.Success = true;
            }
        }
    }
}
