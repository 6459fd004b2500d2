namespace Common.Exceptions
{
    /// <summary>A host could not serve the request; the message is shown to the caller.</summary>
    public class MwServerSystemException : SOLRANEXSystemException
    {
        public MwServerSystemException(string message) : base(message) { }
    }
}
