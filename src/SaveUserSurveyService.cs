/*
 * Closes the generic SaveUserSurvey over its request and response messages.
 */
using Common.Message.CubeMessages.PayLink;

namespace SOLRANEX.PayLinkManagement
{
    public class SaveUserSurveyService : SaveUserSurvey<SaveUserSurveyReq, SaveUserSurveyRes>
    {
    }
}
