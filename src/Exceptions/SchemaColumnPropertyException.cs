/*
 * Exception type for an invalid schema column property, carrying a message and optional inner
 * exception.
 */
namespace CYVITIX.Service.Base.Exceptions;

[Serializable]
public class SchemaColumnPropertyException : Exception
{
    public SchemaColumnPropertyException(string message) : base(message)
    {
    }

    public SchemaColumnPropertyException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
