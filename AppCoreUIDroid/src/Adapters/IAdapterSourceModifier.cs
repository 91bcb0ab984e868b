/*
 * Receives an updated items source and returns the sequence to use.
 */
using System.Collections;

namespace AppCoreUI.Droid.Adapters
{
	public interface IAdapterSourceModifier
    {
        IEnumerable OnItemsSourceUpdated(IEnumerable updated);
    }
}
