/*
 * Lazily opens a Realm with schema version 23 on the first request and returns that same instance
 * afterwards, so every helper shares it.
 */
namespace SmartManager.Helpers
{
    using Realms;

    public class RealmHelper
    {
        static Realm _instance;
        public static Realm GetInstance()
        {
            if (_instance == null)
                _instance = Realm.GetInstance(getConfiguration());
            return _instance;
        }

        static RealmConfiguration getConfiguration()
        {
            var configuration = new RealmConfiguration
            {
                SchemaVersion = 23
            };
            return configuration;
        }
    }
}
