/*
 * Android side of the accessibility manager: it reads the enabled and touch-exploration state from
 * the system accessibility service and sends spoken announcements when accessibility is on. The
 * focus save, restore and cache methods do nothing, and RestoreElementInFocus always reports
 * success. The focus setter passed in is disposed together with the manager.
 */
using AppCore;
using Android.Views;
using Android.Views.Accessibility;
using WhiteLabelApp;

namespace AppCoreUI.Droid.Accessibility
{
    public class AndroidAccessibilityManager : IAccessibilityManager
    {
        AccessibilityManager _manager;

        public AndroidAccessibilityManager(IAdaFocusSetter focusSetter)
        {
            FocusSetter = focusSetter;
            // Both state properties read this system service again on each access, so they follow
            // changes the user makes in the system settings.
            _manager = OloApp.AppContext.GetSystemService(Android.Content.Context.AccessibilityService) as AccessibilityManager;
        }

        public IAdaFocusSetter FocusSetter { get; }
        public bool IsEnabled => _manager.IsEnabled;
        public bool IsTouchExploreEnabled => _manager.IsTouchExplorationEnabled;

        public void Announcement(string message, int milliseconds = 100)
        {
            // Nothing is sent while accessibility is off.
            if(IsEnabled)
            {
                var e = AccessibilityEvent.Obtain();
                e.EventType = EventTypes.Announcement;
                e.Text.Add(new Java.Lang.String(message));
                _manager.SendAccessibilityEvent(e);
            }
        }

        public void LayoutChanged()
        {
            // No op.
        }

        public void RemoveElementInFocusFromCache(string id)
        {
            // No op.
        }

        public bool RestoreElementInFocus(string id, int milliseconds = 750)
        {
            // No focus is ever saved, so restoring always counts as done.
            return true;
        }

        public void SaveElementInFocus(string id)
        {
            // No op.
        }

        public void Dispose()
        {
            FocusSetter?.Dispose();
        }
    }
}
