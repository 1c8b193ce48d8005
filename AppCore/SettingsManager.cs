namespace AppCore
{
    /// <summary>
    /// What the app tells the library about itself at start-up.
    /// </summary>
    public static class SettingsManager
    {
        public static string Title { get; set; }
        public static string AppName { get; set; }
        public static string AppID { get; set; }
        public static string HelpText { get; set; }
    }
}
