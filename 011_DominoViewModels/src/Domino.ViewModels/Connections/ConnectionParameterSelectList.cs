/*
 * Pairs a parameter key with the select items offered for it.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class ConnectionParameterSelectList
    {
        
        public string Key { get; set; }

        public List<SelectItem> SelectList { get; set; }
    }
}
