namespace Domino.CommonResource.Contracts
{
    // The properties of a dynamic document (DynamicDocument.DocumentProperties); each document type has its own
    public interface IDocumentProperties
    {
    }
}
