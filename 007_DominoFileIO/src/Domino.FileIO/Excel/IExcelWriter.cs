/*
 * Declares the Excel export operations, each returning a ReturnModel<string>. The sources are a
 * request model, raw bytes with a file name, table templates with three flags and an amount type,
 * worksheet models with a sheet name, or three node usage lists for a consolidation report.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels;
using Domino.ViewModels.Contracts;
using System.Collections.Generic;

namespace Domino.FileIO.Excel
{
    public interface IExcelWriter
    {
        ReturnModel<string> GenerateExcel(IExcelRequest model);

        ReturnModel<string> GenerateExcel(byte[] binaryData, string fileName);

        ReturnModel<string> GenerateTableTemplateExcel(List<TableTemplateDataViewModel> models,
                                                       string fileName,
                                                       bool beCalculated,
                                                       bool hyperLink,
                                                       bool applyHidden,
                                                       AmountType amountType);

        ReturnModel<string> GenerateComplexWorksheetExcel(CategorizedWorksheetModel model, string sheetName);

        ReturnModel<string> GenerateWorksheetExcel(WorksheetPageModel model, string sheetName);

        ReturnModel<string> ConsolidateNodesReport(List<ConsolidateNodeUsage> allUsages,
            List<ConsolidateCompanyUsageReport> groupedUsages, List<ConsolidateNodeUsage> settingUsages, string fileName);
    }
}
