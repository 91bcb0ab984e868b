/*
 * Applies an optional caller-supplied transform to an items source each time it is updated.
 */
using System;
using System.Collections;

namespace AppCoreUI.Droid.Adapters
{

    public class AdapterSourceModifier : IAdapterSourceModifier
    {
        public Func<IEnumerable, IEnumerable> ItemSourceModified { get; set; }

        public IEnumerable OnItemsSourceUpdated(IEnumerable updated)
        {
            // With no transform set, the source passes through unchanged.
            if (ItemSourceModified == null)
                return updated;

            return ItemSourceModified(updated);
        }
    }
}
