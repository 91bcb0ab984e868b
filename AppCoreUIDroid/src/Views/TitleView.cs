/*
 * Declares title contracts: delegates that pass a new title or set Ada focus on it, ITitledView
 * holding them as settable properties, and toolbar and fragment interfaces built on ITitleBar and
 * ITitledView.
 */
using Android.Content;
using Android.Support.Constraints;
using Android.Util;
using AccessibilityEvent = Android.Views.Accessibility.EventTypes;
using Android.Graphics.Drawables;
using Android.Support.Design.Widget;
using Android.OS;
using Android.Views;
using AppCoreUI.Droid.Views.Generic;

namespace AppCoreUI.Droid.Views
{
    public delegate void UpdateTitleDelegate(string title);
    /// <summary>
    /// Inside this namespace this declaration takes precedence over the same-named Generic delegate
    /// brought in by the using directive, so ITitledView uses this one.
    /// </summary>
    public delegate void SetAdaFocusOnTitleDelegate();
    public interface ITitledView
    {
        UpdateTitleDelegate UpdateTitleDelegate { get; set; }
        SetAdaFocusOnTitleDelegate SetAdaFocusOnTitleDelegate { get; set; }
    }
    public interface ITitleBar
    {
        string CurrentTitle { get; set; }
        void SetAdaFocusOnTitle();
    }
    
	public interface IAnimatedToolbar : ITitleBar
	{
        TransitionNavigationHint TransitionHint { get; set; }
		/// <summary>
		/// Callers may pass only the title, since the icon and its description default to null.
		/// </summary>
		void TransitionTo(string title, Drawable navigationIcon = null, string navigationContentDescription = null);
    }
	
    public interface IFragmentBase : ITitledView
    {
        bool OverrideInitialAdaFocus { get; set; }
        OloFragmentBase CreateToolbarFragment();
        void SetInitialAdaFocus();
        string ToolbarFragmentTag { get; }
    }
}
