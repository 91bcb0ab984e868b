/*
 * Adds input-dialog settings to DialogParameters: input type, initial text, hint and an optional
 * maximum length.
 */
using System;

namespace AppCore.Services
{
    public class InputDialogParameters : DialogParameters
    {
        public InputType Type { get; set; }

        public string InitialInput { get; set; }

        public string Hint { get; set; }

        public int? MaxLength { get; set; }
    }
}
