/*
 * Links a tree id to a sheet by the sheet's id and name.
 */
namespace Domino.ViewModels
{
    public class MappedFileModel
    {
        public int TreeId { get; set; }
        public int SheetId { get; set; }
        public string SheetName { get; set; }
    }
}
