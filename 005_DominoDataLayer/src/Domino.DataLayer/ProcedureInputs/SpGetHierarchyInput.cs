/*
 * Selects a hierarchy search by entity, id and hierarchy type on top of SpPeriodIdInput, with no
 * constructor logic.
 */
using Domino.CommonResource.Enums;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// Used while searching hierarchy structures
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpGetHierarchyInput : SpPeriodIdInput
    {
        public HierarchyEntity Entity { get; set; }
        /// <summary>
        /// Id is a bare int and is 0 when unset.
        /// </summary>
        public int Id { get; set; }
        public HierarchyType Type { get; set; }
    }
}
