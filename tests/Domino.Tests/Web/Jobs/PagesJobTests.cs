/*
 * Tests the help, change-log and shell-page parts of the web site against a JobSite test host.
 * Help and change-log data are JSON files written under the site's root before the API is called.
 * Shell pages are reached by calling a controller's Index action through reflection. Each test
 * builds its own JobSite in a using block, so files written and session values set last only as
 * long as that instance. The help and change-log theories compare ids joined by commas, so each
 * expected string fixes both which items come back and their order.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using Domino.CommonResource.Enums;
using Domino.ViewModels;
using Domino.Web.Controllers;
using Domino.Web.Controllers.Mvc;
using Newtonsoft.Json;
using Xunit;

namespace Domino.Tests.Web.Jobs
{
    /// <summary>J26 in-app help, J27 change log (both read their JSON from the site's disk), J29 the UI shell pages.</summary>
    [Collection("TestSite")]
    public class PagesJobTests
    {
        private static void WriteFile(JobSite site, string path, object content)
        {
            // The relative path is resolved against site.Root and its folder is created first,
            // because File.WriteAllText fails when the directory does not exist.
            path = Path.Combine(site.Root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(content));
        }

        /// <summary>
        /// No filter gives both root tips of product 2 in order "a,b". Menu Trees keeps only "a".
        /// The search "sub-step" matches child "a1" but still returns its root "a". Product 1's tip
        /// "z" must never appear, since only productId=2 is asked for.
        /// </summary>
        [Theory]
        [InlineData(null, null, "a,b")]
        [InlineData(Menu.Trees, null, "a")]
        [InlineData(null, "sub-step", "a")]
        public void HelpGivesTheTipTreesOfAPlace(Menu? menu, string searchKey, string roots)
        {
            using (var site = new JobSite())
            {
                site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "ali" }, new TokenCompanyInfo { Id = 1, CompanyType = CompanyType.Subsidiary }, null);
                WriteFile(site, "Files/Help/domino-help-product1.json", new[] { new UserTip { Id = "z", Menu = Menu.Trees, Title = "Another product's trees" } });
                WriteFile(site, "Files/Help/domino-help-product2.json", new[]
                {
                    new UserTip { Id = "a", Menu = Menu.Trees, Title = "Trees" },
                    new UserTip { Id = "a1", RootId = "a", ParentId = "a", Menu = Menu.Trees, Depth = 1, Title = "A sub-step" },
                    new UserTip { Id = "b", Menu = Menu.Reports, Title = "Reports" }
                });

                // A null menu interpolates to an empty "menu=" value; searchKey is appended only
                // when given.
                var help = site.GetFrom($"api/help/filterby?productId=2&menu={menu}" + (searchKey == null ? "" : "&searchKey=" + searchKey));
                // The response body is the failure message, so a server error shows its text.
                Assert.True(help.IsSuccessStatusCode, help.Content.ReadAsStringAsync().Result);
                var tips = JobSite.Json(help);

                Assert.Equal(roots, string.Join(",", tips.Select(t => (string)t["id"])));
                // Single throws unless exactly one returned tip has id "a", so every case must
                // return it with "a1" as its first child.
                Assert.Equal("a1", (string)tips.Single(t => (string)t["id"] == "a")["children"][0]["id"]);
            }
        }

        /// <summary>
        /// "login" matches only "Fix login" in version 1, and "nothing" matches neither version.
        /// With written false no file exists, and the endpoint must still succeed with an empty
        /// list.
        /// </summary>
        [Theory]
        [InlineData(null, "1,2")]
        [InlineData("login", "1")]
        [InlineData("nothing", "")]
        [InlineData(null, "", false)]
        public void ChangeLogListsTheVersionsWithTheSearchedChange(string searchKey, string versions, bool written = true)
        {
            using (var site = new JobSite())
            {
                if (written) WriteFile(site, "Files/ChangeLog/changelog.json", new[]
                {
                    new VersionViewModel { Id = 1, Version = "4.1", ChangeLogs = new[] { new ChangeLogViewModel { Id = 10, AppVersionId = 1, Title = "Fix login" } }.ToList() },
                    new VersionViewModel { Id = 2, Version = "4.2", ChangeLogs = new[] { new ChangeLogViewModel { Id = 20, AppVersionId = 2, Title = "New report" } }.ToList() }
                });

                var log = site.GetFrom("api/changelog/filterby" + (searchKey == null ? "" : "?searchKey=" + searchKey));
                Assert.True(log.IsSuccessStatusCode, log.Content.ReadAsStringAsync().Result);

                Assert.Equal(versions, string.Join(",", JobSite.Json(log).Select(v => (int)v["id"])));
            }
        }

        /// <summary>
        /// JobSite.Mvc is generic, so the controller type from InlineData is bound at run time with
        /// MakeGenericMethod and invoked with no arguments.
        /// </summary>
        private static Controller Page(JobSite site, Type controller) => (Controller)typeof(JobSite).GetMethod(nameof(JobSite.Mvc)).MakeGenericMethod(controller).Invoke(site, null);

        /// <summary>
        /// GetMethod looks the action up by name alone and throws AmbiguousMatchException if the
        /// controller has more than one Index overload.
        /// </summary>
        private static ActionResult Index(Controller page, params object[] arguments) => (ActionResult)page.GetType().GetMethod("Index").Invoke(page, arguments);

        [Theory]
        [InlineData(typeof(NotesController), "Notes")]
        [InlineData(typeof(OperationController), "Operation")]
        [InlineData(typeof(TreesController), "Trees")]
        [InlineData(typeof(UsersController), "Users")]
        [InlineData(typeof(ReportsController), "Reports")]
        [InlineData(typeof(TablesController), "Tables")]
        public void ShellPagesGiveTheirViews(Type controller, string name)
        {
            using (var site = new JobSite())
            {
                var page = Page(site, controller);

                Assert.IsType<ViewResult>(Index(page));
                // The cast to bool throws if ShowCaptcha was never set, so Index must also set it.
                Assert.False((bool)page.ViewBag.ShowCaptcha);
                // Walks up from the test's base directory until a folder holding 012_DominoWeb is
                // found, then checks that the view file named after the controller exists there.
                var siteRoot = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(siteRoot, "012_DominoWeb"))) siteRoot = Path.GetDirectoryName(siteRoot.TrimEnd(Path.DirectorySeparatorChar));
                Assert.True(File.Exists(Path.Combine(siteRoot, "012_DominoWeb", "src", "Domino.Web", "Views", name, "Index.cshtml")));
            }
        }

        /// <summary>
        /// "/trees/index" redirects to controller "trees", an unknown "/elsewhere/x" redirects to
        /// BasicInfo, and null renders the view. In every case the session entry must be cleared.
        /// </summary>
        [Theory]
        [InlineData(null, null)]
        [InlineData("/trees/index", "trees")]
        [InlineData("/elsewhere/x", "BasicInfo")]
        public void BasicInfoSendsTheLoginBackOnlyToAKnownPage(string returnUrl, string redirectedTo)
        {
            using (var site = new JobSite())
            {
                var page = Page(site, typeof(BasicInfoController));
                page.Session["returnUrl"] = returnUrl;

                // Casting null to object passes one null argument to Index instead of a null
                // params array.
                var result = Index(page, (object)null);

                // The as-cast gives null for a ViewResult, which matches the first case's null
                // expectation.
                Assert.Equal(redirectedTo, (result as RedirectToRouteResult)?.RouteValues["controller"]);
                Assert.Equal(redirectedTo == null, result is ViewResult);
                Assert.Null(page.Session["returnUrl"]);
            }
        }
    }
}
