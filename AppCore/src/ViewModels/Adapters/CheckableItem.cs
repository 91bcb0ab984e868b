/*
 * A section row with a text label and a checked flag; each setter notifies bindings only when the
 * value actually changes.
 */
namespace AppCore.ViewModels.Adapters
{
	public class CheckableItem : SectionItem
	{
		private string _label;
		private bool _checked;

		public string Label
		{
			get { return _label; }
			set { SetProperty (ref _label, value); }
		}

		public bool Checked
		{
			get { return _checked; }
			set { SetProperty (ref _checked, value); }
		}
	}
}
