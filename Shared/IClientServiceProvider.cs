namespace Shared
{
    /// <summary>
    /// ClientServiceProvider
    /// </summary>
    public interface IClientServiceProvider
    {
        /// <summary>Provides the service provider</summary>
        /// <returns>The service provider instance</returns>
        object ServiceProvider();

        /// <summary>
        /// GetParent
        /// </summary>
        /// <returns>Parent object</returns>
        IServiceInteractions GetParent();
    }
}
