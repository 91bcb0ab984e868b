// Stand-in for Xamarin.Android's runtime glue (Android.Runtime) and the framework's own constants
// (Android.Manifest, Android.Resource). Nothing is registered with a JVM.
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
        public bool Conditional { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        /// <summary>Resource ids are the designer's constants here; there is nothing to update.</summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }

    /// <summary>The framework's resource ids (android.R).</summary>
    public static class Resource
    {
        public static class Attribute
        {
            public const int ListChoiceIndicatorMultiple = 16843289;
            public const int ListChoiceIndicatorSingle = 16843290;
            public const int StateEnabled = 16842910;
            public const int StatePressed = 16842919;
        }

        public static class Id
        {
            public const int Content = 16908290;
        }
    }
}
