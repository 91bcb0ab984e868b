/*
 * Try-pattern lookup from a view-model type to its fragment type.
 */
using System;

namespace AppCoreUI.Droid
{
    public interface IFragmentTypeLookup
    {
        bool TryGetFragmentType(Type viewModelType, out Type fragmentType);
    }
}
