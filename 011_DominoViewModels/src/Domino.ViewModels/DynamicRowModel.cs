/*
 * One table row, holding its period, state and list of cells.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using MongoDB.Bson;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class DynamicRowModel : IMongoModel
    {
        /// <summary>
        /// Cells starts as an empty list, so adding cells needs no null check.
        /// </summary>
        public DynamicRowModel()
        {
            Cells = new List<DynamicCellModel>();
        }

        public int PeriodId { get; set; }
        public StateType StateType { get; set; }

        public List<DynamicCellModel> Cells { get; set; }

        /// <summary>
        /// The ObjectId stays out of JSON; RowId is what appears under "id".
        /// </summary>
        [JsonIgnore]
        public ObjectId Id { get; set; }

        [JsonProperty("id")]
        public string RowId { get; set; }
    }
}
