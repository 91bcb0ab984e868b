namespace AppCore.Helpers
{
    /// <summary>
    /// Keys of the language file's texts, named as the keys themselves.
    /// </summary>
    public static class StringResources
    {
        public const string Login_Title = "Login_Title";
        public const string DispatchSummary_Refresh_Loading = "DispatchSummary_Refresh_Loading";
        public const string DispatchSummary_Ada_OrderTrackingUpdated = "DispatchSummary_Ada_OrderTrackingUpdated";
        public const string DispatchSummary_OrderPlacedDescription = "DispatchSummary_OrderPlacedDescription";
    }
}
