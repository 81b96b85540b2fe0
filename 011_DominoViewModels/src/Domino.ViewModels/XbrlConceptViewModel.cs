using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ViewModels
{
    /// <summary>
    /// فرمت تعالیم دیکشنری برای انتقال
    /// </summary>
    public class XbrlConceptViewModel : ICommonTreeStructure<XbrlConceptViewModel, string>
    {
        /// <summary>
        /// کلید مفهوم
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// کلید والد مفهوم
        /// </summary>
        [JsonProperty("pi")]
        public string ParentId { get; set; }
        /// <summary>
        /// ترتیب در فهرست
        /// </summary>
        [JsonProperty("pr")]
        public int Priority { get; set; }
        /// <summary>
        /// نوع موجودیت فهرست
        /// </summary>
        [JsonProperty("nt")]
        public NodeType NodeType 
        { 
            // Derived on every read rather than stored. It has no setter, so it is written out as
            // "nt" but any incoming value is not applied. The short JSON names "pi", "pr", "nt",
            // "na" and "de" form the wire format, so renaming them changes what clients receive.
            get
            {
                // A null or empty Children list makes the node a Leaf. Any child at all makes it
                // Child.
                return Children != null && Children.Any() ? NodeType.Child : NodeType.Leaf;
            }
        }

        /// <summary>
        /// نام مفهوم به فارسی
        /// </summary>
        [JsonProperty("na")]
        public string StandardLabelFa { get; set; }
        /// <summary>
        /// توضیحات مفهوم به فارسی
        /// </summary>
        [JsonProperty("de")]
        public string DocumentationLabelFa { get; set; }

        /// <summary>
        /// بازگشتی که بودن تعیین می کند
        /// </summary>
        public bool? Abstract { get; set; }
        /// <summary>
        /// زیرشاخه ها
        /// </summary>
        public List<XbrlConceptViewModel> Children { get; set; }

        /// <summary>
        /// عمق مفهوم در فهرست
        /// </summary>
        [JsonIgnore]
        public int Depth { get; set; }
        /// <summary>
        /// نام مفهوم به انگلیسی
        /// </summary>
        [JsonIgnore]
        public string StandardLabelEn { get; set; }
        /// <summary>
        /// نام مفهوم بدون پیشوند فضای نام
        /// </summary>
        [JsonIgnore]
        public string ElementName { get; set; }
        /// <summary>
        /// نشان دهنده باشد IRFS یا GAAP
        /// </summary>
        [JsonIgnore]
        public Taxonomy Taxonomy { get; set; }
        /// <summary>
        /// توضیحات مفهوم به انگلیسی
        /// </summary>
        [JsonIgnore]
        public string DocumentationLabelEn { get; set; }
        /// <summary>
        /// نوع داده
        /// </summary>
        [JsonIgnore]
        public XbrlDataType DataType { get; set; }
        /// <summary>
        /// نوع دوره زمانی
        /// </summary>
        [JsonIgnore]
        public XbrlPeriodType PeriodType { get; set; }
        /// <summary>
        /// نوع حساب
        /// </summary>
        [JsonIgnore]
        public AccountType Balance { get; set; }
        /// <summary>
        /// نل بودن مفهوم
        /// </summary>
        [JsonIgnore]
        public bool? Nullable { get; set; }
    }
}
