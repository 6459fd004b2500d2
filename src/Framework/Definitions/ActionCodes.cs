namespace Framework.Definitions.Transform
{
    /// <summary>The action code a host answers, as a transaction response code.</summary>
    public enum ActionCodes
    {
        Success = 0
    }
}
