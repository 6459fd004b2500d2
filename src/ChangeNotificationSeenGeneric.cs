/*
 * Marks a user notification as seen for the calling merchant. A notification owned by a different
 * merchant is refused. Any failure, including that refusal, comes out as RequestError with Success
 * and Ischanging set to false.
 */
using System;
using Common.Message.CubeMessages.PayLink;
using Common.Exceptions;
using Common.Constants;
using Common.Message.CubeMessages;
using Framework.Core;
using SOLRANEX.DBHelper;

namespace SOLRANEX.PayLinkManagement
{
    public class ChangeNotificationSeenService : ChangeNotificationSeen<ChangeNotificationSeenReq, ChangeNotificationSeenRes> { }

    public class ChangeNotificationSeen<T, R> : PayLinkOperationBase<T, R>
        where T : ChangeNotificationSeenReq, new()
        where R : ChangeNotificationSeenRes, new()
    {

        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            try
            {
                // A null result does not fail here; only a notification found under another
                // merchant reference is refused before ChangeNotification runs.
                var userNotification = UserNotificationDBHelper.GetUserNotification(Convert.ToInt64(requestParameter.NotificationId));
                if (userNotification != null && userNotification.MerchantRefId != requestMerchant.MerchantRefId)
                {
                    throw new SOLRANEXSystemException(MwServerConstants.RequestError);
                }
                else
                {
                    UserNotificationDBHelper.ChangeNotification(Convert.ToInt32(requestParameter.NotificationId));
                    responseParameter.Success = true;
                    responseParameter.Ischanging = true;
                }
            }
            catch (Exception e)
            {
                responseParameter.Success = false;
                responseParameter.Ischanging = false;
                throw new SOLRANEXSystemException(MwServerConstants.RequestError);
            }
        }




    }
}
