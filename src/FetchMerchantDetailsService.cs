/*
 * Closes the generic FetchMerchantDetailsService over the FetchMerchantDetailsReq and
 * FetchMerchantDetailsRes message types, adding no members of its own.
 */
using Framework.Core;
using Framework.Definitions;
using Common.Constants;
using Common.Message.CubeMessages.PayLink;
using SOLRANEX.DBHelper;
using SOLRANEX.UserManagement;
using Common.Exceptions;
using Framework.Manager;
using SOLRANEX.MerchantManagement;
namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// The empty body means every behaviour comes unchanged from the generic base class.
    /// </summary>
    public class FetchMerchantDetailsService : FetchMerchantDetailsService<FetchMerchantDetailsReq, FetchMerchantDetailsRes>
    {
    }
}
