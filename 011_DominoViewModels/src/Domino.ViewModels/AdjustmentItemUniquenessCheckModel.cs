/*
 * Property uniqueness check narrowed to one adjustment by its id.
 */
namespace Domino.ViewModels
{
    public class AdjustmentItemUniquenessCheckModel: PropertyUniquenessCheckModel
    {
        public int AdjustmentId { get; set; }
    }
}
