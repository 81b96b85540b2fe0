/*
 * Reports whether calculating the document with this id succeeded.
 */
namespace Domino.ViewModels
{
	public class DocumentCalculated
	{
		public string Id { get; set; }

		public bool Succeed { get; set; }
	}
}
