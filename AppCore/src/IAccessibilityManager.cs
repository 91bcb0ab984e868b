/*
 * Declares accessibility support: timed announcements, layout change notices, and saving and
 * restoring focused elements by id with a delay. It also exposes a focus setter and enabled flags.
 */
using AppCore.Accessibility;
using System;

namespace AppCore
{
    public interface IAccessibilityManager : IDisposable
    {
        void Announcement(string message, int milliseconds = 100);
        void LayoutChanged();
        void SaveElementInFocus(string id);
        bool RestoreElementInFocus(string id, int milliseconds = 750);
        void RemoveElementInFocusFromCache(string id);
        IAdaFocusSetter FocusSetter { get; }
        bool IsTouchExploreEnabled { get; }
        bool IsEnabled { get; }
    }
}
