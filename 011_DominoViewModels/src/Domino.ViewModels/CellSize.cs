/*
 * Numbered size entry whose constructor sets the same "150px" the DefaultValue attribute declares.
 */
using System.ComponentModel;

namespace Domino.ViewModels
{
    public class CellSize
    {
        public CellSize()
        {
            Size = "150px";
        }
        public int Id { get; set; }
        [DefaultValue("150px")]
        public string Size { get; set; }
    }
}
