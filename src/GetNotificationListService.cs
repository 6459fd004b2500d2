/*
 * Fixes the generic notification-list operation to its base request and response types.
 */
using Common.Message.CubeMessages.PayLink;

namespace SOLRANEX.PayLinkManagement
{
    public class GetNotificationListService : GetNotificationList<GetNotificationListReq, GetNotificationListRes>
    {

    }
}
