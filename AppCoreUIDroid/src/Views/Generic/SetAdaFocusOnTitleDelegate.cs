/*
 * Declares a parameterless void delegate type for setting Ada focus on a title.
 */
namespace AppCoreUI.Droid.Views.Generic
{
    public delegate void SetAdaFocusOnTitleDelegate();
}
