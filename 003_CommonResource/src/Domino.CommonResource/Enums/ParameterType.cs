/*
 * Labelled parameter kinds 1 to 6, followed by Node (8) and ShortLink (9); 7 is unused.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{

    [ResourceEnum(ArrayName = "parameterType")]
    public enum ParameterType
    {
        [ResourceEnumField(FaName = "ساده")]
        Input = 1,

        [ResourceEnumField(FaName = "انتخاب رکورد جدول")]
        TableSelect = 2,

        [ResourceEnumField(FaName = "انتخاب رکوردهای جدول")]
        TableMultiSelect = 3,

        [ResourceEnumField(FaName = "انتخاب")]
        Select = 4,

        [ResourceEnumField(FaName = " انتخاب از لیست پویا")]
        CustomSelect = 5,

        [ResourceEnumField(FaName = "فایل")]
        File = 6,
        /// <summary>
        /// Int, String and Table are unlabelled aliases of CustomSelect (5), Input (1) and File
        /// (6), so parsing "Int" yields CustomSelect.
        /// </summary>
        Int = CustomSelect,
        [ResourceEnumField(FaName = "گره")]
        Node = 8,
        [ResourceEnumField(FaName = "پیوند کوتاه")]
        ShortLink = 9,
        String = Input,
        Table = File
    }
}
