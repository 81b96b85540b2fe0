/*
 * Describes one computed field by order, compute type and untyped value; Newtonsoft skips Formula
 * entirely.
 */
using Domino.CommonResource.Enums;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
	public class ComputeFieldFormula
	{
		public int FieldOrder { get; set; }

		public Domino.CommonResource.Enums.DynaimcTableEnums.ComputeType ComputeType { get; set; }

		public object Value { get; set; }

		[JsonIgnore]
		public string Formula { get; set; }
	}
}
