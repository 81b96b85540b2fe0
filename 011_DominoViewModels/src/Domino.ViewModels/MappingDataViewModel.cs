/*
 * A row of mapping data: a node id with its code and name.
 */
namespace Domino.ViewModels
{
    public class MappingDataViewModel
    {
        public int NodeId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }

    }
}
