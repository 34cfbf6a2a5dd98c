/*
 * Abstraction that hands out a SQLite.SQLiteConnection.
 */
namespace SevenDays.Services
{
    public interface ISQLite
    {
        SQLite.SQLiteConnection GetConnection();
    }
}
