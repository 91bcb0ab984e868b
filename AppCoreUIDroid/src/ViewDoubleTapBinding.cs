/*
 * Runs a bound command when the view is double-tapped. The view's touch events go to a gesture
 * detector, whose double-tap event checks and then executes the latest bound command with a null
 * parameter.
 */
using System;
using System.Windows.Input;
using Android.Views;
using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;

namespace AppCoreUI.Droid
{
	public class ViewDoubleTapBinding : MvxAndroidTargetBinding
	{
		private ICommand _command;
		private GestureDetector _gestureDetector;

		private View View => (View) Target;

		public ViewDoubleTapBinding(View view) : base(view)
		{
			_gestureDetector = new GestureDetector(view.Context, new DoubleTapListener());
			_gestureDetector.DoubleTap += OnDoubleTap;
			view.Touch += OnTouch;
		}

		public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

		public override Type TargetType => typeof(ICommand);

		protected override void SetValueImpl(object target, object value)
		{
			// A value that isn't a command clears the command, so double taps then do nothing.
			_command = value as ICommand;
		}

		protected override void Dispose(bool isDisposing)
		{
			if (isDisposing)
			{
				// Unhooking both handlers on dispose detaches the view and the detector from this
				// binding.
				if (View != null)
					View.Touch -= OnTouch;

				if (_gestureDetector != null)
					_gestureDetector.DoubleTap -= OnDoubleTap;
			}

			base.Dispose(isDisposing);
		}

		private void OnDoubleTap(object sender, GestureDetector.DoubleTapEventArgs e)
		{
			if (_command == null || !_command.CanExecute(null))
				return;

			_command.Execute(null);
		}

		class DoubleTapListener : GestureDetector.SimpleOnGestureListener
		{
			public override bool OnDown(MotionEvent e)
			{
				return true;
			}

			public override bool OnDoubleTap(MotionEvent e)
			{
				return true;
			}
		}

		private void OnTouch(object sender, View.TouchEventArgs e)
		{
			// Every touch event is forwarded, so the detector sees the full down and up sequence
			// it needs to spot a double tap.
			_gestureDetector.OnTouchEvent(e.Event);
		}
	}
}
