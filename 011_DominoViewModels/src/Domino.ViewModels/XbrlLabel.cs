using Domino.ViewModels.Contracts;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    /// <summary>
    /// برچسب مفاهیم
    /// </summary>
    public class XbrlLabel : ITreeStructure<XbrlLabel>
    {    
        /// <summary>
        /// شناسه
        /// </summary>
        [JsonIgnore]
        public int Id { get; set; }
        /// <summary>
        /// عمق فهرست
        /// </summary>
        public int Depth { get; set; }
        /// <summary>
        /// شماره پدر
        /// </summary>
        public int? ParentId { get; set; }
        /// <summary>
        /// ترتیب
        /// </summary>
        public int Priority { get; set; }
        /// <summary>
        /// کد گره
        /// </summary>
        [JsonProperty("id")]
        public string Code { get; set; }
        /// <summary>
        /// نام فارسی
        /// </summary>
        public string FaName { get; set; }
        /// <summary>
        /// زیرشاخه ها
        /// </summary>
        public List<XbrlLabel> Children { get; set; }
    }
}
