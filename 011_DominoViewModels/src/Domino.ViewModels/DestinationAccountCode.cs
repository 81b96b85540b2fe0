/*
 * Maps a value to an account code with flow and default flags; the view model adds the account
 * name.
 */
namespace Domino.ViewModels
{
	public class DestinationAccountCode
	{
		public string Value { get; set; }
		public string AccountCode { get; set; }
		public bool WithFlow { get; set; }
		public bool Default { get; set; }
	}

	public class DestinationAccountCodeViewModel : DestinationAccountCode
	{
		public string AccountName { get; set; }
	}
}
