// Stand-in for the document packages whose namespaces the library imports, which no registry
// here serves: only the types and members this library uses.
namespace cyvitix.services.core.Documents
{
    public interface IDocument
    {
    }
}

namespace cyvitix.documents.Enums
{
    public enum CustomFieldType
    {
        Boolean,
        Number,
        DateTime,
        PickList,
        Text
    }
}

namespace cyvitix.documents.Models.CustomFields
{
    using cyvitix.documents.Enums;
    using cyvitix.services.core.Documents;

    public class CustomFieldsDefinition
    {
        /// <summary>Field lists keyed by document type name.</summary>
        public Dictionary<string, List<CustomField>> CustomFields { get; set; } = new();
    }

    public class CustomField
    {
        public string RemoteId { get; set; } = string.Empty;
        public bool IsReadOnly { get; set; }
        public bool IsNullable { get; set; }
        public CustomFieldType CustomFieldType { get; set; }
        public int? FieldLength { get; set; }
        public int? FieldDecimalLength { get; set; }
        public List<PickListValue> PickListValues { get; set; } = new();
    }

    public class PickListValue
    {
        public string Value { get; set; } = string.Empty;
    }

    public class Contact : IDocument
    {
        public string ContactType { get; set; } = string.Empty;
    }
}
