/*
 * Holds one fallback error text for callers.
 */
namespace Common.Constants.Resources
{
    /// <summary>General error texts.</summary>
    public static class ErrorMessages
    {
        public const string ErrorOccured = "An error occurred, please try again";
    }
}
