using System.IO;
using SevenDays.Droid;
using SevenDays.Services;
using SQLite;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(SQLite_Android))]
namespace SevenDays.Droid
{
    /// <summary>
    /// The app's database file, SevenDays.db3, in the app's data folder.
    /// </summary>
    public class SQLite_Android : ISQLite
    {
        public SQLiteConnection GetConnection()
        {
            string path = Path.Combine(FileSystem.AppDataDirectory, "SevenDays.db3");
            return new SQLiteConnection(path);
        }
    }
}
