/*
 * Bindable banner entry for a section list, holding a title, a message and a flag for centering
 * that message, with every setter routed through the inherited SetProperty.
 */
namespace AppCore.ViewModels.Adapters
{
	public class BannerItem : SectionItem
	{
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }
        private string _title;

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }
        private string _message;

        public bool CenterMessage
        {
            get => _centerMessage;
            set => SetProperty(ref _centerMessage, value);
        }
        public bool _centerMessage = false;
	}
}
