/*
 * Draft or confirmed state with no zero member; None and three other names alias Temporary (1),
 * and Change, ConfirmedPermanent and Open alias Confirmed (2).
 */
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
        Change = Confirmed,
        ConfirmedPermanent = Confirmed,
        None = Temporary,
        Open = Confirmed,
        Temp = Temporary,
        Unconfirmed = Temporary,
        WaitingForConfirm = Temporary
    }
}
