/*
 * Links a value to an account code held as a BSON document, with a default flag.
 */
using Domino.CommonResource.Enums;
using MongoDB.Bson;

namespace Domino.ViewModels
{
	public class ConditionalDestinationAccountCode
	{
		public string Value { get; set; }
		public BsonDocument AccountCode { get; set; }
		public bool Default { get; set; }
	}
}
