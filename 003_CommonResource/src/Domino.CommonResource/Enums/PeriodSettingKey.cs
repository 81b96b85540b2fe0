/*
 * Keys for period-level settings, numbered from Unknown as zero; the members after
 * DefaultTemplatePreviewOptions add no new keys.
 */
namespace Domino.CommonResource.Enums
{
    public enum PeriodSettingKey
    {
        Unknown,
        CustomReportInfo,
        DefaultTemplateStyle,
        DefaultMagazineStyle,
        DefaultTemplatePreviewOptions,
        /// <summary>
        /// These are aliases: this one equals DefaultMagazineStyle (3), and the next four equal 2,
        /// 4, 4 and 4, so they compare equal to those keys.
        /// </summary>
        PreviewMagazineAfterPdfUpload = DefaultMagazineStyle,
        PreviewTableTemplateAfterPdfUpload = DefaultTemplateStyle,
        PreviewTableTemplateOptions = DefaultTemplatePreviewOptions,
        TemplatePreview = DefaultTemplatePreviewOptions,
        TemplatePreviewOption = DefaultTemplatePreviewOptions
    }
}
