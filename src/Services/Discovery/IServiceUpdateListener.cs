/*
 * A listener identifies itself by ServiceName and handles a ServiceUpdate asynchronously.
 */
using CYVITIX.Service.Base.Models.Discovery;

namespace CYVITIX.Service.Base.Services.Discovery;

public interface IServiceUpdateListener
{
    string ServiceName { get; }

    Task ServiceUpdateAsync(ServiceUpdate serviceUpdate);
}
