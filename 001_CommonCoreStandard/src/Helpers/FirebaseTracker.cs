namespace Common.CoreStandard.Helpers
{
    /// <summary>
    /// Analytics events. There is no analytics service here, so events go to the action log.
    /// </summary>
    public static class FirebaseTracker
    {
        public static void SendEvent(string category, string name, string value)
        {
            LogHelper.WriteToLog(category, name, value);
        }
    }
}
