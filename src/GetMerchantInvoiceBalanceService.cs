/*
 * Returns a merchant's invoice balance figures from the invoice cloud host. It refuses merchants
 * not flagged as invoice-cloud, and a failed host reply becomes a business exception carrying the
 * host's message.
 */
using Common.Constants;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Common.Message.IntegrationMessages.Invoice;
using Framework.Core;
using Newtonsoft.Json;
using SOLRANEX.HostsCommunicatorEngine;
using System;

namespace SOLRANEX.PayLinkManagement
{
    public class GetMerchantInvoiceBalanceService : GetMerchantInvoiceBalanceService<GetMerchantInvoiceBalanceReq, GetMerchantInvoiceBalanceRes>
    {

    }
    public class GetMerchantInvoiceBalanceService<T, R> : PayLinkOperationBase<T, R>
        where T : GetMerchantInvoiceBalanceReq, new() where R : GetMerchantInvoiceBalanceRes, new()
    {
        protected override void CallINVCHost(T requestParameter, R responseParameter)
        {
            if (!requestMerchant.IsInvoiceCloud)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.MerchantNotInvoice);
            }

            // Both IDs are converted to 64-bit integers, so non-numeric IDs fail here before any
            // host call.
            var request = new GetMerchantInvoiceBalanceExReq
            {
                MerchantId = Convert.ToInt64(requestParameter.MerchantId),
                TerminalId = Convert.ToInt64(requestParameter.TerminalId)
            };

            // Request and reply are both recorded before the success check, so a failed call is
            // still captured.
            this.ExternalRequest = JsonConvert.SerializeObject(request);
            var merchantInvoiceBalanceRes = InvoiceCloudCommunicator.Instance.GetMerchantInvoiceBalanceEx(request, RequestLanguage, true);
            this.ExternalResponse = JsonConvert.SerializeObject(merchantInvoiceBalanceRes);

            // On failure no balance fields are copied and Success is not set.
            if (!merchantInvoiceBalanceRes.Success)
            {
                throw new SOLRANEXBusinessException(merchantInvoiceBalanceRes.Message);
            }

            // Balance fields are copied straight from the host reply before Success is set.
            responseParameter.DisplayInfo = merchantInvoiceBalanceRes.DisplayInfo;
            responseParameter.AvailableBalance = merchantInvoiceBalanceRes.AvailableBalance;
            responseParameter.AvaliableCreditLimit = merchantInvoiceBalanceRes.AvaliableCreditLimit;
            responseParameter.CreditDue = merchantInvoiceBalanceRes.CreditDue;
            responseParameter.Success = true;
        }
    }
}
