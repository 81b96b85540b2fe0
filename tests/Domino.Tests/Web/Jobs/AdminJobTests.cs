/*
 * Exercises the admin housekeeping endpoints of api/dominoendpoint through a JobSite, whose
 * relational double (Db) and MongoDB double (Mongo) are seeded before each call and inspected
 * afterwards. Each test opens its own site in a using block. Where an endpoint checks permissions,
 * the test signs in with just the one it needs. It then posts and asserts on the stored entities
 * or on the HTTP status. The formula test runs two jobs one after the other on the same auto item,
 * so resetownershipformulas is checked against the value that reformatformulas left behind.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.DataLayer.Constants;
using Domino.DataLayer.ProcedureInputs;
using Domino.DomainClasses;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.ViewModels;
using Xunit;

namespace Domino.Tests.Web.Jobs
{
    /// <summary>J28: admin housekeeping (api/dominoendpoint/removetokens signs every user out; reformatformulas, resetownershipformulas).</summary>
    [Collection("TestSite")]
    public class AdminJobTests
    {
        [Fact]
        public void RemovingTokensSignsEveryoneOut()
        {
            using (var site = new JobSite())
            {
                // The seeded token belongs to another user (u2), so the empty set asserted below
                // shows the job removes tokens beyond the caller's own.
                site.Db.Seed(new UserToken { UserName = "other", UserId = "u2", Value = "t" });
                site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, new TokenCompanyInfo { Id = 1, CompanyType = CompanyType.Group }, null, PermissionType.PutSystemSettings);

                var r = site.Post("api/dominoendpoint/removetokens", null);
                Assert.Equal(HttpStatusCode.OK, r.StatusCode);
                Assert.Empty(site.Db.Set<UserToken>());

                // The second post is made after every token was removed. It is refused, and the
                // cast shows the status is the custom Unauthorized code, not the plain 401 that a
                // caller who never signed in gets in the test below.
                var again = site.Post("api/dominoendpoint/removetokens", null);
                Assert.Equal(CustomHttpStatusCodes.Unauthorized, (CustomHttpStatusCodes)again.StatusCode);
            }
        }

        [Fact]
        public void ReformattingFormulasWrapsEachReferenceOnce()
        {
            using (var site = new JobSite())
            {
                // The expected result doubles every bracket and quote, so [12]+[12]-'7' becomes
                // [[12]]+[[12]]-''7''.
                var node = new NodeValue { Id = 1, TreeId = 3, Formula = "[12]+[12]-'7'" };
                site.Db.Seed(node);
                // Auto-item phrases are wrapped in braces instead, bare constants included: [12]*2
                // becomes [{12}]*{2}, and OwnerShare[12] becomes OwnerShare[{12}].
                var autoItem = new Domino.DomainClasses.DomainClasses.AdjustmentAutoItem { AdjustmentItemId = 1, BaseFormula = "[12]*2", LeftSidePhrase = "OwnerShare[12]" };
                site.Db.Seed(new AdjustmentItem { Id = 1, AdjustmentAutoItem = autoItem });
                // The computational document goes into the Document collection of reference period
                // 5, tagged with period 7, the period whose ReferencePeriod is 5.
                site.Db.Seed(new Period { Id = 7, ReferencePeriod = 5 });
                site.Mongo.Set<DynamicDocument>("Document", 5).InsertOne(new DynamicDocument { PeriodId = 7, DynamicDocumentType = DynamicDocumentType.Computational,
                    DocumentProperties = new ComputationalDocumentProperties { SourceFieldFormulas = new List<ComputeFieldFormula> { new ComputeFieldFormula { FieldOrder = 3, ComputeType = ComputeType.Formula, Value = "[1]+[1]*[2]" } } } });

                var r = site.Post("api/dominoendpoint/reformatformulas", null);

                // The response body serves as the failure message, so a server error shows its
                // cause.
                Assert.True(r.StatusCode == HttpStatusCode.OK, r.Content?.ReadAsStringAsync().Result);
                // The asserts read the seeded objects themselves, and the job's edits reach them.
                Assert.Equal("[[12]]+[[12]]-''7''", node.Formula);
                Assert.Equal("[[1]]+[[1]]*[[2]]", site.Mongo.Documents("Document", 5).Single()["DocumentProperties"]["SourceFieldFormulas"][0]["Value"].AsString);
                Assert.Equal("[{12}]*{2}", autoItem.BaseFormula);
                Assert.Equal("OwnerShare[{12}]", autoItem.LeftSidePhrase);

                // On the braced phrase, resetownershipformulas produces the whole phrase in
                // braces, {OwnerShare[12]}.
                Assert.Equal(HttpStatusCode.OK, site.Post("api/dominoendpoint/resetownershipformulas", null).StatusCode);
                Assert.Equal("{OwnerShare[12]}", autoItem.LeftSidePhrase);
            }
        }

        [Fact]
        public void RemovingTokensNeedsASignedInUser()
        {
            using (var site = new JobSite())
            {
                site.Db.Seed(new UserToken { UserName = "other", UserId = "u2", Value = "t" });
                var r = site.Post("api/dominoendpoint/removetokens", null);
                Assert.Equal(HttpStatusCode.Unauthorized, r.StatusCode);
                // The seeded token is still there, so the refusal comes before any deletion.
                Assert.Single(site.Db.Set<UserToken>());
            }
        }

        [Fact]
        public void CreatingTheAdminUserOpensOneAccountThatSignsInWithThePasswordOfTheSettings()
        {
            using (var site = new JobSite())
            {
                site.Db.Seed(new CompanyBasic { Id = 1, IsRoot = true, Name = "Holding", CompanyType = CompanyType.Group });
                site.Db.Seed(new Company { Id = 1, PeriodId = 5, StateType = StateType.Active });
                site.Db.Seed(new Period { Id = 5, ReferencePeriod = 5, CreatedByCategoryId = 1, StateType = StateType.Active });
                // Stubs the entity-list procedure so it returns one company view for each
                // requested id.
                site.Db.OnProcedure(SqlStoreProcedures.SpGetListOfEntities, input => ((SpGetListOfEntitiesInput)input).IdList.Select(c => new CompanyViewModel { Id = c.Id, Name = "Holding" }));

                // The endpoint is posted twice without any sign-in. Both calls succeed, and the
                // single user asserted below shows that repeating the call adds no second account.
                Assert.Equal(HttpStatusCode.OK, site.Post("api/dominoendpoint/createadminuser", null).StatusCode);
                Assert.Equal(HttpStatusCode.OK, site.Post("api/dominoendpoint/createadminuser", null).StatusCode);

                var admin = Assert.Single(site.Db.Set<User>());
                // Signs in through AccountController using the AdminPassword app setting. The test
                // accepts a JsonNetResult as a successful login.
                var login = site.Mvc<Domino.Web.Controllers.AccountController>().GetToken(new LoginViewModel { UserName = admin.UserName, Password = ConfigurationManager.AppSettings["AdminPassword"] });
                Assert.IsType<Domino.Utility.CustomActionResults.JsonNetResult>(login);
            }
        }
    }
}
