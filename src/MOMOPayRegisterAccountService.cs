/*
 * Closes the generic register-account service over AccountRegisterReq and AccountRegisterRes,
 * giving a type that can be created without type arguments.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using Framework.Manager;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.LookupManagement;

namespace SOLRANEX.PayLinkManagement
{
    public class MOMOPayRegisterAccountService : MOMOPayRegisterAccountService<AccountRegisterReq, AccountRegisterRes>
    {
        public MOMOPayRegisterAccountService()
        {
        }
    }
}
