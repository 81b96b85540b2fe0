/*
 * Declares the Excel import operations. Templates and node values are read from byte arrays,
 * balance sheets from a stream, table schemes from an upload model, and XBRL concepts with no file
 * argument. Errors come back three ways: as the return value, as a tuple item, or through an out
 * parameter. The ValueType alias picks the project enum over System.ValueType.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using ValueType = Domino.CommonResource.Enums.ValueType;

namespace Domino.FileIO.Excel
{
    public interface IExcelReader
    {
        ErrorMessage ImportReportTemplate(byte[] file, FileType fileType, TableTemplateData data);

        Tuple<List<BalanceDataTemp>, ErrorMessage> ImportBalanceSheetFromExcel(Stream fileStream, FileType fileType);

        List<NodeExcelRow> ImportNodeValues(byte[] file, FileType fileType, ValueType treeValueType, out ErrorMessage error);

        TableViewModel ImportDynamicTableScheme(UploadFileModel model, out ErrorMessage error);

        List<XbrlConcept> ReadXbrlConcepts(out ErrorMessage error);
    }
}
