/*
 * Drives IOwnershipService through UpdateOwnership and GetUpdatedCompanyOwnerships against the
 * in-memory database. The Update helper packs (affiliate, percent) pairs for one owner in group
 * period 9. Stored reads every saved ownership back, keyed by owner and affiliate, so each
 * expectation is a small dictionary. Percents are expected to be saved divided by 100, and shares
 * beyond what other owners leave are expected not to be stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.DomainClasses;
using Domino.ServiceLayer;
using Domino.ViewModels;
using Xunit;

namespace Domino.Tests.ServiceLayer.Services
{
    [Collection("TestSite")]
    public class OwnershipServiceTests : IDisposable
    {
        private readonly AppServices app = new AppServices();
        private readonly IOwnershipService ownerships;

        public OwnershipServiceTests()
        {
            ownerships = app.Get<IOwnershipService>();
        }

        public void Dispose() => app.Dispose();

        /// <summary>
        /// Values alternate: even positions are affiliate ids (cast to int) and odd positions are
        /// that affiliate's percent. For example, Update(1, 2, 60) sets affiliate 2 to 60. Halving
        /// the length as an integer ignores a lone trailing value.
        /// </summary>
        private void Update(int ownerId, params decimal[] affiliatePercents) => ownerships.UpdateOwnership(new OwnershipAddModel
        {
            GroupPeriodId = 9, OwnerId = ownerId,
            Companies = Enumerable.Range(0, affiliatePercents.Length / 2).Select(i => new OwnershipSetModel { AffiliateId = (int)affiliatePercents[2 * i], DirectOwnership = affiliatePercents[2 * i + 1] }).ToList()
        });

        /// <summary>
        /// Keys look like "1&gt;2" for owner 1 in affiliate 2. ToDictionary throws if the same pair
        /// is stored twice.
        /// </summary>
        private Dictionary<string, decimal> Stored() => app.Db.Set<Ownership>().ToDictionary(o => o.OwnerId + ">" + o.AffiliateId, o => o.DirectOwnership);

        [Fact]
        public void PercentagesAreStoredAsFractionsWithinWhatOtherOwnersLeave()
        {
            // Only the 60% in company 2 is kept, stored as 0.6. The 150% in company 3 exceeds a
            // whole, and the 0% in company 4 leaves no row.
            Update(1, 2, 60, 3, 150, 4, 0);
            Assert.Equal(new Dictionary<string, decimal> { ["1>2"] = 0.6m }, Stored());

            // owner 5 may hold at most the 40% that owner 1 leaves of company 2
            Update(5, 2, 50, 3, 100);
            // The 50% in company 2 is refused because only 40% remains there. Company 3, held by
            // no other owner, accepts the full 100, stored as 1.
            Assert.Equal(new Dictionary<string, decimal> { ["1>2"] = 0.6m, ["5>3"] = 1m }, Stored());
            Update(5, 2, 40);
            // Exactly the remaining 40% is accepted, and it is stored as 0.4.
            Assert.Equal(0.4m, Stored()["5>2"]);

            // a direct share set to zero removes the ownership
            Update(1, 2, 0);
            // Owner 5's 0.4 in company 2 stays after owner 1's share is removed.
            Assert.False(Stored().ContainsKey("1>2"));
        }

        [Fact]
        public void ChangedOwnershipsListTheirCodesToRecalculate()
        {
            // Owner 1's share in 2 rises from 0.6 to 0.7, the 1-3 pair disappears, and owner 4
            // enters company 2. All three pairs therefore count as changed.
            var before = new List<OwnershipCheckModel>
            {
                new OwnershipCheckModel { OwnerId = 1, AffiliateId = 2, DirectOwnership = "0.6" },
                new OwnershipCheckModel { OwnerId = 1, AffiliateId = 3, DirectOwnership = "0.5" }
            };
            var after = new List<OwnershipCheckModel>
            {
                new OwnershipCheckModel { OwnerId = 1, AffiliateId = 2, DirectOwnership = "0.7" },
                new OwnershipCheckModel { OwnerId = 4, AffiliateId = 2, DirectOwnership = "0.1" }
            };

            var result = ownerships.GetUpdatedCompanyOwnerships(before, after);

            // FirstItem is the owner and SecondItem is the affiliate. The pairs are compared as
            // sorted strings.
            Assert.Equal(new[] { "1-2", "1-3", "4-2" }, result.Item1.Select(v => v.FirstItem + "-" + v.SecondItem).OrderBy(s => s));
            Assert.Equal(11, result.Item2.Distinct().Count()); // 1-2: direct, total, minority; 1-3 and 4-2: all four
            // Codes follow the pattern owner-kind-affiliate. For the pair that exists both before
            // and after the change, the direct code is listed and the indirect code is not.
            Assert.DoesNotContain($"1-{CommonDisplays.InDirectOwnership}-2", result.Item2);
            Assert.Contains($"1-{CommonDisplays.DirectOwnership}-2", result.Item2);
        }
    }
}
