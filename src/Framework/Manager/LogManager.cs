/*
 * Writes diagnostics to the database. Exceptions go synchronously into ExceptionLog and return the
 * new row id. Exchanged messages are written on a background task into CommunicationMessage. Both
 * swallow their own failures: a failed exception insert yields 0, and a failed message insert is
 * itself logged as an exception.
 */
using SOLRANEX.DBHelper;
using System;
using System.Threading.Tasks;

namespace Framework.Manager
{
    public static class LogManager
    {
        /// <summary>Stores the exception against the communication log; the id returned is the
        /// error ticket that callers are shown.</summary>
        public static long LogException(Exception ex, long communicationLogId = 0, string note = null)
        {
            try
            {
                // A communication log id of 0 or less is stored as NULL. A note is prefixed as
                // "note: message". The full ToString, with inner exceptions, goes into StackTrace.
                return Convert.ToInt64(DataAccess.Scalar(
                    "insert into \"ExceptionLog\" (\"CommunicationLogId\", \"ExceptionType\", \"Message\", \"StackTrace\", \"LogDate\")"
                    + " values (@communicationLogId, @type, @message, @stackTrace, now()) returning \"Id\"",
                    new { communicationLogId = communicationLogId > 0 ? (object)communicationLogId : null, type = ex.GetType().FullName, message = note == null ? ex.Message : note + ": " + ex.Message, stackTrace = ex.ToString() }));
            }
            catch (Exception)
            {
                // 0 means no ticket exists. The login flow then shows the error text without a
                // ticket number.
                return 0;
            }
        }

        /// <summary>Stores, in the background, a message exchanged during the call of the given communication log.</summary>
        public static void LogCommunicationMessageAsync(string message, string response = null, string reference1 = null, string reference2 = null,
            long commRefId = 0, int? payData3 = null, int? payData4 = null, int? payData5 = null, int? payData6 = null, long payData7 = 0,
            string methodName = null, long commLogDBRefId = 0, long? trxnRefNumber = null, long communicationLogId = 0)
        {
            Task.Run(() =>
            {
                try
                {
                    // The log id is chosen by priority: commLogDBRefId if positive, else
                    // communicationLogId if positive, else trxnRefNumber, which may be null.
                    DataAccess.Execute("insert into \"CommunicationMessage\" (\"CommunicationLogId\", \"Message\", \"Response\", \"MethodName\", \"LogDate\")"
                        + " values (@commLogId, @message, @response, @methodName, now())",
                        new { commLogId = commLogDBRefId > 0 ? commLogDBRefId : communicationLogId > 0 ? communicationLogId : trxnRefNumber, message, response, methodName });
                }
                catch (Exception ex)
                {
                    LogException(ex, commLogDBRefId);
                }
            });
        }
    }
}
