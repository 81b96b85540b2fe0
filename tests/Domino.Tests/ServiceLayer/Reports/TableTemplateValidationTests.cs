/*
 * Checks that ReportGeneratorService refuses a table template in which two cells share one
 * address. The test calls the service's Excel-data validation directly with a model built in code,
 * so no workbook is read.
 */
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Constants;
using Domino.ServiceLayer;
using Domino.ViewModels;
using Domino.Tests.ServiceLayer.Services;
using Xunit;

namespace Domino.Tests.ServiceLayer.Reports
{
    /// <summary>ReportGeneratorService's template validation (ValidateTableTemplate) as reached by an uploaded Excel template.</summary>
    [Collection("TestSite")]
    public class TableTemplateValidationTests
    {
        [Fact]
        public void TwoCellsAtOneAddressAreRefused()
        {
            var service = new AppServices().Get<IReportGeneratorService>();
            // The row has two cells with the same address A1 but different Col values, so only the
            // address check can object to them.
            var model = new TableTemplateDataViewModel
            {
                Id = 1,
                Name = "جدول",
                Rows = 1,
                Cols = 2,
                ReportRows = new List<TableTemplateRowViewModel>
                {
                    new TableTemplateRowViewModel { RowNumber = 1, RowCells = new List<TableTemplateCellViewModel>
                    {
                        new TableTemplateCellViewModel { Row = 1, Col = 1, Address = "A1", Text = "a", ColSpan = 1, RowSpan = 1 },
                        new TableTemplateCellViewModel { Row = 1, Col = 2, Address = "A1", Text = "b", ColSpan = 1, RowSpan = 1 }
                    } }
                }
            };

            // The cast reaches ValidateExcelData on the concrete class. Because Single() is
            // applied to the errors below, the duplicate address must be the only error the other
            // arguments allow.
            var response = ((ReportGeneratorService)service).ValidateExcelData(model, 1, 1, 1, new Dictionary<int, List<NodeViewModel>>(), new List<ComparativePeriod>());

            Assert.Equal(ErrorCodes.DuplicateCellAddressFound, response.Errors.Single().Code);
            // The error's only key-value pair carries the repeated address.
            Assert.Equal("A1", response.Errors.Single().KeyValues.Single().Value);
        }
    }
}
