namespace Framework.Definitions
{
    /// <summary>
    /// The outcome of an internal operation; Success and Yes name the same value. Yes comes first so that
    /// ToString() gives "Success" under Mono.
    /// </summary>
    public enum SuccessEnum
    {
        Yes = 0,
        Success = 0,
        Failure = 1,
        Fail = 1
    }
}
