/*
 * Folder select item whose Priority is left out of Newtonsoft.Json output.
 */
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class FolderSelectItem : SelectItem
    {
        [JsonIgnore]
        public int Priority { get; set; }
    }
}
