/*
 * Exception type for an invalid schema table property, carrying a message and optional inner
 * exception.
 */
namespace CYVITIX.Service.Base.Exceptions;

[Serializable]
public class SchemaTablePropertyException : Exception
{
    public SchemaTablePropertyException(string message) : base(message)
    {
    }

    public SchemaTablePropertyException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
