/*
 * Describes a tree for adjustments: its id, name, code, value type, cash-flow flag and a list of
 * file ids.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;
namespace Domino.ViewModels
{
    public class AdjustmentTreeModel:TreeTypeModel
    {
        #region Constructors
        /// <summary>
        /// Files starts as an empty list, so file ids can be added without a null check.
        /// </summary>
        public AdjustmentTreeModel()
        {
            Files = new List<int>();
        }
        #endregion
        #region Properties
        public int Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public ValueType ValueType { get; set; }

        public bool CashFlow { get; set; }

        //Files Ids List
        public List<int> Files { get; set; }
        #endregion
    }
}
