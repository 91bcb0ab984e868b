/*
 * Holds the title, message and up to three button labels for a dialog, plus a flag, off by
 * default, for uniform neutral-button styling.
 */
namespace AppCore.Services
{
    public class DialogParameters
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string PositiveButton { get; set; }
        public string NegativeButton { get; set; }
        public string NeutralButton { get; set; }
        public bool ApplyUniformNeutralButtonStyle { get; set; } = false;
    }
}
