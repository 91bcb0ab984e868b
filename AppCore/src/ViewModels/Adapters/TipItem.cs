/*
 * A section row for a tip, with a label, add-tip text, a RemoveTipAdaLabel text and the tip
 * amount, each raising its change only when the value differs.
 */
namespace AppCore.ViewModels.Adapters
{
    public class TipItem : SectionItem
    {
        private string _label;
        private string _addTipLabel;
        private string _removeTipAdaLabel;
        private decimal _amount;

        public string Label
        {
            get { return _label; }
            set { SetProperty(ref _label, value); }
        }

        public string AddTipLabel
        {
            get { return _addTipLabel; }
            set { SetProperty(ref _addTipLabel, value); }
        }

        public string RemoveTipAdaLabel
        {
            get { return _removeTipAdaLabel; }
            set { SetProperty(ref _removeTipAdaLabel, value); }
        }

        public decimal Amount
        {
            get { return _amount; }
            // Notified only when the new amount differs, so reassigning the same tip raises
            // nothing.
            set { SetProperty(ref _amount, value); }
        }
    }
}
