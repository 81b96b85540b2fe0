using Domino.CommonResource.Enums;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// Used while getting list of different type of entities in system
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpGetListOfEntitiesInput : SpPeriodIdInput
    {
        /// <summary>
        /// Both lists start empty rather than null. CodeList is the code-based alternative to
        /// IdList. ParentId stays zero unless a child is given by code.
        /// </summary>
        public SpGetListOfEntitiesInput() : base()
        {
            IdList = new List<DbIdListModel>();
            CodeList = new List<DbTextListModel>();
        }

        /// <summary>
        /// models with id field needed to be loaded
        /// </summary>
        public List<DbIdListModel> IdList { get; set; }

        /// <summary>
        /// the entity type need to be loaded
        /// </summary>
        public EntityType EntityType { get; set; }

        /// <summary>
        /// node codes alternative to IdList
        /// </summary>
        public List<DbTextListModel> CodeList { get; set; }

        /// <summary>
        /// selected parent node id, used when having child as a code
        /// </summary>
        public int ParentId { get; set; }
    }
}
