/*
 * A summary row that adds an info action, stored as a visibility flag, a file name, a command with
 * its parameter and an InfoAdaLabel text; each notifies only on change.
 */
using System.Windows.Input;

namespace AppCore.ViewModels.Adapters
{
	public class InfoSummaryItem : SummaryItem
	{
		/// <summary>
		/// Starts false, so the info action stays hidden until a caller turns it on.
		/// </summary>
		private bool _infoVisible = false;
		private ICommand _infoCommand = null;
		private string _infoFileName;
		private string _infoAdaLabel;
		private object _infoCommandParameter;

		public bool InfoVisible
		{
			get { return _infoVisible; }
			set { SetProperty (ref _infoVisible, value); }
		}

		public string InfoFileName
		{
			get { return _infoFileName; }
			set { SetProperty (ref _infoFileName, value); }
		}

		public ICommand InfoCommand
		{
			get { return _infoCommand; }
			set { SetProperty (ref _infoCommand, value); }
		}

		public string InfoAdaLabel
		{
			get { return _infoAdaLabel; }
			set { SetProperty (ref _infoAdaLabel, value); }
		}

		public object InfoCommandParameter
		{
			get { return _infoCommandParameter; }
			set { SetProperty (ref _infoCommandParameter, value); }
		}
	}
}
