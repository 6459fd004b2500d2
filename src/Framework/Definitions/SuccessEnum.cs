namespace Framework.Definitions
{
    /// <summary>The outcome of an internal operation; Success and Yes name the same value.</summary>
    public enum SuccessEnum
    {
        Success = 0,
        Yes = 0,
        Fail = 1
    }
}
