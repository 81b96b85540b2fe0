namespace Domino.ViewModels.Contracts
{
    /// <summary>
    /// A model whose decimal Debtor/Creditor amounts ViewModelsExtension.ApplyAmountType rescales.
    /// </summary>
    public interface IAmountHolder
    {
    }
}
