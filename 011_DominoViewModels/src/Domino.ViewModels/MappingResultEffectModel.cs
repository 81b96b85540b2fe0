/*
 * Describes one tree by its name and currency type, with the files that are mapped to it and those
 * that are not.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class MappingResultEffectModel
    {
        /// <summary>
        /// Only MappedFiles is created empty; NonMappedFiles stays null until it is assigned.
        /// </summary>
        public MappingResultEffectModel()
        {
            MappedFiles = new List<int>();
        }
        public int TreeId { get; set; }
        public string Name { get; set; }
        public CurrencyType CurrencyType { get; set; }
        public List<int> MappedFiles { get; set; }
        public List<int> NonMappedFiles { get; set; }
    }
}
