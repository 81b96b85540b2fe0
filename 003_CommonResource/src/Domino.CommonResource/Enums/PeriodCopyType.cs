/*
 * Copy to a new period, Create (0, the default), or to a chosen period, Select (1), as the labels
 * say.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "periodCopyType")]
    public enum PeriodCopyType
    {
        [ResourceEnumField(FaName = "کپی به دوره مالی جدید")]
        Create = 0,

        [ResourceEnumField(FaName = "کپی به دوره مالی منتخب")]
        Select = 1,
        /// <summary>
        /// CopyToOtherPeriod, Erase, Explicit and Override alias Select; New and SelectedTemplates
        /// alias Create.
        /// </summary>
        CopyToOtherPeriod = Select,
        Erase = Select,
        Explicit = Select,
        New = Create,
        Override = Select,
        SelectedTemplates = Create
    }
}
