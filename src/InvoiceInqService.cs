/*
 * Answers an invoice inquiry for an invoice-cloud merchant. It first checks that service payments
 * are enabled and that the merchant is an invoice-cloud one. It then copies the request's
 * merchant, terminal, service, paging and field values into a FetchInvoiceExReq, sends it through
 * InvoiceCloudCommunicator and maps the reply onto the response. The outgoing request and the
 * reply are both kept as JSON in ExternalRequest and ExternalResponse. A failed reply becomes a
 * business exception carrying the host's message, and its error ticket is left on the response.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Constants;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Common.Message.IntegrationMessages.Invoice;
using Framework.Core;
using Framework.Manager;
using Newtonsoft.Json;
using SOLRANEX.HostsCommunicatorEngine;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// Closes the generic inquiry over the base request and response types, adding no members.
    /// </summary>
    public class InvoiceInqService : InvoiceInqService<InvoiceInqReq, InvoiceInqRes>
    {
    }

    public class InvoiceInqService<T, R> : PayLinkOperationBase<T, R>
        where T : InvoiceInqReq, new()
        where R : InvoiceInqRes, new()
    {
        /// <summary>
        /// Every failure leaves by exception, so Success is set only after each check and mapping
        /// step has passed.
        /// </summary>
        protected override void CallINVCHost(T requestParameter, R responseParameter)
        {
            #region Pre-Validation
            if (!SysConfigurationManager.GetConfParamBool(ConfParameterConstants.ServicePaymentsEnabled))
            {
                throw new SOLRANEXSystemException(MwServerConstants.ServicePaymentsNotEnabled);
            }
            if(!requestMerchant.IsInvoiceCloud)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.MerchantNotInvoice);
            }
            #endregion

            FetchInvoiceExReq invReq = new FetchInvoiceExReq
            {
                MerchantId = requestParameter.MerchantId,
                TerminalId = requestParameter.TerminalId,

                ServiceId = requestParameter.ServiceId,
                CurrentPage = requestParameter.CurrentPage,
                PageSize = requestParameter.PageSize
            };

            // Fields stays unset on invReq when the request carries none; otherwise each entry's
            // Name is sent as FieldName.
            if (requestParameter.Fields != null)
            {
                invReq.Fields = requestParameter.Fields.ConvertAll(f => new FieldExData
                {
                    Id = f.Id,
                    Value = f.Value,
                    FieldName = f.Name
                });
            }

            // Serialized before sending, so the outgoing payload is recorded even if SendRequest
            // throws.
            ExternalRequest = JsonConvert.SerializeObject(invReq);

            FetchInvoiceExRes result = InvoiceCloudCommunicator.Instance.SendRequest<FetchInvoiceExRes>(invReq, InvoiceCloudCommunicatorServices.FetchInvoice, RequestLanguage);

            ExternalResponse = JsonConvert.SerializeObject(result);

            #region Validation
            if (!result.Success)
            {
                // The ticket is set before the throw so the response the caller sees still carries
                // it.
                responseParameter.InvErrorTicket = result.ErrorTicket;
                throw new SOLRANEXBusinessException(result.Message);
            }
            #endregion
            #region Check Values
            responseParameter.AccountName = result.AccountName;
            // A null account name from the host reaches the caller as an empty string.
            if (responseParameter.AccountName == null)
            {
                responseParameter.AccountName = string.Empty;
            }
            #endregion Check Values

            responseParameter.AggregatorCommission = result.AggregatorCommission;
            responseParameter.AccountDisplayInfo = result.AccountDisplayInfo;
            // TotalCount is copied only when invoices are present. A null or empty list yields an
            // empty list and 0, so a reply with no invoices but TotalCount 5 still gives 0.
            if (result.Invoices != null && result.Invoices.Any())
            {
                responseParameter.Invoices = result.Invoices.ConvertAll(i => new InvoiceDataRec
                {
                    Amount = i.Amount,
                    InvoiceNo = i.InvoiceNo,
                    AllowPartialPayment = i.AllowPartialPayment,
                    DisplayData = i.DisplayInfo,
                    Title = i.Title,
                    ValidationMsg = i.ValidationMsg != null ? i.ValidationMsg : string.Empty,
                    InvoiceFees = i.InvoiceFees,
                    InvoiceAmount = i.InvoiceAmount,
                    DueDate = i.DueDate,
                    IssueDate = i.IssueDate
                });
                responseParameter.TotalCount = result.TotalCount;
            }
            else
            {
                responseParameter.Invoices = new List<InvoiceDataRec>();
                responseParameter.TotalCount = 0;
            }
            responseParameter.Success = true;
        }
    }
}
