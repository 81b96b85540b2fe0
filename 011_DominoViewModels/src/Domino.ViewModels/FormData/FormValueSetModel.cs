/*
 * Values submitted for one form record as int keys with untyped values, plus creator details; Name
 * is kept out of JSON.
 */
namespace Domino.ViewModels
{
    using System.Collections.Generic;
    using CommonResource.Contracts;
    using Newtonsoft.Json;

    public class FormValueSetModel : ICreatedByInfo, INameHolder
    {
        public int FormId { get; set; }
        public int Id { get; set; }
        public List<KeyValuePair<int, object>> Values { get; set; }
        public string CreatedByUserId { get; set; }
        public int CreatedByCategoryId { get; set; }

        [JsonIgnore]
        public string Name { get; set; }
    }
}
