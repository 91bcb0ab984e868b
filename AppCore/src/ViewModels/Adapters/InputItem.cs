/*
 * A section row describing one text input: its value, placeholder, accessibility label, numeric
 * identifier, HasNext flag, maximum length, capitalization style and a ShouldReturnDelegate. Every
 * property setter goes through SetProperty, so bindings are notified only when a value actually
 * changes.
 */
using AppCore.Adapters;

namespace AppCore.ViewModels.Adapters
{
	public class InputItem : SectionItem
	{
		private string _inputValue;
		private string _placeholder;
		private string _accessibilityLabel;
		private int? _id;
		/// <summary>
		/// Null while unset, which is distinct from an explicit false.
		/// </summary>
		private bool? _hasNext = null;
		/// <summary>
		/// Starts null and gains a limit only when a caller assigns one.
		/// </summary>
		public int? _maxLength = null;
		private AutocapitalizationType _autocapitalizationType;

		public string InputValue
		{
			get { return _inputValue; }
			set { SetProperty(ref _inputValue, value); }
		}

		public string Placeholder
		{
			get { return _placeholder; }
			set { SetProperty(ref _placeholder, value); }
		}

		public string AccessibilityLabel
		{
			get { return _accessibilityLabel; }
			set { SetProperty(ref _accessibilityLabel, value); }
		}

		/// <summary>
		/// Exposed under this name but backed by _id, and null until assigned.
		/// </summary>
		public int? Identifier
		{
			get { return _id; }
			set { SetProperty(ref _id, value); }
		}

		public bool? HasNext
		{
			get { return _hasNext; }
			set { SetProperty(ref _hasNext, value); }
		}

		public int? MaxLength
		{
			get { return _maxLength; }
			set { SetProperty(ref _maxLength, value); }
		}

		public AutocapitalizationType AutocapitalizationType
		{
			get { return _autocapitalizationType; }
			set { SetProperty(ref _autocapitalizationType, value); }
		}

		public ShouldReturnDelegate ShouldReturnDelegate
		{
			get { return _shouldReturnDelegate; }
			set { SetProperty(ref _shouldReturnDelegate, value); }
		}

		public ShouldReturnDelegate _shouldReturnDelegate;
	}
}
