/*
 * Adapter for an editable CustomField. Its label, id, scope, required flag and validation pattern
 * are read straight from the entity. Value is a separate editable copy, so edits never touch the
 * entity and OriginalValue keeps reporting what it held.
 */
using MvvmCross.ViewModels;
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
    public class BindableCustomField : MvxNotifyPropertyChanged
    {
        private readonly CustomField _customField;
        private string _value;

        public BindableCustomField(CustomField customField)
        {
            _customField = customField;
            // Seeds the editable copy once; later changes to the entity's value are not picked up.
            _value = _customField.Value;
        }

        public bool IsRequired { get { return _customField.IsRequired; } }

        public long Id
        {
            get { return _customField.Id; }
        }

        public string Label
        {
            get { return _customField.Label; }
        }

        public string ValidationRegex
        {
            get { return _customField.ValidationRegex; }
        }

        public CustomFieldScope Scope
        {
            get { return _customField.Scope; }
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Stores and notifies on every assignment, even when the value is unchanged.
                _value = value;
                RaisePropertyChanged(() => Value);
            }
        }

        public string OriginalValue
        {
            get { return _customField.Value; }
        }
    }
}
