/*
 * One period setting: a key and its string value for a period, with the creator's user and
 * category ids. It sits in namespace Domino.ViewModel.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;

namespace Domino.ViewModel
{
    public class PeriodSettingViewModel : ICreatedByInfo
    {
        public int PeriodId { get; set; }
        public PeriodSettingKey Key { get; set; }
        public string Value { get; set; }
        public string CreatedByUserId { get; set; }
        public int CreatedByCategoryId { get; set; }
    }
}
