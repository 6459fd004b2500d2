namespace Framework.Core
{
    /// <summary>The former name of the middleware server that holds the bank and host factories.</summary>
    public static class FactoryManager
    {
        public static MWServer Instance
        {
            get { return MWServer.Instance; }
        }
    }
}
