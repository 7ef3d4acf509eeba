namespace Shared
{
    /// <summary>
    /// Interface for creating loggers
    /// </summary>
    public interface IVelririxLogFactory
    {
        /// <summary>
        /// T is inferred from obj, so Create(this) needs no explicit type argument.
        /// </summary>
        IVelririxLogger Create<T>(T obj);
    }
}
