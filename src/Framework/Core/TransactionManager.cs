namespace Framework.Core
{
    public static class TransactionManager
    {
        /// <summary>What the merchant is settled of a transaction (minor units): its amount, tip and fee less the acquirer's fees and the discount.</summary>
        public static decimal CalcNetSettlement(int txnTypeId, decimal amount, decimal tipAmount, decimal feeAmount, decimal acquirerFees, decimal mdrValue, int bankId)
        {
            return amount + tipAmount + feeAmount - acquirerFees - mdrValue;
        }
    }
}
