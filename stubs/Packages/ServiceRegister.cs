// Stand-in for the ServiceRegister package, which no registry here serves. The library marks its
// singletons with this attribute; here it is only a marker, and hosts register the classes themselves.
namespace ServiceRegister;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public sealed class SingletonServiceAttribute : Attribute
{
    public SingletonServiceAttribute(bool includeInterfaces = true, bool exposeService = true)
    {
        IncludeInterfaces = includeInterfaces;
        ExposeService = exposeService;
    }

    public bool IncludeInterfaces { get; }

    public bool ExposeService { get; }
}
