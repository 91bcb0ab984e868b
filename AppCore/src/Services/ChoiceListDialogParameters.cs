/*
 * Holds the title, choice texts, optional preselected index and neutral button label for a
 * single-choice list dialog.
 */
using System.Collections.Generic;

namespace AppCore.Services
{
    public class ChoiceListDialogParameters
    {
        public string Title { get; set; }
        public List<string> Choices { get; set; }
        public int? SelectedIndex { get; set; }
        public string NeutralButton { get; set; }
    }
}
