/*
 * Binds a command to a TextView's click: the handler is attached in the constructor and removed on
 * dispose, and each click runs the command most recently bound.
 */
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;
using System;
using System.Windows.Input;

namespace AppCoreUI.Droid
{
    public class TextViewAsyncClickBinding : MvxAndroidTargetBinding
    {
        private ICommand _command;

        public TextViewAsyncClickBinding(TextView textView) : base(textView)
        {
            textView.Click += TextView_Click;
        }

        private TextView View => (TextView)Target;

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
        public override Type TargetType => typeof(ICommand);

        protected override void Dispose(bool isDisposing)
        {
            if(isDisposing && View != null)
            {
                View.Click -= TextView_Click;
            }

            base.Dispose(isDisposing);
        }

        protected override void SetValueImpl(object target, object value)
        {
            // A value that is not a command clears the stored one, so later clicks do nothing.
            _command = value as ICommand;
        }

        private async void TextView_Click(object sender, EventArgs e)
        {
            // Async MvvmCross commands are awaited; any other command runs at once with a null
            // parameter.
            if (_command is MvvmCross.Commands.IMvxAsyncCommand command)
            {
                await command.ExecuteAsync();
            }
            else
            {
                _command?.Execute(null);
            }
        }
    }
}
