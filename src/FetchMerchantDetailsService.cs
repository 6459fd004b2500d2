using Framework.Core;
using Framework.Core.Interop;
using Framework.Definitions;
using Common.Constants;
using Common.Message.CubeMessages.PayLink;
using SOLRANEX.DBHelper;
using SOLRANEX.UserManagement;
using Common.Exceptions;
using Common.Localization.Provider;
using Framework.Manager;
using SOLRANEX.MerchantManagement;
namespace SOLRANEX.PayLinkManagement
{
    public class FetchMerchantDetailsService : FetchMerchantDetailsService<FetchMerchantDetailsReq, FetchMerchantDetailsRes>
    {
    }
}
