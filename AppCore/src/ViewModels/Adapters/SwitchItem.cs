/*
 * A summary row whose switch value is forwarded to a callback given at construction.
 */
using System;
using AppCore.Messaging.Messages;
using MvvmCross.Plugin.Messenger;

namespace AppCore.ViewModels.Adapters
{
	public class SwitchItem : SummaryItem
	{
		private readonly Action<bool> _setAction;
		private bool _switchValue;

		public SwitchItem (Action<bool> setAction)
		{
			_setAction = setAction;
		}

		public bool SwitchValue
		{
			get { return _switchValue; }
			set
			{
				_switchValue = value;
				// Runs on every set, even for an unchanged value, and no PropertyChanged is raised
				// for SwitchValue; a null callback is skipped.
				_setAction?.Invoke(value);
			}
		}
	}
}
