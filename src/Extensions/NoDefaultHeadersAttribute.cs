namespace CYVITIX.Service.Base.Extensions;

/// <summary>
/// Marks a controller whose responses skip the default headers a host adds.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
public sealed class NoDefaultHeadersAttribute : Attribute
{
}
