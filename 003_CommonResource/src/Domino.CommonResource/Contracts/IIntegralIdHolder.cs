namespace Domino.CommonResource.Contracts
{
    /// <summary>
    /// Settable, so code holding only this interface can assign the Id as well as read it.
    /// </summary>
    public interface IIntegralIdHolder
    {
        int Id { get; set; }
    }
}
