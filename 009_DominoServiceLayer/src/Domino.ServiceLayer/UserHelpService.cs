/*
 * Loads the product's help tips from a JSON file, downloading the file first when it is missing,
 * and returns them as trees of view models. GetPlaceTips keeps the tips of the selected menu and
 * tab. When a menu or tab other than the defaults is chosen and a search key is given, SearchTips
 * returns each match with its own sub tree. Otherwise FilterTips returns whole root trees, limited
 * to trees that hold a match when a key is given. AddChildren links children by ParentId, clearing
 * Children first, so the view model objects are rebuilt on each call.
 */
using AutoMapper;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.FileIO.Utility;
using Domino.ViewModels;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ServiceLayer
{
    public partial class UserHelpService : IUserHelpService
    {
        private readonly IMapper _mapper;

        public UserHelpService(IMapper mapper)
        {
            _mapper = mapper;
        }

        /// <inheritdoc />
        /// <summary>
        /// Searching in help file
        /// </summary>
        /// <param name="model"></param>
        public List<HelpViewModel> Filterby(HelpFilterModel model)
        {
            var fileName = $"domino-help-product{model.ProductId}.json";
            var path = Titles.DominoClientSideDirectory + fileName;
            var flag = FileUtility.CheckFile(path);
            var downloaded = false;
            var jsonContent = string.Empty;
            // The download is tried only when the file is absent; if it fails, jsonContent stays
            // empty and GetPlaceTips treats a null tip list as an empty one.
            if (!flag)
            {
                downloaded = FileUtility.DownloadFile(Titles.UserGuideLocal + fileName, path);
            }

            if (flag || downloaded)
            {
                jsonContent = FileUtility.ReadFileString(path);
            }

            var userTips = JsonConvert.DeserializeObject<List<UserTip>>(jsonContent);

            // Because && binds tighter than ||, this is true when a menu other than Home or a tab
            // other than Generic is selected.
            var inSimpleMode = model.Menu != null && model.Menu != Menu.Home || model.Tab != null && model.Tab != ControllerName.Generic;
            var inSearchMode = !string.IsNullOrEmpty(model.SimpleSearchKey);

            return inSimpleMode && inSearchMode
                ? SearchTips(model, userTips)
                : FilterTips(model, userTips);
        }

        /// <summary>
        /// Tips of the selected menu and tab whose title or description has the search key, each with its sub tips
        /// </summary>
        private List<HelpViewModel> SearchTips(HelpFilterModel model, List<UserTip> userTips)
        {
            var helps = _mapper.Map<List<HelpViewModel>>(GetPlaceTips(model, userTips));
            var foundHelps = helps.Where(x => HasSearchKey(x, model.SimpleSearchKey)).ToList();
            // The matches are the roots of the returned sub trees, and all of the place's tips
            // serve as candidate descendants.
            return BuildSubTrees(foundHelps, helps);
        }

        /// <summary>
        /// Tip trees of the selected menu and tab (all of them without a selection); with a search key, the trees holding it
        /// </summary>
        private List<HelpViewModel> FilterTips(HelpFilterModel model, List<UserTip> userTips)
        {
            var helps = _mapper.Map<List<HelpViewModel>>(GetPlaceTips(model, userTips));
            if (!string.IsNullOrEmpty(model.SimpleSearchKey))
            {
                // A match's tree is named by its RootId, or by its own Id when it is a root. For
                // example, a match with RootId "1" keeps root "1" and every tip whose RootId is
                // "1".
                var rootIds = helps.Where(x => HasSearchKey(x, model.SimpleSearchKey))
                    .Select(x => string.IsNullOrEmpty(x.RootId) ? x.Id : x.RootId).Distinct().ToList();
                helps = helps.Where(x => rootIds.Contains(string.IsNullOrEmpty(x.RootId) ? x.Id : x.RootId)).ToList();
            }

            return GetHelpTrees(helps);
        }

        private static List<UserTip> GetPlaceTips(HelpFilterModel model, List<UserTip> userTips)
        {
            // A null or Home menu, and a null or Generic tab, apply no filter on that field.
            return (userTips ?? new List<UserTip>())
                .Where(x => (model.Menu == null || model.Menu == Menu.Home || x.Menu == model.Menu)
                            && (model.Tab == null || model.Tab == ControllerName.Generic || x.Tab == model.Tab))
                .ToList();
        }

        private static bool HasSearchKey(HelpViewModel help, string searchKey)
        {
            // string.Contains is case-sensitive here, and a null title or description counts as
            // empty. Callers pass only a non-empty key.
            return (help.Title ?? string.Empty).Contains(searchKey) || (help.Description ?? string.Empty).Contains(searchKey);
        }

        private List<HelpViewModel> GetHelpTrees(List<HelpViewModel> helps)
        {
            var authorities = new List<HelpViewModel>();
            // Roots are tips with no RootId. Only tips whose RootId equals the root's Id can join
            // its tree, and AddChildren places them by ParentId.
            var roots = helps.Where(x => string.IsNullOrEmpty(x.RootId)).ToList();
            foreach (var item in roots)
            {
                var subRows = helps.Where(x => !string.IsNullOrEmpty(x.RootId) && x.RootId == item.Id).ToList();
                var help = AddChildren(subRows, item);
                if (help != null)
                {
                    authorities.Add(help);
                }
            }

            return authorities;
        }

        private HelpViewModel AddChildren(List<HelpViewModel> allHelps, HelpViewModel selectedHelp)
        {
            // Clearing first keeps children from piling up when the same object is built again.
            selectedHelp.Children.Clear();
            var subRows = allHelps.Where(x => !string.IsNullOrEmpty(x.ParentId) && x.ParentId == selectedHelp.Id).ToList();
            if (subRows.Any())
            {
                foreach (var item in subRows)
                {
                    var helps = AddChildren(allHelps, item);
                    if (helps != null)
                    {
                        selectedHelp.Children.Add(helps);
                    }
                }
            }

            return selectedHelp;
        }

        private List<HelpViewModel> BuildSubTrees(List<HelpViewModel> allHelps, List<HelpViewModel> subRows)
        {
            var result = new List<HelpViewModel>();
            foreach (var item in allHelps)
            {
                // A non-root match takes the deeper tips of its root's tree as candidates, while a
                // root match takes all tips of its tree. AddChildren then keeps only the
                // candidates reachable by ParentId.
                var subHelps = !string.IsNullOrEmpty(item.ParentId)
                    ? subRows.Where(x => x.RootId == item.RootId && x.Depth > item.Depth).ToList()
                    : subRows.Where(x => x.RootId == item.Id).ToList();

                result.Add(AddChildren(subHelps, item));
            }

            return result;
        }
    }
}
