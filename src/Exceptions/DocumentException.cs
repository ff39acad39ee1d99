/*
 * Exception types that carry the failing document or its ID with the error: one for a lookup that
 * found no document, and one each for failed deletes and updates that hold the document itself.
 */
using cyvitix.services.core.Documents;

namespace CYVITIX.Service.Base.Exceptions
{
    [Serializable]
    public class DocumentNotFoundException : Exception
    {
        public string DocumentId { get; }

        /// <summary>
        /// The ID appears both in the message text and in DocumentId, so handlers can read it
        /// without parsing the message.
        /// </summary>
        public DocumentNotFoundException(string documentId) : base($"Document with ID: {documentId} not found")
        {
            DocumentId = documentId;
        }
    }

    [Serializable]
    public class DocumentDeleteException : Exception
    {
        /// <summary>
        /// With no message argument, the base Exception supplies its default message.
        /// </summary>
        public DocumentDeleteException(IDocument document)
        {
            Document = document;
        }

        public DocumentDeleteException(IDocument document, string message) : base(message)
        {
            Document = document;
        }
        
        public IDocument? Document { get; set; }
    }

    [Serializable]
    public class DocumentUpdateException : Exception
    {
        public DocumentUpdateException(IDocument document)
        {
            Document = document;
        }

        public DocumentUpdateException(IDocument document, string message) : base(message)
        {
            Document = document;
        }

        public IDocument? Document { get; set; }
    }
}
