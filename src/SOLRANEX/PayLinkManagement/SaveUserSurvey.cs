/*
 * Saves a user's survey answers in three stages run by the base operation: a required-field check,
 * validation against the current question list, then one database write per answer.
 */
using Common.Constants;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using SOLRANEX.DBHelper;
using System.Linq;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>Stores the calling user's answers to the survey questions that LoginService hands out.</summary>
    public class SaveUserSurvey<T, R> : PayLinkOperationBase<T, R>
        where T : SaveUserSurveyReq, new()
        where R : SaveUserSurveyRes, new()
    {
        protected override void CheckRequiredFields(T requestParameter)
        {
            // A null or empty Answers list is reported by its field name.
            if (requestParameter.Answers == null || !requestParameter.Answers.Any())
            {
                errors.Add(nameof(requestParameter.Answers));
            }
        }

        protected override void ValidateRequestParam(T requestParameter)
        {
            var questionIds = SurveyDBHelper.GetSurveyQuestions().Select(q => q.Id).ToList();
            // One invalid answer rejects the whole request: an unknown QuestionId, a blank answer
            // or a missing request user all throw InvalidRequest.
            if (RequestUser == null || requestParameter.Answers.Any(a => !questionIds.Contains(a.QuestionId) || string.IsNullOrWhiteSpace(a.Answer)))
            {
                throw new SOLRANEXSystemException(MwServerConstants.InvalidRequest);
            }
        }

        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            foreach (var answer in requestParameter.Answers)
            {
                // Answers are trimmed before storing. Repeated QuestionIds are each passed on to
                // SaveUserSurveyAnswer in order.
                SurveyDBHelper.SaveUserSurveyAnswer(RequestUser.UserId, answer.QuestionId, answer.Answer.Trim());
            }
            responseParameter.Success = true;
        }
    }
}
