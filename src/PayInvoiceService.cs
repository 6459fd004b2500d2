/*
 * Exposes the invoice payment operation as a concrete, non-generic class by closing the generic
 * PayInvoiceService over PayInvoiceReq and PayInvoiceRes.
 */
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Common.Message.IntegrationMessages.Invoice;
using Framework.Core;
using Newtonsoft.Json;
using SOLRANEX.Adapters;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.Security;
using SOLRANEX.Utilities;

namespace SOLRANEX.PayLinkManagement
{
    public class PayInvoiceService : PayInvoiceService<PayInvoiceReq, PayInvoiceRes>
    {
    }
}
