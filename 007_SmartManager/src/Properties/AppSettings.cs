namespace SmartManager.Properties
{
    /// <summary>
    /// The names of the app's colour resources, which App.setColors adds to the application's resources.
    /// </summary>
    public static class AppSettings
    {
        public const string MainColor = nameof(MainColor);
    }
}
