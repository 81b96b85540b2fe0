/*
 * Pairs an old record id with its new one, both of type T.
 */
namespace Domino.ViewModels
{
	public class CopyRecordsConnection<T>
	{
		public T OldRecordId { get; set; }

		public T NewRecordId { get; set; }
	}
}
