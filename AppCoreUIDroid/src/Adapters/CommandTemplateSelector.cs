/*
 * Resolves per-item commands, view types and layout ids from optional delegates, falling back to
 * fixed defaults when a delegate is unset.
 */
using System;
using System.Windows.Input;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;

namespace AppCoreUI.Droid.Adapters
{
    public class CommandTemplateSelector : ICommandTemplateSelector, IMvxTemplateSelector
    {
        private const int DefaultItemViewType = 0;

        public Func<object, ICommand> ItemCommandSelector { get; set; }
        public Func<int, int> ItemLayoutIdSelector { get; set; }
        public Func<object, int> ItemViewTypeSelector { get; set; }
        public int ItemTemplateId { get; set; }

        public ICommand GetItemCommand(object item)
        {
            // Returns null when no command selector is set.
            return ItemCommandSelector?.Invoke(item);
        }

        public int GetItemLayoutId(int viewType)
        {
            // Without a selector, every view type maps to the single ItemTemplateId layout.
            if (ItemLayoutIdSelector == null)
                return ItemTemplateId;

            return ItemLayoutIdSelector(viewType);
        }

        public int GetItemViewType(object item)
        {
            // When unset, all items share view type 0, so with no layout selector every item gets
            // ItemTemplateId.
            if (ItemViewTypeSelector == null)
                return DefaultItemViewType;

            return ItemViewTypeSelector(item);
        }

    }
}
