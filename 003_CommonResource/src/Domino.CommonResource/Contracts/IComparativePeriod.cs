/*
 * Pairs a period Id with its Order among comparative periods.
 */
namespace Domino.CommonResource.Contracts
{
    public interface IComparativePeriod
    {
        int Order { get; set; }
        int Id { get; set; }
    }
}
