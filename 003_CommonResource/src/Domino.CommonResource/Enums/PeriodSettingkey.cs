namespace Domino.CommonResource.Enums
{
    public enum PeriodSettingKey
    {
        Unknown,
        CustomReportInfo,
        DefaultTemplateStyle,
        DefaultMagazineStyle,
        DefaultTemplatePreviewOptions,
        PreviewMagazineAfterPdfUpload,
        PreviewTableTemplateAfterPdfUpload,
        PreviewTableTemplateOptions,
        TemplatePreview,
        TemplatePreviewOption
    }
}
