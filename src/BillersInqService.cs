/*
 * Handles a biller inquiry for a PayLink merchant and returns the invoice host's biller catalogue.
 * It first checks that service payments are switched on in system configuration and that the
 * requesting merchant is an invoice-cloud merchant. It then forwards the version, merchant id,
 * terminal id and cash-out flag to the invoice host and copies the catalogue back. The generic
 * class holds the logic, and the non-generic subclass fixes it to the plain request and response
 * types. Both the outgoing message and the host reply are serialised to JSON into ExternalRequest
 * and ExternalResponse before the success check, so a failed reply is still recorded.
 */
#region Includes
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.Utilities;
using System;
using Common.Message.IntegrationMessages.Invoice;
using Common.Constants;
using Framework.Manager;
using Newtonsoft.Json;
#endregion

namespace SOLRANEX.PayLinkManagement
{
    public class BillersInqService : BillersInqService<BillersInqReq, BillersInqRes>
    {
        // Empty Class
    }
    public class BillersInqService<T, R> : PayLinkOperationBase<T, R>
        where T : BillersInqReq, new()
        where R : BillersInqRes, new()
    {
        #region Properties
        protected override bool LogRequest { get { return true; } }
        #endregion

        #region Methods

        /*********************INVOICE Calling************************************/
        /// <summary>
        /// Function to call the Invoice host and return result
        /// </summary>
        /// <param name="requestParameter"></param>
        /// <param name="responseParameter"></param>
        protected override void CallINVCHost(T requestParameter, R responseParameter)
        {
            // The configuration switch is checked before the merchant type, so a disabled feature
            // raises a system exception even for a non-invoice merchant, while a non-invoice
            // merchant raises a business exception.
            if (!SysConfigurationManager.GetConfParamBool(ConfParameterConstants.ServicePaymentsEnabled))
                throw new SOLRANEXSystemException(MwServerConstants.ServicePaymentsNotEnabled);

            if (!requestMerchant.IsInvoiceCloud)
                throw new SOLRANEXBusinessException(MwServerConstants.MerchantNotInvoice);

            // Only version, merchant id, cash-out flag and terminal id are carried into the host
            // message; every other field of the PayLink request stays on this side.
            BillersInqExReq request = new BillersInqExReq();
            request.Version = requestParameter.Version;
            request.MerchantId = requestParameter.MerchantId;
            request.GetCashOutServices = requestParameter.GetCashOutServices;
            request.TerminalId = requestParameter.TerminalId;

            ExternalRequest = JsonConvert.SerializeObject(request);

            BillersInqExRes res = InvoiceCloudCommunicator.Instance.SendRequest<BillersInqExRes>(request, InvoiceCloudCommunicatorServices.BillersInq);
            ExternalResponse = JsonConvert.SerializeObject(res);

            // On failure the host's error ticket is copied into the response before throwing, so
            // it is already on responseParameter when the exception is raised; Success is not set
            // on that path.
            if (!res.Success)
            {
                responseParameter.InvErrorTicket = res.ErrorTicket;
                throw new SOLRANEXBusinessException(res.Message);
            }

            // Each catalogue field is copied as the host returned it, with no filtering or
            // conversion.
            responseParameter.Version = res.Version;
            responseParameter.Categories = res.Categories;
            responseParameter.Payments = res.Payments;
            responseParameter.AllowMultiService = res.AllowMultiService;
            responseParameter.IsCashOutServices = res.IsCashOutServices;
            responseParameter.GlobalCountries = res.GlobalCountries;
            responseParameter.DefaultCountry = res.DefaultCountry;

            responseParameter.Success = true;
        }
        #endregion
    }
}
