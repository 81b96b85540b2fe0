/*
 * A group of filter items joined by one logical operator.
 */
using System.Collections.Generic;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class FilterCollection
    {
        public List<FilterItem> Filters {get; set; }
        public LogicalOpertaor LogicalOperator { get; set; }
    }
}
