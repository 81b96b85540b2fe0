/*
 * Period copy input with a user id and a list of DbConnectionModel folders.
 */
namespace Domino.DataLayer.ProcedureInputs.CommonInputs
{
    using System.Collections.Generic;

    using Domino.DataLayer.SqlUserDefinedDataTypes;

    public class SpPeriodCopyUserIdFoldersInput : SpPeriodCopyUserIdInput
    {
        public SpPeriodCopyUserIdFoldersInput()
        {
            // Initialised empty, so the list is never null after construction.
            this.Folders = new List<DbConnectionModel>();
        }

        public List<DbConnectionModel> Folders { get; set; }
    }
}
