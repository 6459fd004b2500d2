using Common.DbPropertyLayer;
using System.Collections.Generic;

namespace SOLRANEX.DBHelper
{
    public static class SurveyDBHelper
    {
        public static List<SurveyQuestion> GetSurveyQuestions()
        {
            return DataAccess.Query<SurveyQuestion>("select * from \"SurveyQuestion\" order by \"Id\"");
        }
    }
}
