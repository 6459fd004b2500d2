/*
 * Returns every survey question as its id plus one text, picked per question for the requested
 * language.
 */
using Common.Constants;
using Common.Message.SurveyManagement;
using Framework.Core;
using Framework.Definitions;
using SOLRANEX.DBHelper;
using System.Linq;

namespace SOLRANEX.SurveyManagement
{
    /// <summary>The questions of the user survey, in the language asked for.</summary>
    public class SurveyQuestions : CubeOperationBase<SurveyQuestionsReq, SurveyQuestionsRes>
    {
        protected override void Execute(SurveyQuestionsReq requestParameter, SurveyQuestionsRes responseParameter)
        {
            // Arabic is used only when lang is ar and that question's QuestionAr is not blank, so
            // a question without Arabic text still shows in English.
            responseParameter.Questions = SurveyDBHelper.GetSurveyQuestions()
                .Select(q => new SurveyQuestionData
                {
                    QuestionId = q.Id,
                    Question = requestParameter.lang == CUBELang.ar && !string.IsNullOrWhiteSpace(q.QuestionAr) ? q.QuestionAr : q.QuestionEn
                }).ToList();
            responseParameter.Success = SuccessEnum.Success;
        }
    }
}
