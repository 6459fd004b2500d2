/*
 * Survey questions in a given CUBELang language, returned as id and text pairs.
 */
using Common.Constants;
using System.Collections.Generic;

namespace Common.Message.SurveyManagement
{
    public class SurveyQuestionsReq
    {
        public CUBELang lang { get; set; }
    }

    public class SurveyQuestionsRes : ResponseBase
    {
        public List<SurveyQuestionData> Questions { get; set; }
    }

    public class SurveyQuestionData
    {
        public int QuestionId { get; set; }
        public string Question { get; set; }
    }
}
