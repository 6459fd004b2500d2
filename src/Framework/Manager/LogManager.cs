using SOLRANEX.DBHelper;
using System;

namespace Framework.Manager
{
    public static class LogManager
    {
        /// <summary>Stores the exception against the communication log; the id returned is the
        /// error ticket that callers are shown.</summary>
        public static long LogException(Exception ex, long communicationLogId = 0)
        {
            try
            {
                return Convert.ToInt64(DataAccess.Scalar(
                    "insert into \"ExceptionLog\" (\"CommunicationLogId\", \"ExceptionType\", \"Message\", \"StackTrace\", \"LogDate\")"
                    + " values (@communicationLogId, @type, @message, @stackTrace, now()) returning \"Id\"",
                    new { communicationLogId = communicationLogId > 0 ? (object)communicationLogId : null, type = ex.GetType().FullName, message = ex.Message, stackTrace = ex.ToString() }));
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
