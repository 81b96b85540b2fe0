using System.Collections.Generic;
using Domino.CommonResource.Enums;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// Provides Import-Export functionality for Adjustment items
    /// it serializes Adjustment and Balancesheet items
    /// partially serialize the Node Formulas
    /// hold namings for Nodes Ids that are used in Formulas
    /// after deserialization will check the rows that need to be updated and update them
    /// </summary>
    public interface IBackupService
    {
        /// <summary>
        /// Exports the specified Data with needed information about where this Data belongs to
        /// </summary>
        /// <param name="currentData">Needed info to determine which Company and Period Data belongs to </param>
        /// <param name="dataSource">Determines where Serialized Data will be imported to (Balancesheet or adjustment)</param>
        /// <param name="dataList">Data to serialize</param>
        /// <returns>Serialized Data</returns>
        string Export<T>(MiniTokenData currentData, ControllerName dataSource, List<T> dataList)
            where T : class;

        /// <summary>
        /// Imports the specified serialized Data
        /// </summary>
        /// <param name="model">The model consists of serialized Data</param>
        /// <returns>serialized Data that has imported to the database as Entity</returns>
        DataBackupModel<T> Import<T>(UploadFileModel model) where T : class;
    }
}
