/*
 * Abstract parameter base carrying a message identifier.
 */
namespace AppCore.ViewModels.Base
{
    public abstract class SubViewModelParametersBase
    {
        /// <summary>
        /// Only code in this assembly can assign it.
        /// </summary>
        public string MessageId { get; internal set; }
    }
}
