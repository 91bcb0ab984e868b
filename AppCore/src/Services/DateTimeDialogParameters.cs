/*
 * Carries the title, button labels and optional minimum, maximum and initial dates for a date-time
 * picker dialog; unset dates are null.
 */
using System;

namespace AppCore.Services
{
    public class DateTimeDialogParameters
    {
        public string Title { get; set; }
        public string PositiveButton { get; set; }
        public string NegativeButton { get; set; }
        public DateTime? MinimumDate { get; set; }
        public DateTime? MaximumDate { get; set; }
        public DateTime? InitialDate { get; set; }
    }
}
