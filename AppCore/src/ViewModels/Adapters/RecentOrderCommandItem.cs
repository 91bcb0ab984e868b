/*
 * A section row for one order status with an extra manual-fire command and its text, held apart
 * from the inherited Command and DeleteCommand, so ActiveCommand never switches to it.
 */
using System.Windows.Input;
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
	public class RecentOrderCommandItem : SectionItem
	{
		private OrderStatus _order;
		private ICommand _manualFireCommand;
		private string _manualFireText;

		public OrderStatus Order
		{
			get { return _order; }
			set { SetProperty (ref _order, value); }
		}

		public ICommand ManualFireCommand
		{
			get { return _manualFireCommand; }
			set { SetProperty (ref _manualFireCommand, value); }
		}

		public string ManualFireText
		{
			get { return _manualFireText; }
			set { SetProperty (ref _manualFireText, value); }
		}
	}
}
