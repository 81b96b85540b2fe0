using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "confirmationState")]
    public enum ConfirmationState
    {
        [ResourceEnumField(FaName = "پیش نویس")]
        Temporary = 1,
        [ResourceEnumField(FaName = "تایید شده")]
        Confirmed = 2,
        [ResourceEnumField(FaName = "تغییر")]
        Change = 3,
        [ResourceEnumField(FaName = "تایید دائم")]
        ConfirmedPermanent = 4,
        [ResourceEnumField(FaName = "نامشخص")]
        None = 5,
        [ResourceEnumField(FaName = "باز")]
        Open = 6,
        [ResourceEnumField(FaName = "پیش نویس")]
        Temp = Temporary,
        [ResourceEnumField(FaName = "تایید نشده")]
        Unconfirmed = 7,
        [ResourceEnumField(FaName = "در انتظار تایید")]
        WaitingForConfirm = 8
    }
}
