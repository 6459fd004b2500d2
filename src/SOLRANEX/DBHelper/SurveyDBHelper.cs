/*
 * Reads the survey questions and stores one answer per user and question.
 */
using Common.DbPropertyLayer;
using System.Collections.Generic;

namespace SOLRANEX.DBHelper
{
    public static class SurveyDBHelper
    {
        public static List<SurveyQuestion> GetSurveyQuestions()
        {
            // Returns every question, ordered by Id.
            return DataAccess.Query<SurveyQuestion>("select * from \"SurveyQuestion\" order by \"Id\"");
        }

        /// <summary>Stores the user's answer to a question, replacing an earlier one.</summary>
        public static void SaveUserSurveyAnswer(int userId, int questionId, string answer)
        {
            // The upsert relies on a unique key over UserId and QuestionId; a repeated answer also
            // moves AnswerDate to the time of the new save.
            DataAccess.Execute("insert into \"UserSurveyAnswer\" (\"UserId\", \"QuestionId\", \"Answer\", \"AnswerDate\") values (@userId, @questionId, @answer, now())"
                + " on conflict (\"UserId\", \"QuestionId\") do update set \"Answer\" = excluded.\"Answer\", \"AnswerDate\" = excluded.\"AnswerDate\"",
                new { userId, questionId, answer });
        }
    }
}
