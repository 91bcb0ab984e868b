/*
 * Adapter for a custom text field attached to a menu option. It keeps the owning option's id
 * alongside the field's id, label, length limit and required flag, and holds the user's entry as
 * an editable Value.
 */
using MvvmCross.ViewModels;
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
	public class BindableOptionCustomField : MvxNotifyPropertyChanged
	{
        private readonly long _optionId;
        private readonly OptionCustomField _field;
        /// <summary>
        /// Unlike the entity-backed custom field adapter, the entry starts out null rather than
        /// copying any value from the entity.
        /// </summary>
        private string _value;

        public BindableOptionCustomField(long optionId, OptionCustomField field)
        {
            _optionId = optionId;
            _field = field;
        }

        public long OptionId
        {
            get { return _optionId; }
        }

        public long Id
        {
            get { return _field.Id; }
        }

        public bool IsRequired { get { return _field.IsRequired; } }

        public string Label
        {
            get { return _field.Label; }
        }

        public int MaxLength
        {
            get { return _field.MaxLength; }
        }
        
        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                // Notifies on every assignment; MaxLength is exposed for the view but not enforced
                // here.
                RaisePropertyChanged(() => Value);
            }
        }
    }
}
