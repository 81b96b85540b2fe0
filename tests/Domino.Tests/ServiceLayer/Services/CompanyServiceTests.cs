/*
 * Tests ICompanyService.FilterBy over the company hierarchy returned by SpGetHierarchy, which the
 * in-memory unit of work answers with a fixed list. The constructor seeds the group and one
 * subsidiary as CompanyBasic rows, plus their Company rows for period 5, for the parts of the
 * filter that read the database. The search is expected to ignore case and to match on both name
 * and description. The procedure must receive the active company and the reference period.
 */
using System;
using System.Linq;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Constants;
using Domino.DataLayer.ProcedureInputs;
using Domino.DomainClasses;
using Domino.ServiceLayer;
using Domino.ViewModels;
using Xunit;

namespace Domino.Tests.ServiceLayer.Services
{
    [Collection("TestSite")]
    public class CompanyServiceTests : IDisposable
    {
        private readonly AppServices app = new AppServices();
        private readonly ICompanyService companies;

        public CompanyServiceTests()
        {
            companies = app.Get<ICompanyService>();
            // Period 5 is the ReferencePeriod that both filters below use.
            app.Db.Seed(new CompanyBasic { Id = 1, Name = "Holding", CompanyType = CompanyType.Group, CreatedByPeriodId = 5 },
                new CompanyBasic { Id = 2, Name = "Alpha Steel", CompanyType = CompanyType.Subsidiary, CreatedByPeriodId = 5 });
            // The per-period rows carry AliasName, which the group filter reports as the company's
            // name.
            app.Db.Seed(new Company { Id = 1, PeriodId = 5, AliasName = "HLD" }, new Company { Id = 2, PeriodId = 5, AliasName = "ALS" });
        }

        public void Dispose() => app.Dispose();

        [Fact]
        public void FilterBySearchesTheActiveCompanyAndItsDescendants()
        {
            // the hierarchy procedure answers with the company itself and its descendants
            app.Db.OnProcedure(SqlStoreProcedures.SpGetHierarchy, input => new[]
            {
                new CompanyViewModel { Id = 1, Name = "Holding" },
                new CompanyViewModel { Id = 2, Name = "Alpha Steel", ParentId = 1, CompanyType = CompanyType.Subsidiary },
                new CompanyViewModel { Id = 3, Name = "Beta", Description = "steel works", ParentId = 2, CompanyType = CompanyType.Subsidiary },
                new CompanyViewModel { Id = 4, Name = "Gamma", ParentId = 1, CompanyType = CompanyType.Subsidiary }
            });

            // SearchKey differs in case from the stored text. Alpha Steel matches on its name and
            // Beta only on its description; Holding and Gamma do not match.
            var page = companies.FilterBy(new CompanyFilterModel { ActiveCompanyId = 1, ReferencePeriod = 5, SearchKey = "STEEL", PageNumber = 1, PageSize = 10, SortProperty = "Name" });

            // Two of the four companies match, and they are listed in Name order.
            Assert.Equal(2, page.Total);
            Assert.Equal(new[] { "Alpha Steel", "Beta" }, page.List.Select(c => c.Name));
            // CallsOf records each procedure call. Item2 is the input object that was passed, cast
            // here to that procedure's input type.
            var input = (SpGetHierarchyInput)app.Db.CallsOf(SqlStoreProcedures.SpGetHierarchy).Single().Item2;
            // The procedure gets the active company as Id and the reference period as PeriodId.
            Assert.Equal(new[] { 1, 5 }, new[] { input.Id, input.PeriodId });

            // This call has no SearchKey and no PageNumber; filtering by the Group type leaves
            // only the holding company.
            var groups = companies.FilterBy(new CompanyFilterModel { ActiveCompanyId = 1, ReferencePeriod = 5, CompanyType = CompanyType.Group, PageSize = 10, SortProperty = "Name" });
            // the active company itself is read from its row in the period, under the name it carries there (AliasName)
            Assert.Equal("HLD", groups.List.Single().Name);
        }
    }
}
