namespace Domino.ViewModels
{
    public class SpGroupNodeUpdate
    {
        public int NodeId { get; set; }
        public int CompanyId { get; set; }

    }
}
