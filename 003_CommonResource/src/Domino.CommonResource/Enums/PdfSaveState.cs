/*
 * None (0) is unlabelled. JustDownload is 1 and DownloadAndSave is 2, with Preview and Saved as
 * their aliases.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "pdfSaveState")]
    public enum PdfSaveState
    {
        None,

        [ResourceEnumField(FaName = "دانلود")]
        JustDownload,

        [ResourceEnumField(FaName = "دانلود و ذخیره")]
        DownloadAndSave,
        Preview = JustDownload,
        Saved = DownloadAndSave
    }
}
