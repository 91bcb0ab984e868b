/*
 * An MvxBundle whose LoadingMessage property reads and writes the Data entry under
 * LoadingMessageKey. The constructor sets that entry, so reading it afterwards finds a value.
 */
using MvvmCross.ViewModels;

namespace AppCore.Presentation
{
    public class LoadingIndicatorPresentationBundle : MvxBundle
    {
        public const string LoadingMessageKey = "LoadingMessageKey";

        public LoadingIndicatorPresentationBundle(string loadingMessage)
        {
            LoadingMessage = loadingMessage;
        }

        public string LoadingMessage
        {
            get { return Data[LoadingMessageKey]; }
            set { Data[LoadingMessageKey] = value; }
        }
    }
}
