namespace Domino.ViewModels
{
    /// <summary>
    /// The properties of a data connection (SqlConnectionProperties, ModuleConnectionProperties).
    /// </summary>
    public interface IConnectionProperties
    {
    }
}
