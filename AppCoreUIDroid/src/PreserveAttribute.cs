using System;

namespace AppCoreUI.Droid
{
    /// <summary>
    /// Tells the linker to keep the marked type (and with AllMembers, all its members), since
    /// bindings reach them only by reflection. The linker matches the attribute by name, so the
    /// app declares its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}
