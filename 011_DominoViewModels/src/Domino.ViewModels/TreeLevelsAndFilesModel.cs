/*
 * Tree with its levels, plus the select items for the affected files.
 */
using System.Collections.Generic;


namespace Domino.ViewModels
{
    public class TreeLevelsAndFilesModel : TreeWithLevelModel
    {
        public List<SelectItem> EffectedFiles { get; set; }
    }

}
