namespace Framework.Core
{
    /// <summary>An operation that another one runs.</summary>
    public interface IBaseOperation<T, R>
    {
        R ExecuteOperation(T requestParameter);
    }
}
