/*
 * Holds one aggregation outcome as three BSON documents: source, calculation and group result.
 */
#region using

using MongoDB.Bson;

#endregion

namespace Domino.ViewModels
{
	public class AggregationResult
	{
		public BsonDocument SourceRow { get; set; }
		public BsonDocument CalcRow { get; set; }
		public BsonDocument GroupResult { get; set; }
	}
}
