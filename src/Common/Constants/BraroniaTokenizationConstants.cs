namespace Common.Constants
{
    /// <summary>The controllers of the Braronia tokenization service; a call is posted to {BraroniaTokenizationUrl}/{controller}/{action}.</summary>
    public enum BraroniaTokenizationCommunicatorControllers
    {
        Token
    }

    public enum BraroniaTokenizationCommunicatorActions
    {
        CreateUserPaymentSession,
        GetAllCards
    }
}
