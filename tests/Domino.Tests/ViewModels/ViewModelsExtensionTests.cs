/*
 * Checks ApplyAmountType, which changes amounts in place. For Million, 2,600,000 becomes 3 and
 * 400,000 becomes 0 after rounding to whole millions, while Rial leaves them unchanged.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using Xunit;

namespace Domino.Tests.ViewModels
{
    public class ViewModelsExtensionTests
    {
        [Theory]
        [InlineData(AmountType.Million, 3, 0)]
        [InlineData(AmountType.Rial, 2600000, 400000)]
        public void AmountsAreShownInMillionsOnlyWhenAsked(AmountType amountType, int debtor, int creditor)
        {
            var item = new AdjustmentItemShowModel { BaseDebtor = 2600000m, BaseCreditor = 400000m };

            new[] { item }.ApplyAmountType(amountType);

            Assert.Equal(debtor, item.BaseDebtor);
            Assert.Equal(creditor, item.BaseCreditor);
        }
    }
}
