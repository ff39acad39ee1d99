using CYVITIX.Service.Base.Models.Discovery;

namespace CYVITIX.Service.Base.Services.Discovery
{
    /// <summary>
    /// Service Provider interface
    /// </summary>
    public interface IServiceProvider<T> where T: class, IServiceContract
    {
        /// <summary>
        /// Registers the service.
        /// </summary>
        /// <param name="unregisterOnExit">if set to <c>true</c> [unregister on exit].</param>
        /// <param name="ignoreErrors">if set to <c>true</c> [ignore errors].</param>
        void Register(bool unregisterOnExit = false, bool ignoreErrors = false);
    }
}
