namespace Domino.ViewModels.ViewModels
{
    /// <summary>
    /// نتایج و خطاهای پردازش
    /// </summary>
    public class ProcessOutputModel : CommonResponse
    {
        /// <summary>
        /// نتیجه کار پردازش
        /// </summary>
        public object Output { get; set; }
    }
}
