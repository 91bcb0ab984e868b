/*
 * Defines a marker attribute, allowed once per class, that carries no data.
 */
using System;

namespace AppCore.Annotations
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class HideBasketAttribute : Attribute
    {
        public HideBasketAttribute()
        {
        }
    }
}
