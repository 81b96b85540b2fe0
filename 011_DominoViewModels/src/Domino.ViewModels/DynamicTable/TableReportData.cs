/*
 * Report result: the column definitions, the matching records as BSON documents, and one BSON
 * document of totals.
 */
using System.Collections.Generic;
using MongoDB.Bson;

namespace Domino.ViewModels
{
    public class TableReportData
    {
        public List<FieldViewModel> Fields { get; set; }
        public List<BsonDocument> Records { get; set; }
        public BsonDocument TotalSums { get; set; }
    }
}
