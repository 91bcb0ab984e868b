using System.Windows.Input;

namespace AppCoreUI.Droid
{
    public static class CommandExtensions
    {
        /// <summary>Runs a command that takes no parameter.</summary>
        public static void Execute(this ICommand command) => command.Execute(null);
    }
}
