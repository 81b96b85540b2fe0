/*
 * Feeds a two-line CSV trial balance to IBalanceSheetService.ReadBalanceData and checks which
 * error, if any, each second line causes. The fixed first line debits 100. Only a second line with
 * a new alphanumeric code, four columns and a credit of exactly 100 balances the file.
 */
using System;
using System.Linq;
using System.Text;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.ServiceLayer;
using Xunit;

namespace Domino.Tests.ServiceLayer.Services
{
    [Collection("TestSite")]
    public class BalanceSheetImportTests : IDisposable
    {
        private readonly AppServices app = new AppServices();

        public void Dispose() => app.Dispose();

        // the import accepts a CSV whose content starts as the known trial-balance exports do ("1F10")
        private const string Header = "1F10,Cash,100,0\n";

        [Theory]
        [InlineData("2001,Bank,0,100", null)]
        [InlineData("1F10,Cash again,0,100", ErrorCodes.FileHasRepeatedCode)]
        [InlineData("20-01,Bank,0,100", ErrorCodes.FileHasNonAlphanumericCharacter)]
        [InlineData("2001,Bank,0,x", ErrorCodes.FileCreditorOrDebtorHasAlphabet)]
        [InlineData("2001,Bank,0,90", ErrorCodes.FileTotalsAreNotEqual)]
        [InlineData("2001,Bank,0", ErrorCodes.FileColumnsNotComplete)]
        public void CsvTrialBalanceIsCheckedLineByLineAndMustBalance(string secondLine, string error)
        {
            // The header ends in a newline, so the second line is read as its own record. Both
            // lines travel as one UTF-8 byte buffer.
            var content = app.Get<IBalanceSheetService>().ReadBalanceData(Encoding.UTF8.GetBytes(Header + secondLine), FileType.Csv, CurrencyType.Rial);

            // An error code that is missing or empty counts as success. A valid file may therefore
            // return either no ErrorMessage or one without a code.
            Assert.Equal(error, string.IsNullOrEmpty(content.ErrorMessage?.Code) ? null : content.ErrorMessage.Code);
            if (error == null)
            {
                // On success, the codes come back in file order and TotalDebtor equals the
                // header's 100.
                Assert.Equal(new[] { "1F10", "2001" }, content.BalanceData.Select(b => b.Code));
                Assert.Equal(100, content.TotalDebtor);
            }
        }
    }
}
