/*
 * Exposes the SQLite connection that repositories obtain through dependency injection.
 */
using SQLite;

namespace Common.CoreStandard.Helpers
{
    public interface ISqLite
    {
        SQLiteConnection Connection { get; }
    }
}
