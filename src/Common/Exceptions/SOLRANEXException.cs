using System;

namespace Common.Exceptions
{
    public class SOLRANEXException : Exception
    {
        public SOLRANEXException(string message) : base(message) { }
        public SOLRANEXException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>A request or system rule was broken; the message is shown to the caller.</summary>
    public class SOLRANEXSystemException : SOLRANEXException
    {
        public SOLRANEXSystemException(string message) : base(message) { }
        public SOLRANEXSystemException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>A business rule was broken; the message is shown to the caller.</summary>
    public class SOLRANEXBusinessException : SOLRANEXException
    {
        public SOLRANEXBusinessException(string message) : base(message) { }
        public SOLRANEXBusinessException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>An exception kept by an operation until its logs are saved.</summary>
    public class ExceptionDetails
    {
        public ExceptionDetails(Exception ex)
        {
            Exception = ex;
        }

        public ExceptionDetails(Exception ex, string note) : this(ex)
        {
            Note = note;
        }

        public Exception Exception { get; private set; }

        public string Note { get; private set; }
    }
}
