namespace Domino.ViewModels
{
    public class SpCompanyNodeUpdate
    {
        public int NodeId { get; set; }
        public int SheetId { get; set; }
    }
}
