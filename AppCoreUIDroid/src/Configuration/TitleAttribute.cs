/*
 * Marks a class with a display title; FragmentBase reads it as a fragment's default title.
 */
using System;

namespace AppCoreUI.Droid.Configuration
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class TitleAttribute : Attribute
    {
        public string Title { get; private set; }

        public TitleAttribute(string title)
        {
            Title = title;
        }
    }
}
