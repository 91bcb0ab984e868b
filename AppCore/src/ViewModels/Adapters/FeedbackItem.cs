/*
 * A section row with a label and an arbitrary command parameter, both notified on change.
 */
namespace AppCore.ViewModels.Adapters
{
    public class FeedbackItem : SectionItem
    {
        private string _label;
        /// <summary>
        /// Held as object and null by default, so any value can be attached.
        /// </summary>
        private object _commandParameter = null;

        public string Label
        {
            get { return _label; }
            set { SetProperty(ref _label, value); }
        }

        public object CommandParameter
        {
            get { return _commandParameter; }
            set { SetProperty(ref _commandParameter, value); }
        }
    }
}
