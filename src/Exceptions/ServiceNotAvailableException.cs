namespace CYVITIX.Service.Base.Exceptions;

/// <summary>
/// Special exception to throw if for example an injected implementation
/// of something many depend on is not avaliable
///
/// It probably signals that we haven't wired it up correctly in our DI setup
/// </summary>
[Serializable]
public class ServiceNotAvailableException : Exception
{
    /// <summary>
    /// ServiceName keeps the raw name, so handlers can read it without parsing Message.
    /// </summary>
    public ServiceNotAvailableException(string serviceName)
        : base($"A suitable service provider for {serviceName} is not avaliable")
    {
        ServiceName = serviceName;
    }

    public string ServiceName { get; }
}
