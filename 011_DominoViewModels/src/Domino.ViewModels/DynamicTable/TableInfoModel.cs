/*
 * Holds a table's code and name and a FieldInfoModel entry for each of its columns. It carries
 * data only and has no behavior.
 */
using System.Collections.Generic;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.CommonResource.Patterns;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;

namespace Domino.ViewModels
{
    public class TableInfoModel
    {
        public int Code { get; set; }
        public string Name { get; set; }
        public List<FieldInfoModel> Fields { get; set; }
    }
}
