namespace Domino.DataLayer.Contracts
{
    /// <summary>
    /// Marker of the stored-procedure input classes: their properties fill the parameters of a procedure profile
    /// </summary>
    public interface IProcedureInputConvertible
    {
    }
}
