/*
 * Stores the FBToken from the request against the calling user's name. Success is reported only
 * when the update affects a positive count.
 */
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using SOLRANEX.DBHelper;

namespace SOLRANEX.PayLinkManagement
{
    public class UpdateTokenService : UpdateToken<UpdateTokenReq, UpdateTokenRes>
    {
    }

    public class UpdateToken<T, R> : PayLinkOperationBase<T, R> where T : UpdateTokenReq, new()
           where R : UpdateTokenRes, new()
    {
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {

            // The user is taken from RequestUser, not from the request body, so a caller can only
            // update its own token.
            int result = UserProfileDBHelper.UpdateUserToken(RequestUser.UserName, requestParameter.FBToken);
            if (result > 0)
            {
                responseParameter.Success = true;
            }
            else {
                // A result of zero or less, such as no matching user name, reports failure without
                // an error message.
                responseParameter.Success = false;
            }

           
        }
    }
}
