/*
 * Searches payment orders for the caller's merchant through the invoice cloud host and maps each
 * result into the PayLink response. CallINVCHost fills sort defaults, builds the host request from
 * the incoming message plus the inherited merchant and terminal, and stores the serialized request
 * and reply in inherited properties. A failed reply becomes a business exception. On success,
 * totals are copied and each order is enriched with its stored document details.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Common.Message.IntegrationMessages.Invoice;
using Framework.Core;
using Newtonsoft.Json;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// Closes the generic search over the concrete request and response messages and adds nothing.
    /// </summary>
    public class SearchOrdersService : SearchOrdersService<SearchOrdersReq, SearchOrdersRes>
    {
    }
    /// <summary>
    /// Subclasses can use derived message types, while the mapping reads only the base
    /// SearchOrdersReq and SearchOrdersRes members.
    /// </summary>
    public class SearchOrdersService<T, R> : PayLinkOperationBase<T, R> where T : SearchOrdersReq, new()
                                                                       where R : SearchOrdersRes, new()
    {
        protected override void CallINVCHost(T requestParameter, R responseParameter)
        {
            // Blank or whitespace-only sort fields are replaced on the caller's request object
            // itself, so the defaults sort newest first and later readers see them.
            if (string.IsNullOrWhiteSpace(requestParameter.SortCol))
            {
                requestParameter.SortCol = "CreationTime";
            }
            if (string.IsNullOrWhiteSpace(requestParameter.SortDir))
            {
                requestParameter.SortDir = "desc";
            }

            // Merchant and terminal come from the inherited request context, so the incoming
            // message supplies neither.
            OrdersSearchExReq innerRequestParameter = new OrdersSearchExReq
            {
                MerchantId = requestMerchant.MerchantId,
                TerminalId = Convert.ToInt64(requestTerminal.TerminalId),
                InsertionDateFrom = requestParameter.InsertionDateTimeFrom,
                InsertionDateTo = requestParameter.InsertionDateTimeTo,
                PaymentStatus = requestParameter.PaymentStatus,
                PageSize = requestParameter.PageSize,
                CurrentPage = requestParameter.CurrentPage,
                SortCol = requestParameter.SortCol,
                SortDir = requestParameter.SortDir,
                MerchantReference = requestParameter.MerchantReference
            };

            // All three must hold: API-key authentication, one of the three listed user types, and
            // IncludeAll set. Otherwise the context terminal stays as a filter.
            if (RequestAuthType == AuthType.ApiKey
                 && (RequestUser.UserType == SystemUserType.Channels.ToString()
                     || RequestUser.UserType == SystemUserType.SuperMerchant.ToString()
                     || RequestUser.UserType == SystemUserType.SuperMerchantTerminal.ToString())
                 && requestParameter.IncludeAll)
            {
                // A null terminal id sends the search without a terminal filter.
                innerRequestParameter.TerminalId = null;
            }

            // This is assigned before sending, so it is already set if the send throws.
            ExternalRequest = JsonConvert.SerializeObject(innerRequestParameter);
            OrdersSearchExRes innerResponseParameter = InvoiceCloudCommunicator.Instance.SendRequest<OrdersSearchExRes>(
                innerRequestParameter,
                InvoiceCloudCommunicatorServices.SearchOrdersEx,
                RequestLanguage);
            // This is recorded before the success check, so a failed reply is captured too.
            ExternalResponse = JsonConvert.SerializeObject(innerResponseParameter);

            if (!innerResponseParameter.Success)
            {
                // The host's message becomes the exception text, and responseParameter.Success is
                // left untouched on this path.
                throw new SOLRANEXBusinessException(innerResponseParameter.Message);
            }

            // A missing list becomes an empty one, so Any and the loop below never meet null.
            if (innerResponseParameter.OrdersList==null)
                innerResponseParameter.OrdersList=new List<PaymentOrderSearchModel>();
            
            responseParameter.TotalCount = innerResponseParameter.TotalCount;
            responseParameter.TotalPaidCount = innerResponseParameter.TotalPaidCount;
            responseParameter.TotalPaidAmount = innerResponseParameter.TotalPaidAmount;
            responseParameter.TotalPartiallyPaidCount = innerResponseParameter.TotalPartiallyPaidCount;
            responseParameter.TotalPartiallyPaidAmount = innerResponseParameter.TotalPartiallyPaidAmount;
            responseParameter.TotalDueCount = innerResponseParameter.TotalDueCount;
            responseParameter.TotalDueAmount = innerResponseParameter.TotalDueAmount;

            // This is always a new list, so the response carries an empty list, not null, when the
            // host returns no orders.
            responseParameter.OrdersList = new List<PaymentOrderModel>();
            if (innerResponseParameter.OrdersList.Any())
            {
                foreach (PaymentOrderSearchModel innerOrder in innerResponseParameter.OrdersList)
                {
                    // Each order on the page takes one document lookup. A null result leaves the
                    // three file fields as empty strings.
                    OrderDocuments orderDoc = OrderDocumentDBHelper.GetOrderDocuments(innerOrder.Id);
                    string filePath = string.Empty, fileName = string.Empty, fileDesc = string.Empty;
                    if (orderDoc != null)
                    {
                        filePath = orderDoc.DocumentFilePath;
                        fileName = orderDoc.DocumentFileName;
                        fileDesc = orderDoc.FileDescription;
                    }
                    // CreationDate keeps only day/month/four-digit year in invariant culture.
                    // InsertionDateTime keeps the full value.
                    PaymentOrderModel responseOrder = new PaymentOrderModel
                    {
                        Amount = innerOrder.Amount,
                        BillerRefNumber = innerOrder.BillerRefNumber,
                        CreationDate = innerOrder.InsertionDateTime.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                        DateTimeFirstlyOpened = innerOrder.DateTimeFirstlyOpened,
                        Id = innerOrder.Id,
                        InsertionDateTime = innerOrder.InsertionDateTime,
                        MaxNumberOfPayment = innerOrder.MaxNumberOfPayment,
                        NumberOfPayment = innerOrder.NumberOfPayment,
                        OrderKey = innerOrder.OrderKey,
                        OrderStatus = innerOrder.OrderStatus,
                        PayerName = innerOrder.PayerName,
                        PaymentMethod = innerOrder.PaymentMethod,
                        TerminalId = innerOrder.TerminalId,
                        FormatedAmount = innerOrder.FormatedAmount,
                        FilePath = filePath,
                        FileName = fileName,
                        FileDescription = fileDesc,
                        Currency = innerOrder.Currency
                    };
                    responseParameter.OrdersList.Add(responseOrder);
                }
            }
            // This is reached only when every order has mapped without an exception.
            responseParameter.Success = true;
        }
    }
}
