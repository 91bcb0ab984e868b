/*
 * Declares dialogs awaited for a result: text with an optional validator, a button choice, a list
 * index, or a date and time.
 */
using System.Threading.Tasks;
using System;

namespace AppCore.Services
{
    public enum ButtonType
    {
        Positive,
        Negative,
        Neutral
    }

    public interface IDialogInputService
    {
        /// <summary>
        /// The validator is optional and defaults to null.
        /// </summary>
        Task<string> GetStringAsync(InputDialogParameters parameters, Func<string, bool> validateHandler = null);

        Task<ButtonType> GetChoiceAsync(DialogParameters parameters);

        Task<int?> GetChoiceListAsync(ChoiceListDialogParameters parameters);
        
        Task<DateTime?> GetDateTimeAsync(DateTimeDialogParameters parameters);
    }
}
