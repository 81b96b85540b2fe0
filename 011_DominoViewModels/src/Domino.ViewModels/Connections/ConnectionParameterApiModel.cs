/*
 * API form of a connection parameter: its key, a single default value and a collection of keyed
 * default values.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class ConnectionParameterApiModel
    {
        public ConnectionParameterApiModel()
        {
        }

        public string Key { get; set; }

        public string DefaultValue { get; set; }

        public List<KeyValuePair> DefaultValueCollection { get; set; }
    }
}
