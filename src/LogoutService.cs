/*
 * Logs the request user out by clearing the user's stored token. ExecuteInternal calls
 * UpdateUserToken with a null token. It reports success only when the call returns a positive
 * count. Request logging is off.
 */
using Framework.Core;
using Common.Message.CubeMessages.PayLink;
using Common.Exceptions;
using Common.DbPropertyLayer;
using SOLRANEX.DBHelper;

namespace SOLRANEX.PayLinkManagement
{
    public class LogoutService : LogoutService<PayLinkRequestBase, PayLinkResponseBase>
    {
    }
    public class LogoutService<T, R> : PayLinkOperationBase<T, R>
              where T : Common.Message.CubeMessages.PayLink.PayLinkRequestBase, new()
              where R : Common.Message.CubeMessages.PayLink.PayLinkResponseBase, new()
    {
        protected override bool LogRequest
        {
            get
            {
                return false;
            }
        }
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            // RequestUser must be set here. Its UserName selects the profile whose token is set to
            // null; a count of zero means no row changed.
            int result = UserProfileDBHelper.UpdateUserToken(RequestUser.UserName, null);
            if (result > 0)
            {
                responseParameter.Success = true;
            }
            else
            {
                responseParameter.Success = false;
            }
     
        }
        
    }
}
