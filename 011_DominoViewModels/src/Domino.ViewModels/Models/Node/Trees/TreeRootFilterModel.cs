/*
 * Filters tree roots by lists of value, assignment and tree types, plus company, period and a
 * just-inherited flag; the constructor starts the three lists empty.
 */
using System.Collections.Generic;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels;

public class TreeRootFilterModel
{
    public TreeRootFilterModel()
    {
        ValueTypes = new List<ValueType>();
        AssignmentTypes = new List<AssignmentType>();
        TreeTypes = new List<TreeType>();
    }

    public List<ValueType> ValueTypes { get; set; }
    public List<AssignmentType> AssignmentTypes { get; set; }
    public List<TreeType> TreeTypes { get; set; }
    public int CompanyId { get; set; }
    public int PeriodId { get; set; }
    public bool JustInherited { get; set; }
}
