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
        Change = Confirmed,
        [ResourceEnumField(FaName = "تایید دائم")]
        ConfirmedPermanent = Confirmed,
        [ResourceEnumField(FaName = "نامشخص")]
        None = Temporary,
        [ResourceEnumField(FaName = "باز")]
        Open = Confirmed,
        [ResourceEnumField(FaName = "پیش نویس")]
        Temp = Temporary,
        [ResourceEnumField(FaName = "تایید نشده")]
        Unconfirmed = Temporary,
        [ResourceEnumField(FaName = "در انتظار تایید")]
        WaitingForConfirm = Temporary
    }
}
