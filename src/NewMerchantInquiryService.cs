/*
 * Binds NewMerchantInquiryService to the NewMerchantInquiryReq and NewMerchantInquiryRes message
 * types, so callers can use it without giving type arguments.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Newtonsoft.Json;
using SOLRANEX.DBHelper;
using SOLRANEX.Security;
using SOLRANEX.Utilities;
using Framework.Manager;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.UserManagement;
using System.Web;
using Common.Message.CubeMessages.PayLink;
using System.Collections.Concurrent;

namespace SOLRANEX.PayLinkManagement
{
    public class NewMerchantInquiryService : NewMerchantInquiryService<NewMerchantInquiryReq, NewMerchantInquiryRes>
    {
    }
}
