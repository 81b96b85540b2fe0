/*
 * View of a stored magazine file. Pages is kept out of JSON and exposed as "pages" through
 * PageDescription instead.
 */
using Newtonsoft.Json;
using System;

namespace Domino.ViewModels
{
    public class MagazineFileViewModel
    {
        public string Id { get; set; }
        public string FileName { get; set; }

        public int MagazineId { get; set; }
        public string MagazineTitle { get; set; }
        public DateTime TimeCreated { get; set; }
        public string Description { get; set; }

        [JsonIgnore]
        public string Pages { get; set; }
        [JsonProperty(PropertyName = "pages")]
        public string PageDescription
        {
            get
            {
                // A null, empty or whitespace Pages falls back to a fixed placeholder text; any
                // other value is returned unchanged.
                if (!string.IsNullOrWhiteSpace(Pages))
                    return Pages;
                else
                    return "همه صفحات";
            }
        }
        public string FileCode { get; set; }
    }
}
