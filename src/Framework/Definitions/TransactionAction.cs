namespace Framework.Definitions.Action
{
    /// <summary>Whether the merchant sent the money of a transaction (a refund) or received it.</summary>
    public enum TransactionAction
    {
        Receive = 1,
        Send = 2
    }
}
