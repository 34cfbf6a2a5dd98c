/*
 * Wraps one SQLite connection, obtained from the platform's ISQLite implementation through the
 * Xamarin.Forms DependencyService, and handles every local read and write for the app's data: the
 * single user, habits and their reminders, groups, calendar entries, goals, metrics, friend
 * groups, and chat and motivation messages. It also seeds fixed lookup lists of countries and
 * workout activity types. Construction and DatabaseReset both create the tables first and then run
 * the seeding methods, each of which inspects its own table before writing. Every public method
 * takes one static lock around its queries, so calls from any thread or instance run one at a time
 * on the connection. Several queries filter on the UserID of the global user held by the running
 * App, and copies of group and habit names kept in goals, calendar entries and reminders are
 * rewritten by the matching update methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SevenDays.Models;
using Xamarin.Forms;
using SQLite;
using SevenDays.Helpers;

namespace SevenDays.Services
{
    /// <summary>
    /// Keeps no cached data of its own. Each call goes straight to sqlite-net's Table, Insert,
    /// Update, InsertOrReplace and Delete, and Update, InsertOrReplace and object Delete match rows
    /// by each model's primary key.
    /// </summary>
    public class DatabaseService
    {
        /// <summary>
        /// Set once in the constructor and used by every method. A reset rebuilds the tables on
        /// this same connection rather than opening a new one.
        /// </summary>
        private SQLiteConnection database;
        /// <summary>
        /// Static, so every DatabaseService instance locks on the same object and their operations
        /// are serialized against each other as well as across threads. A C# lock is re-entrant on
        /// the thread that holds it, and RestoreBackup relies on this when it calls UserGet and
        /// UserUpdate inside its own lock.
        /// </summary>
        private static object locker = new object();

        /// <summary>
        /// Builds the schema and seeds lookup data on every construction. Each seeding method
        /// checks its table first, so on an existing database only what its check finds missing is
        /// written, and user data in other tables is left alone.
        /// </summary>
        public DatabaseService(bool setup)
        {
            // The connection has to exist before CreateTables runs, because every later statement
            // in the constructor goes through this field.
            database = DependencyService.Get<ISQLite>().GetConnection();
            // Tables are created before any seeding because each AddDefaults method counts or
            // queries its own table first. On a fresh install that query would fail if the table
            // did not exist yet.
            CreateTables();

            // Add default values
            GroupAddDefaults();
            // Countries are rewritten when fewer than the full list of 195 rows is present.
            CountryAddDefaults();
            // Metrics are rewritten when fewer than 11 rows exist.
            MetricAddDefaults();
            // Workout types are rebuilt from scratch only when the row with ID 85 is missing.
            WorkoutActivityTypeAddDefaults();
            // Motivation messages are seeded only into an empty table, so restored or added
            // messages are never overwritten.
            MotivationMessagesAddDefaults();
        }

        /// <summary>
        /// Drops and rebuilds every model table, then reseeds the defaults exactly as the
        /// constructor does. With the default true, the user table goes too and is recreated empty,
        /// so UserGet returns null afterwards. Passing false keeps the user row while habits,
        /// calendar entries, goals, groups, chat and the rest are cleared.
        /// </summary>
        public void DatabaseReset(bool dropUserTable = true)
        {
            // Dropping has to happen before CreateTables. Creating first would change nothing,
            // because CreateTable leaves an existing table and its rows in place.
            DropTables(dropUserTable);
            CreateTables();

            // Add default values
            GroupAddDefaults();
            // Seeding order only matters in that each call needs its table to exist; no default
            // set reads another table.
            CountryAddDefaults();
            MetricAddDefaults();
            WorkoutActivityTypeAddDefaults();
            MotivationMessagesAddDefaults();
        }

        /// <summary>
        /// Creates one table per model under the lock. sqlite-net's CreateTable leaves an existing
        /// table and its rows untouched, so running this on every start does not disturb stored
        /// data.
        /// </summary>
        private void CreateTables()
        {
            lock (locker)
            {
                database.CreateTable<UserModel>();
                database.CreateTable<HabitModel>();
                database.CreateTable<HabitReminderModel>();
                database.CreateTable<GroupModel>();
                database.CreateTable<CalendarModel>();
                database.CreateTable<CountryModel>();
                database.CreateTable<GoalModel>();
                database.CreateTable<MetricModel>();
                database.CreateTable<FriendsGroupModel>();
                database.CreateTable<WorkoutActivityTypeModel>();
                database.CreateTable<ChatMessageModel>();
                database.CreateTable<MotivationMessageModel>();
            }
        }

        /// <summary>
        /// Drops the same set of tables that CreateTables creates. The flag only decides the
        /// UserModel table; all other tables are always dropped.
        /// </summary>
        private void DropTables(bool dropUserTable = true)
        {
            lock (locker)
            {
                if (dropUserTable)
                {
                    // With dropUserTable false this line is skipped, so the stored user row
                    // survives and UserGet still returns it after the reset.
                    database.DropTable<UserModel>();
                }

                database.DropTable<HabitModel>();
                database.DropTable<HabitReminderModel>();
                database.DropTable<GroupModel>();
                database.DropTable<CalendarModel>();
                database.DropTable<CountryModel>();
                database.DropTable<GoalModel>();
                database.DropTable<MetricModel>();
                database.DropTable<FriendsGroupModel>();
                database.DropTable<WorkoutActivityTypeModel>();
                database.DropTable<ChatMessageModel>();
                database.DropTable<MotivationMessageModel>();
            }
        }

        /// <summary>
        /// Returns the first user row, or null when the table is empty, for example after a full
        /// reset. UserInsert keeps the table to at most one row, so FirstOrDefault needs no
        /// ordering to pick the right user.
        /// </summary>
        public UserModel UserGet()
        {
            lock (locker)
            {
                // There is only ever one user
                return database.Table<UserModel>().FirstOrDefault();
            }
        }

        /// <summary>
        /// Deletes every existing user row before inserting, so when this returns the table holds
        /// exactly the user passed in. Calling it twice with different users leaves only the
        /// second.
        /// </summary>
        public int UserInsert(UserModel user)
        {
            lock (locker)
            {
                // Remove in the unlikely event that the users database wasn't cleared on logout
                database.Table<UserModel>().Delete(n => true);

                // Insert returns the number of rows added, which is passed back to the caller.
                return database.Insert(user);
            }
        }

        /// <summary>
        /// Update matches the stored row by the model's primary key and returns the number of rows
        /// changed. That is 0 if no stored user has that key, because Update never inserts.
        /// </summary>
        public int UserUpdate(UserModel user)
        {
            lock (locker)
            {
                return database.Update(user);
            }
        }

        /// <summary>
        /// Seeds 195 countries with fixed IDs 1 to 195. The count check runs before the lock is
        /// taken. If any rows are missing, say 190 are present, every country is written again.
        /// InsertOrReplace overwrites a row whose key already exists instead of adding a duplicate,
        /// so the table ends with all 195 rows.
        /// </summary>
        private void CountryAddDefaults()
        {
            // The threshold equals the number of entries written below. If the list changes, this
            // number must change with it, or the seeding will either run on every start or never
            // top the table up.
            if (database.Table<CountryModel>().Count() < 195)
            {
                lock (locker)
                {
                    // IDs are fixed rather than generated, so a CountryID stored on the user row
                    // keeps naming the same country however often the list is rewritten.
                    database.InsertOrReplace(new CountryModel { CountryID = 1, Name = "Afghanistan" });
                    database.InsertOrReplace(new CountryModel { CountryID = 2, Name = "Albania" });
                    database.InsertOrReplace(new CountryModel { CountryID = 3, Name = "Algeria" });
                    database.InsertOrReplace(new CountryModel { CountryID = 4, Name = "Andorra" });
                    database.InsertOrReplace(new CountryModel { CountryID = 5, Name = "Angola" });
                    database.InsertOrReplace(new CountryModel { CountryID = 6, Name = "Antigua and Barbuda" });
                    database.InsertOrReplace(new CountryModel { CountryID = 7, Name = "Argentina" });
                    database.InsertOrReplace(new CountryModel { CountryID = 8, Name = "Armenia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 9, Name = "Australia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 10, Name = "Austria" });
                    database.InsertOrReplace(new CountryModel { CountryID = 11, Name = "Azerbaijan" });
                    database.InsertOrReplace(new CountryModel { CountryID = 12, Name = "Bahamas" });
                    database.InsertOrReplace(new CountryModel { CountryID = 13, Name = "Bahrain" });
                    database.InsertOrReplace(new CountryModel { CountryID = 14, Name = "Bangladesh" });
                    database.InsertOrReplace(new CountryModel { CountryID = 15, Name = "Barbados" });
                    database.InsertOrReplace(new CountryModel { CountryID = 16, Name = "Belarus" });
                    database.InsertOrReplace(new CountryModel { CountryID = 17, Name = "Belgium" });
                    database.InsertOrReplace(new CountryModel { CountryID = 18, Name = "Belize" });
                    database.InsertOrReplace(new CountryModel { CountryID = 19, Name = "Benin" });
                    database.InsertOrReplace(new CountryModel { CountryID = 20, Name = "Bhutan" });
                    database.InsertOrReplace(new CountryModel { CountryID = 21, Name = "Bolivia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 22, Name = "Bosnia and Herzegovina" });
                    database.InsertOrReplace(new CountryModel { CountryID = 23, Name = "Botswana" });
                    database.InsertOrReplace(new CountryModel { CountryID = 24, Name = "Brazil" });
                    database.InsertOrReplace(new CountryModel { CountryID = 25, Name = "Brunei" });
                    database.InsertOrReplace(new CountryModel { CountryID = 26, Name = "Bulgaria" });
                    database.InsertOrReplace(new CountryModel { CountryID = 27, Name = "Burkina Faso" });
                    database.InsertOrReplace(new CountryModel { CountryID = 28, Name = "Burundi" });
                    database.InsertOrReplace(new CountryModel { CountryID = 29, Name = "Côte d'Ivoire" });
                    database.InsertOrReplace(new CountryModel { CountryID = 30, Name = "Cabo Verde" });
                    database.InsertOrReplace(new CountryModel { CountryID = 31, Name = "Cambodia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 32, Name = "Cameroon" });
                    database.InsertOrReplace(new CountryModel { CountryID = 33, Name = "Canada" });
                    database.InsertOrReplace(new CountryModel { CountryID = 34, Name = "Central African Republic" });
                    database.InsertOrReplace(new CountryModel { CountryID = 35, Name = "Chad" });
                    database.InsertOrReplace(new CountryModel { CountryID = 36, Name = "Chile" });
                    database.InsertOrReplace(new CountryModel { CountryID = 37, Name = "China" });
                    database.InsertOrReplace(new CountryModel { CountryID = 38, Name = "Colombia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 39, Name = "Comoros" });
                    database.InsertOrReplace(new CountryModel { CountryID = 40, Name = "Congo (Congo-Brazzaville)" });
                    database.InsertOrReplace(new CountryModel { CountryID = 41, Name = "Costa Rica" });
                    database.InsertOrReplace(new CountryModel { CountryID = 42, Name = "Croatia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 43, Name = "Cuba" });
                    database.InsertOrReplace(new CountryModel { CountryID = 44, Name = "Cyprus" });
                    database.InsertOrReplace(new CountryModel { CountryID = 45, Name = "Czechia (Czech Republic)" });
                    database.InsertOrReplace(new CountryModel { CountryID = 46, Name = "Democratic Republic of the Congo" });
                    database.InsertOrReplace(new CountryModel { CountryID = 47, Name = "Denmark" });
                    database.InsertOrReplace(new CountryModel { CountryID = 48, Name = "Djibouti" });
                    database.InsertOrReplace(new CountryModel { CountryID = 49, Name = "Dominica" });
                    database.InsertOrReplace(new CountryModel { CountryID = 50, Name = "Dominican Republic" });
                    database.InsertOrReplace(new CountryModel { CountryID = 51, Name = "Ecuador" });
                    database.InsertOrReplace(new CountryModel { CountryID = 52, Name = "Egypt" });
                    database.InsertOrReplace(new CountryModel { CountryID = 53, Name = "El Salvador" });
                    database.InsertOrReplace(new CountryModel { CountryID = 54, Name = "Equatorial Guinea" });
                    database.InsertOrReplace(new CountryModel { CountryID = 55, Name = "Eritrea" });
                    database.InsertOrReplace(new CountryModel { CountryID = 56, Name = "Estonia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 57, Name = "Eswatini (fmr. Swaziland)" });
                    database.InsertOrReplace(new CountryModel { CountryID = 58, Name = "Ethiopia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 59, Name = "Fiji" });
                    database.InsertOrReplace(new CountryModel { CountryID = 60, Name = "Finland" });
                    database.InsertOrReplace(new CountryModel { CountryID = 61, Name = "France" });
                    database.InsertOrReplace(new CountryModel { CountryID = 62, Name = "Gabon" });
                    database.InsertOrReplace(new CountryModel { CountryID = 63, Name = "Gambia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 64, Name = "Georgia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 65, Name = "Germany" });
                    database.InsertOrReplace(new CountryModel { CountryID = 66, Name = "Ghana" });
                    database.InsertOrReplace(new CountryModel { CountryID = 67, Name = "Greece" });
                    database.InsertOrReplace(new CountryModel { CountryID = 68, Name = "Grenada" });
                    database.InsertOrReplace(new CountryModel { CountryID = 69, Name = "Guatemala" });
                    database.InsertOrReplace(new CountryModel { CountryID = 70, Name = "Guinea" });
                    database.InsertOrReplace(new CountryModel { CountryID = 71, Name = "Guinea-Bissau" });
                    database.InsertOrReplace(new CountryModel { CountryID = 72, Name = "Guyana" });
                    database.InsertOrReplace(new CountryModel { CountryID = 73, Name = "Haiti" });
                    database.InsertOrReplace(new CountryModel { CountryID = 74, Name = "Holy See" });
                    database.InsertOrReplace(new CountryModel { CountryID = 75, Name = "Honduras" });
                    database.InsertOrReplace(new CountryModel { CountryID = 76, Name = "Hungary" });
                    database.InsertOrReplace(new CountryModel { CountryID = 77, Name = "Iceland" });
                    database.InsertOrReplace(new CountryModel { CountryID = 78, Name = "India" });
                    database.InsertOrReplace(new CountryModel { CountryID = 79, Name = "Indonesia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 80, Name = "Iran" });
                    database.InsertOrReplace(new CountryModel { CountryID = 81, Name = "Iraq" });
                    database.InsertOrReplace(new CountryModel { CountryID = 82, Name = "Ireland" });
                    database.InsertOrReplace(new CountryModel { CountryID = 83, Name = "Israel" });
                    database.InsertOrReplace(new CountryModel { CountryID = 84, Name = "Italy" });
                    database.InsertOrReplace(new CountryModel { CountryID = 85, Name = "Jamaica" });
                    database.InsertOrReplace(new CountryModel { CountryID = 86, Name = "Japan" });
                    database.InsertOrReplace(new CountryModel { CountryID = 87, Name = "Jordan" });
                    database.InsertOrReplace(new CountryModel { CountryID = 88, Name = "Kazakhstan" });
                    database.InsertOrReplace(new CountryModel { CountryID = 89, Name = "Kenya" });
                    database.InsertOrReplace(new CountryModel { CountryID = 90, Name = "Kiribati" });
                    database.InsertOrReplace(new CountryModel { CountryID = 91, Name = "Kuwait" });
                    database.InsertOrReplace(new CountryModel { CountryID = 92, Name = "Kyrgyzstan" });
                    database.InsertOrReplace(new CountryModel { CountryID = 93, Name = "Laos" });
                    database.InsertOrReplace(new CountryModel { CountryID = 94, Name = "Latvia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 95, Name = "Lebanon" });
                    database.InsertOrReplace(new CountryModel { CountryID = 96, Name = "Lesotho" });
                    database.InsertOrReplace(new CountryModel { CountryID = 97, Name = "Liberia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 98, Name = "Libya" });
                    database.InsertOrReplace(new CountryModel { CountryID = 99, Name = "Liechtenstein" });
                    database.InsertOrReplace(new CountryModel { CountryID = 100, Name = "Lithuania" });
                    database.InsertOrReplace(new CountryModel { CountryID = 101, Name = "Luxembourg" });
                    database.InsertOrReplace(new CountryModel { CountryID = 102, Name = "Madagascar" });
                    database.InsertOrReplace(new CountryModel { CountryID = 103, Name = "Malawi" });
                    database.InsertOrReplace(new CountryModel { CountryID = 104, Name = "Malaysia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 105, Name = "Maldives" });
                    database.InsertOrReplace(new CountryModel { CountryID = 106, Name = "Mali" });
                    database.InsertOrReplace(new CountryModel { CountryID = 107, Name = "Malta" });
                    database.InsertOrReplace(new CountryModel { CountryID = 108, Name = "Marshall Islands" });
                    database.InsertOrReplace(new CountryModel { CountryID = 109, Name = "Mauritania" });
                    database.InsertOrReplace(new CountryModel { CountryID = 110, Name = "Mauritius" });
                    database.InsertOrReplace(new CountryModel { CountryID = 111, Name = "Mexico" });
                    database.InsertOrReplace(new CountryModel { CountryID = 112, Name = "Micronesia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 113, Name = "Moldova" });
                    database.InsertOrReplace(new CountryModel { CountryID = 114, Name = "Monaco" });
                    database.InsertOrReplace(new CountryModel { CountryID = 115, Name = "Mongolia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 116, Name = "Montenegro" });
                    database.InsertOrReplace(new CountryModel { CountryID = 117, Name = "Morocco" });
                    database.InsertOrReplace(new CountryModel { CountryID = 118, Name = "Mozambique" });
                    database.InsertOrReplace(new CountryModel { CountryID = 119, Name = "Myanmar (formerly Burma)" });
                    database.InsertOrReplace(new CountryModel { CountryID = 120, Name = "Namibia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 121, Name = "Nauru" });
                    database.InsertOrReplace(new CountryModel { CountryID = 122, Name = "Nepal" });
                    database.InsertOrReplace(new CountryModel { CountryID = 123, Name = "Netherlands" });
                    database.InsertOrReplace(new CountryModel { CountryID = 124, Name = "New Zealand" });
                    database.InsertOrReplace(new CountryModel { CountryID = 125, Name = "Nicaragua" });
                    database.InsertOrReplace(new CountryModel { CountryID = 126, Name = "Niger" });
                    database.InsertOrReplace(new CountryModel { CountryID = 127, Name = "Nigeria" });
                    database.InsertOrReplace(new CountryModel { CountryID = 128, Name = "North Korea" });
                    database.InsertOrReplace(new CountryModel { CountryID = 129, Name = "North Macedonia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 130, Name = "Norway" });
                    database.InsertOrReplace(new CountryModel { CountryID = 131, Name = "Oman" });
                    database.InsertOrReplace(new CountryModel { CountryID = 132, Name = "Pakistan" });
                    database.InsertOrReplace(new CountryModel { CountryID = 133, Name = "Palau" });
                    database.InsertOrReplace(new CountryModel { CountryID = 134, Name = "Palestine State" });
                    database.InsertOrReplace(new CountryModel { CountryID = 135, Name = "Panama" });
                    database.InsertOrReplace(new CountryModel { CountryID = 136, Name = "Papua New Guinea" });
                    database.InsertOrReplace(new CountryModel { CountryID = 137, Name = "Paraguay" });
                    database.InsertOrReplace(new CountryModel { CountryID = 138, Name = "Peru" });
                    database.InsertOrReplace(new CountryModel { CountryID = 139, Name = "Philippines" });
                    database.InsertOrReplace(new CountryModel { CountryID = 140, Name = "Poland" });
                    database.InsertOrReplace(new CountryModel { CountryID = 141, Name = "Portugal" });
                    database.InsertOrReplace(new CountryModel { CountryID = 142, Name = "Qatar" });
                    database.InsertOrReplace(new CountryModel { CountryID = 143, Name = "Romania" });
                    database.InsertOrReplace(new CountryModel { CountryID = 144, Name = "Russia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 145, Name = "Rwanda" });
                    database.InsertOrReplace(new CountryModel { CountryID = 146, Name = "Saint Kitts and Nevis" });
                    database.InsertOrReplace(new CountryModel { CountryID = 147, Name = "Saint Lucia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 148, Name = "Saint Vincent and the Grenadines" });
                    database.InsertOrReplace(new CountryModel { CountryID = 149, Name = "Samoa" });
                    database.InsertOrReplace(new CountryModel { CountryID = 150, Name = "San Marino" });
                    database.InsertOrReplace(new CountryModel { CountryID = 151, Name = "Sao Tome and Principe" });
                    database.InsertOrReplace(new CountryModel { CountryID = 152, Name = "Saudi Arabia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 153, Name = "Senegal" });
                    database.InsertOrReplace(new CountryModel { CountryID = 154, Name = "Serbia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 155, Name = "Seychelles" });
                    database.InsertOrReplace(new CountryModel { CountryID = 156, Name = "Sierra Leone" });
                    database.InsertOrReplace(new CountryModel { CountryID = 157, Name = "Singapore" });
                    database.InsertOrReplace(new CountryModel { CountryID = 158, Name = "Slovakia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 159, Name = "Slovenia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 160, Name = "Solomon Islands" });
                    database.InsertOrReplace(new CountryModel { CountryID = 161, Name = "Somalia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 162, Name = "South Africa" });
                    database.InsertOrReplace(new CountryModel { CountryID = 163, Name = "South Korea" });
                    database.InsertOrReplace(new CountryModel { CountryID = 164, Name = "South Sudan" });
                    database.InsertOrReplace(new CountryModel { CountryID = 165, Name = "Spain" });
                    database.InsertOrReplace(new CountryModel { CountryID = 166, Name = "Sri Lanka" });
                    database.InsertOrReplace(new CountryModel { CountryID = 167, Name = "Sudan" });
                    database.InsertOrReplace(new CountryModel { CountryID = 168, Name = "Suriname" });
                    database.InsertOrReplace(new CountryModel { CountryID = 169, Name = "Sweden" });
                    database.InsertOrReplace(new CountryModel { CountryID = 170, Name = "Switzerland" });
                    database.InsertOrReplace(new CountryModel { CountryID = 171, Name = "Syria" });
                    database.InsertOrReplace(new CountryModel { CountryID = 172, Name = "Tajikistan" });
                    database.InsertOrReplace(new CountryModel { CountryID = 173, Name = "Tanzania" });
                    database.InsertOrReplace(new CountryModel { CountryID = 174, Name = "Thailand" });
                    database.InsertOrReplace(new CountryModel { CountryID = 175, Name = "Timor-Leste" });
                    database.InsertOrReplace(new CountryModel { CountryID = 176, Name = "Togo" });
                    database.InsertOrReplace(new CountryModel { CountryID = 177, Name = "Tonga" });
                    database.InsertOrReplace(new CountryModel { CountryID = 178, Name = "Trinidad and Tobago" });
                    database.InsertOrReplace(new CountryModel { CountryID = 179, Name = "Tunisia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 180, Name = "Turkey" });
                    database.InsertOrReplace(new CountryModel { CountryID = 181, Name = "Turkmenistan" });
                    database.InsertOrReplace(new CountryModel { CountryID = 182, Name = "Tuvalu" });
                    database.InsertOrReplace(new CountryModel { CountryID = 183, Name = "Uganda" });
                    database.InsertOrReplace(new CountryModel { CountryID = 184, Name = "Ukraine" });
                    database.InsertOrReplace(new CountryModel { CountryID = 185, Name = "United Arab Emirates" });
                    database.InsertOrReplace(new CountryModel { CountryID = 186, Name = "United Kingdom" });
                    database.InsertOrReplace(new CountryModel { CountryID = 187, Name = "United States of America" });
                    database.InsertOrReplace(new CountryModel { CountryID = 188, Name = "Uruguay" });
                    database.InsertOrReplace(new CountryModel { CountryID = 189, Name = "Uzbekistan" });
                    database.InsertOrReplace(new CountryModel { CountryID = 190, Name = "Vanuatu" });
                    database.InsertOrReplace(new CountryModel { CountryID = 191, Name = "Venezuela" });
                    database.InsertOrReplace(new CountryModel { CountryID = 192, Name = "Vietnam" });
                    database.InsertOrReplace(new CountryModel { CountryID = 193, Name = "Yemen" });
                    database.InsertOrReplace(new CountryModel { CountryID = 194, Name = "Zambia" });
                    database.InsertOrReplace(new CountryModel { CountryID = 195, Name = "Zimbabwe" });
                }
            }
        }

        /// <summary>
        /// Returns every country in table order with no sorting, unlike GroupGetList, which orders
        /// by name.
        /// </summary>
        public List<CountryModel> CountryGetList()
        {
            lock (locker)
            {
                return database.Table<CountryModel>().ToList();
            }
        }

        // Create default groups
        private void GroupAddDefaults()
        {
            // Only add defaults when none exist
            if (database.Table<GroupModel>().Count() == 0)
            {
                // Groups are seeded only into an empty table, using plain Insert. Once any group
                // row exists, even a single renamed or user-added one, nothing here runs, so user
                // changes to groups are never overwritten.
                lock (locker)
                {
                    // Add data
                    database.Insert(new GroupModel { GroupID = 1, UserID = 0, Name = "-- No Category --" });
                    // Default groups carry UserID 0. GroupGetList does not filter on UserID, so
                    // these rows appear alongside any groups a user adds.
                    database.Insert(new GroupModel { GroupID = 2, UserID = 0, Name = "Business" });
                    database.Insert(new GroupModel { GroupID = 3, UserID = 0, Name = "Chores" });
                    database.Insert(new GroupModel { GroupID = 4, UserID = 0, Name = "Education" });
                    database.Insert(new GroupModel { GroupID = 5, UserID = 0, Name = "Family & Friends" });
                    database.Insert(new GroupModel { GroupID = 6, UserID = 0, Name = "Finance" });
                    database.Insert(new GroupModel { GroupID = 7, UserID = 0, Name = "Health & Fitness" });
                    database.Insert(new GroupModel { GroupID = 8, UserID = 0, Name = "Hobbies" });
                    database.Insert(new GroupModel { GroupID = 9, UserID = 0, Name = "Home Life" });
                    database.Insert(new GroupModel { GroupID = 10, UserID = 0, Name = "Environmental" });
                    database.Insert(new GroupModel { GroupID = 11, UserID = 0, Name = "Achievements" });
                }
            }
        }

        // Get list of all Groups
        public List<GroupModel> GroupGetList()
        {
            // Sorting by name places "-- No Category --" ahead of the lettered names, because '-'
            // comes before letters in SQLite's default binary comparison. Rows of every UserID are
            // returned.
            lock (locker)
            {
                // Get list
                return database.Table<GroupModel>().OrderBy(n => n.Name).ToList();
            }
        }

        // Add a group
        public void GroupAdd(GroupModel group)
        {
            // Adds the group only if no row already has exactly the same name. Comparison uses
            // SQLite '=' with its default binary collation, so "Hobbies" and "hobbies" count as
            // different names. On a duplicate the method returns silently and the passed object's
            // GroupID is not set.
            lock (locker)
            {
                // Check for existing group name
                if(database.Table<GroupModel>().Where(n => n.Name == group.Name).FirstOrDefault() == null)
                {
                    // Get next id
                    int next = 1;
                    // The new ID is the current highest GroupID plus one, and an empty table
                    // starts at 1. With only the eleven defaults present the next group gets 12.
                    // If the highest group is deleted, its number is handed out again: deleting 12
                    // and adding a group gives 12 once more.
                    GroupModel c = database.Table<GroupModel>().OrderByDescending(n => n.GroupID).FirstOrDefault();
                    if (c != null)
                        next = c.GroupID + 1;

                    // Save
                    group.GroupID = next;
                    // GroupID is assigned on the caller's object before Insert, so the caller can
                    // read the new ID from it afterwards.
                    database.Insert(group);
                }
            }
        }

        // Update a group
        public int GroupUpdate(GroupModel group)
        {
            // Saves a renamed group and first copies the new name into the rows that keep their
            // own copy of it: goals whose GroupID matches, and calendar entries of every habit in
            // the group. Habit rows themselves are not rewritten. The group is saved last with
            // InsertOrReplace, so a group whose ID is not stored yet is added rather than ignored.
            lock (locker)
            {
                // Update goals that have linked group
                foreach (GoalModel goal in database.Table<GoalModel>().Where(n => n.GroupID == group.GroupID))
                {
                    // Goals store GroupName themselves, so without this loop they would keep
                    // showing the old name after a rename.
                    goal.GroupName = group.Name;
                    database.Update(goal);
                }

                // Update habits
                foreach (HabitModel habit in database.Table<HabitModel>().Where(n => n.GroupID == group.GroupID))
                {
                    // Calendar entries are found through each habit's HabitID rather than by
                    // GroupID, so this runs one query per habit in the group.
                    foreach (CalendarModel calentry in database.Table<CalendarModel>().Where(n => n.HabitID == habit.HabitID))
                    {
                        calentry.GroupName = group.Name;
                        database.Update(calentry);
                    }
                }

                // Save
                return database.InsertOrReplace(group);
            }
        }

        // Delete a group
        public int GroupDelete(int groupID)
        {
            // Removes only the group row. Goals, habits and calendar entries that carry this
            // GroupID or its name are left as they are. Returns the number of rows deleted, 0 when
            // the ID was not present.
            lock (locker)
            {
                // Delete
                return database.Table<GroupModel>().Delete(n => n.GroupID == groupID);
            }
        }

        /// <summary>
        /// Returns null when no habit has this ID.
        /// </summary>
        public HabitModel HabitGet(int habitID)
        {
            lock (locker)
            {
                // Get habbit
                return database.Table<HabitModel>().Where(n => n.HabitID == habitID).FirstOrDefault();

            }
        }

        /// <summary>
        /// Assigns the next HabitID as the highest existing ID plus one (1 for an empty table),
        /// inserts the habit, then reads the row back by that ID. The caller receives the stored
        /// row rather than the object it passed in, though that object also carries the new ID.
        /// </summary>
        public HabitModel HabitAdd(HabitModel habit)
        {
            lock (locker)
            {
                int next = 1;
                HabitModel m = database.Table<HabitModel>().OrderByDescending(n => n.HabitID).FirstOrDefault();
                if (m != null)
                    next = m.HabitID + 1;

                // Save
                habit.HabitID = next;
                database.Insert(habit);

                // The read-back runs inside the same lock as the insert, so no other call through
                // this class can add a habit with the same computed ID in between.
                return database.Table<HabitModel>().Where(n => n.HabitID == next).FirstOrDefault();
            }
        }

        /// <summary>
        /// Writes the habit row only. The copies of its name in calendar entries and reminders stay
        /// as they were until UpdateCalendarEntryBasics and UpdateHabitReminderBasics are called.
        /// </summary>
        public int HabitUpdate(HabitModel habit)
        {
            lock (locker)
            {
                return database.Update(habit);
            }
        }

        /// <summary>
        /// Copies the habit's current name into every reminder linked to its HabitID, so reminders
        /// reflect a rename saved through HabitUpdate. Reminders are selected by HabitID alone,
        /// without the UserID filter that HabitReminderList applies.
        /// </summary>
        public void UpdateHabitReminderBasics(HabitModel habit)
        {
            lock (locker)
            {
                // Get all reminders for habit
                List<HabitReminderModel> remlist = database.Table<HabitReminderModel>().Where(n => n.HabitID == habit.HabitID).ToList();

                // Update values for each reminder
                foreach (HabitReminderModel rem in remlist)
                {
                    rem.HabitID = habit.HabitID;
                    rem.HabitName = habit.Name;
                    database.Update(rem);
                }
            }
        }

        /// <summary>
        /// Removes child rows before the habit: its calendar entries, then its reminders, then the
        /// habit itself. The returned count covers only the habit row, so 1 means the habit existed
        /// and 0 that it did not, however many entries and reminders went with it.
        /// </summary>
        public int HabitDelete(int habitID)
        {
            lock (locker)
            {
                // Delete any calendar habit entries with habitid
                database.Table<CalendarModel>().Delete(n => n.HabitID == habitID);

                // Delete any reminders
                database.Table<HabitReminderModel>().Delete(n => n.HabitID == habitID);

                // Delete habit
                return database.Table<HabitModel>().Delete(n => n.HabitID == habitID);
            }
        }

        /// <summary>
        /// Deletes every habit whose Complete flag is false, for all users, and returns how many
        /// went. Their calendar entries and reminders are not touched. HabitList returns only
        /// Complete habits, so the removed rows are ones that list never shows.
        /// </summary>
        public int HabitDeleteIncomplete()
        {
            lock (locker)
            {
                return database.Table<HabitModel>().Delete(n => n.Complete == false);
            }
        }

        /// <summary>
        /// Requires App.GlobalUser to be set, because its UserID is read for the query. Only habits
        /// with Complete true are returned, in table order.
        /// </summary>
        public List<HabitModel> HabitList()
        {
            lock (locker)
            {
                // Return list of Habits for user only
                return database.Table<HabitModel>().Where(n => n.Complete && n.UserID == ((App)Application.Current).GlobalUser.UserID).ToList();
            }
        }

        /// <summary>
        /// Returns null when no goal matches. For a found goal the ImageUrl must be non-null,
        /// because StartsWith is called on it directly.
        /// </summary>
        public GoalModel GoalGet(int goalID)
        {
            lock (locker)
            {
                // Get one goals
                GoalModel goal = database.Table<GoalModel>().Where(n => n.GoalID == goalID).FirstOrDefault();
                if (goal != null)
                {
                    // Only names starting with "icons8-" are changed, and every hyphen in them is
                    // removed, so "icons8-run-50" becomes "icons8run50". The change is made on the
                    // returned object only; the stored row keeps the hyphenated value because
                    // nothing is written back here.
                    if (goal.ImageUrl.StartsWith("icons8-"))
                        goal.ImageUrl = goal.ImageUrl.Replace("-", "");
                }
                return goal;

            }
        }

        /// <summary>
        /// Uses the same ID scheme as HabitAdd: with goals 1, 2 and 5 stored, the new goal gets 6.
        /// The inserted row is then read back by that ID and returned.
        /// </summary>
        public GoalModel GoalAdd(GoalModel goal)
        {
            lock (locker)
            {
                int next = 1;
                GoalModel m = database.Table<GoalModel>().OrderByDescending(n => n.GoalID).FirstOrDefault();
                if (m != null)
                    next = m.GoalID + 1;

                // Save
                goal.GoalID = next;
                database.Insert(goal);

                return database.Table<GoalModel>().Where(n => n.GoalID == next).FirstOrDefault();
            }
        }

        /// <summary>
        /// Update matches on GoalID and returns 0 if no such goal is stored, since it never
        /// inserts.
        /// </summary>
        public int GoalUpdate(GoalModel goal)
        {
            lock (locker)
            {
                return database.Update(goal);
            }
        }

        /// <summary>
        /// Deletes the goal row by ID and returns the count removed.
        /// </summary>
        public int GoalDelete(int goalID)
        {
            lock (locker)
            {
                return database.Table<GoalModel>().Delete(n => n.GoalID == goalID);
            }
        }

        /// <summary>
        /// Removes every goal whose Complete flag is false, across all users, not only the global
        /// user's.
        /// </summary>
        public int GoalDeleteIncomplete()
        {
            lock (locker)
            {
                return database.Table<GoalModel>().Delete(n => n.Complete == false);
            }
        }

        /// <summary>
        /// Returns the global user's goals, whether complete or not (unlike HabitList), with the
        /// same in-memory icon name change that GoalGet applies.
        /// </summary>
        public List<GoalModel> GoalList()
        {
            lock (locker)
            {
                List<GoalModel> list = database.Table<GoalModel>().Where(n => n.UserID == ((App)Application.Current).GlobalUser.UserID).ToList();
                // ToList never returns null, so the first test always passes, and the Count test
                // skips the icon scan for a user with no goals.
                if (list != null && list.Count() > 0)
                {
                    // Correct outdated icons
                    if (list.Exists(n => n.ImageUrl.StartsWith("icons8-")))
                    {
                        foreach (var goal in list)
                        {
                            // Each call repeats the change because stored rows are never corrected
                            // here. If one of these goals is later passed to GoalUpdate, the
                            // hyphen-free name is what gets saved.
                            if (goal.ImageUrl.StartsWith("icons8-"))
                                goal.ImageUrl = goal.ImageUrl.Replace("-", "");
                        }
                    }
                }
                // Return list of goals for user only
                return list;
            }
        }

        /// <summary>
        /// Adds a metric only when no stored metric has exactly the same name. Otherwise it returns
        /// silently without setting MetricID. IDs follow the highest-plus-one rule, so with the
        /// defaults 0 to 10 present, the first added metric gets 11.
        /// </summary>
        public void MetricAdd(MetricModel metric)
        {
            lock (locker)
            {
                // Check for existing metric name
                if (database.Table<MetricModel>().Where(n => n.Name == metric.Name).FirstOrDefault() == null)
                {
                    // Get next id
                    int next = 1;
                    MetricModel c = database.Table<MetricModel>().OrderByDescending(n => n.MetricID).FirstOrDefault();
                    if (c != null)
                        next = c.MetricID + 1;

                    // Save
                    metric.MetricID = next;
                    database.Insert(metric);
                }
            }
        }

        /// <summary>
        /// InsertOrReplace adds a metric whose key is not stored yet and overwrites one that is.
        /// Unlike MetricAdd, it makes no name check, so two metrics can end up with the same name
        /// this way.
        /// </summary>
        public int MetricUpdate(MetricModel metric)
        {
            lock (locker)
            {
                return database.InsertOrReplace(metric);
            }
        }

        /// <summary>
        /// Removes the metric row only and returns 0 when the ID was not present.
        /// </summary>
        public int MetricDelete(int metricID)
        {
            lock (locker)
            {
                return database.Table<MetricModel>().Delete(n => n.MetricID == metricID);
            }
        }

        /// <summary>
        /// Returns null when absent. ID 0 is the seeded "-- No Metric --" entry.
        /// </summary>
        public MetricModel MetricGet(int metricID)
        {
            lock (locker)
            {
                return database.Table<MetricModel>().Where(n => n.MetricID == metricID).FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns every metric in table order, defaults and added ones alike.
        /// </summary>
        public List<MetricModel> MetricList()
        {
            lock (locker)
            {
                // Return all Metrics
                return database.Table<MetricModel>().ToList();
            }
        }

        /// <summary>
        /// Returns the habit's calendar entries whose Metric is not null, for any UserID, in table
        /// order.
        /// </summary>
        public List<CalendarModel> MetricCalendarEntries(int habitID)
        {
            lock (locker)
            {
                // Find calendar entries for habit with a metric assigned
                return database.Table<CalendarModel>().Where(n => n.HabitID == habitID && n.Metric != null).ToList();
            }
        }

        /// <summary>
        /// Seeds eleven metrics with IDs 0 to 10. The count check runs before the lock, and with
        /// fewer than 11 rows every default is rewritten through InsertOrReplace. Each row has a
        /// Group value from 1 to 4 that it shares with its neighbours; for example Miles,
        /// Kilometers and Steps all carry Group 1.
        /// </summary>
        private void MetricAddDefaults()
        {
            // The check counts rows, not which IDs are present. If a user adds a metric (ID 11)
            // and a default row is then removed, the count is still 11, so no reseed happens and
            // the missing default stays missing.
            if (database.Table<MetricModel>().Count() < 11)
            {
                lock (locker)
                {
                    database.InsertOrReplace(new MetricModel { MetricID = 0, Group = 1, Name = "-- No Metric --" });
                    database.InsertOrReplace(new MetricModel { MetricID = 1, Group = 1, Name = "Miles" });
                    database.InsertOrReplace(new MetricModel { MetricID = 2, Group = 1, Name = "Kilometers" });
                    database.InsertOrReplace(new MetricModel { MetricID = 3, Group = 1, Name = "Steps" });
                    database.InsertOrReplace(new MetricModel { MetricID = 4, Group = 2, Name = "Stones" });
                    database.InsertOrReplace(new MetricModel { MetricID = 5, Group = 2, Name = "KGs" });
                    database.InsertOrReplace(new MetricModel { MetricID = 6, Group = 2, Name = "Calories" });
                    database.InsertOrReplace(new MetricModel { MetricID = 7, Group = 3, Name = "Hours" });
                    database.InsertOrReplace(new MetricModel { MetricID = 8, Group = 3, Name = "Minutes" });
                    database.InsertOrReplace(new MetricModel { MetricID = 9, Group = 3, Name = "Seconds" });
                    database.InsertOrReplace(new MetricModel { MetricID = 10, Group = 4, Name = "Count" });
                }
            }
        }

        /// <summary>
        /// Copies only the Metric value from the passed entry onto the stored row with the same
        /// CalendarID, then saves it. All other stored fields keep their database values, whatever
        /// the passed object holds. The stored row must exist; otherwise FirstOrDefault yields null
        /// and the assignment throws.
        /// </summary>
        public int CalendarEntryUpdateMetric(CalendarModel calendarEntry)
        {
            lock (locker)
            {
                // Get calendar entry
                CalendarModel calmodel = database.Table<CalendarModel>().Where(n => n.CalendarID == calendarEntry.CalendarID).FirstOrDefault();
                calmodel.Metric = calendarEntry.Metric;
                return database.Update(calmodel);
            }
        }

        /// <summary>
        /// Saves a calendar entry for a habit unless an equivalent one exists. Three lookups are
        /// tried in turn, and the first hit decides. With overwrite true a hit is replaced in full
        /// under the found row's CalendarID; with overwrite false a hit leaves the table untouched.
        /// Insert and Update return row counts, and the skipped case also returns 1.
        /// </summary>
        public int SaveCalendarEntry(CalendarModel calModel, bool overwrite)
        {
            lock (locker)
            {
                bool exists = false;
                // First lookup: same habit and same Date. Saving the same day twice finds the
                // first row here.
                CalendarModel existing = database.Table<CalendarModel>().Where(n => n.HabitID == calModel.HabitID && n.Date == calModel.Date).FirstOrDefault();
                if(existing != null)
                {
                    exists = true;
                }
                if(!exists && calModel.OriginalDate != null)
                {
                    // Second lookup, only when the entry has an OriginalDate: a stored row whose
                    // OriginalDate or Date equals it. For example, a stored row dated Monday and a
                    // new entry dated Wednesday with OriginalDate Monday miss the first lookup but
                    // match here. With overwrite true the Monday row is then rewritten as
                    // Wednesday.
                    existing = database.Table<CalendarModel>().Where(n => n.HabitID == calModel.HabitID && (n.OriginalDate == calModel.OriginalDate || n.Date == calModel.OriginalDate)).FirstOrDefault();
                    if(existing != null)
                    {
                        exists = true;
                    }
                }
                if(!exists)
                {
                    // Third lookup: a stored row moved away from the new Date. If the stored entry
                    // has Date Tuesday and OriginalDate Monday, saving a fresh Monday entry with
                    // no OriginalDate misses the first two lookups and matches here, so no second
                    // Monday row is created.
                    existing = database.Table<CalendarModel>().Where(n => n.HabitID == calModel.HabitID && n.OriginalDate != null && n.OriginalDate == calModel.Date).FirstOrDefault();
                    if (existing != null)
                    {
                        exists = true;
                    }
                }
                if(exists && overwrite)
                {
                    // Update record
                    calModel.CalendarID = existing.CalendarID;
                    // Update writes every column of calModel, so the caller's object must be
                    // complete. Fields left at their defaults replace the stored values with those
                    // defaults.
                    return database.Update(calModel);
                }
                else if(!exists)
                {
                    // Insert new row
                    return database.Insert(calModel);
                }

                // If exists then assume its created and ignore
                return 1;
            }
        }

        /// <summary>
        /// Returns null when no entry has this CalendarID.
        /// </summary>
        public CalendarModel GetCalendarEntry(int calendarID)
        {
            lock (locker)
            {
                // Get calendar entry
                return database.Table<CalendarModel>().Where(n => n.CalendarID == calendarID).FirstOrDefault();
            }
        }

        /// <summary>
        /// The start is inclusive and the end exclusive. Passing Monday 00:00 and the following
        /// Monday 00:00 returns the global user's entries for Monday through Sunday and none from
        /// the second Monday.
        /// </summary>
        public List<CalendarModel> GetCalendarEntries(DateTime start, DateTime end)
        {
            lock (locker)
            {
                return database.Table<CalendarModel>().Where(n => n.Date >= start && n.Date < end && n.UserID == ((App)Application.Current).GlobalUser.UserID).ToList();
            }
        }

        /// <summary>
        /// Returns each of the global user's entries whose Status is Complete, one row per entry
        /// rather than one per habit.
        /// </summary>
        public List<CalendarModel> CalendarEntriesAtleastOneComplete()
        {
            lock (locker)
            {
                return database.Table<CalendarModel>().Where(n => n.Status == (int)SevenDaysConstants.CalendarStatus.Complete && n.UserID == ((App)Application.Current).GlobalUser.UserID).ToList();
            }
        }

        /// <summary>
        /// Excludes Complete and Holiday, so Pending, Failed and any other status value are
        /// returned for the global user.
        /// </summary>
        public List<CalendarModel> CalendarEntriesAtleastOneIncomplete()
        {
            lock (locker)
            {
                return database.Table<CalendarModel>().Where(n => n.Status != (int)SevenDaysConstants.CalendarStatus.Complete && n.Status != (int)SevenDaysConstants.CalendarStatus.Holiday && n.UserID == ((App)Application.Current).GlobalUser.UserID).ToList();
            }
        }

        /// <summary>
        /// Counts Complete entries for every user in the table, whereas the two list methods above
        /// filter on the global user.
        /// </summary>
        public int CalendarEntriesTotalComplete()
        {
            lock (locker)
            {
                return database.Table<CalendarModel>().Where(n => n.Status == (int)SevenDaysConstants.CalendarStatus.Complete).Count();
            }
        }

        /// <summary>
        /// Refreshes the copies of the habit's name, colour and group name in all its calendar
        /// entries. The habit's GroupID must match an existing group, because Name is read from the
        /// lookup without a null check; a missing group throws before any entry is changed.
        /// </summary>
        public void UpdateCalendarEntryBasics(HabitModel habit)
        {
            lock (locker)
            {
                // Get group name
                string groupname = database.Table<GroupModel>().Where(n => n.GroupID == habit.GroupID).FirstOrDefault().Name;

                // Get all calendar entries for habit
                List<CalendarModel> calendarlist = database.Table<CalendarModel>().Where(n => n.HabitID == habit.HabitID).ToList();

                // Update values for each calender entry
                foreach (CalendarModel calmodel in calendarlist)
                {
                    calmodel.HabitName = habit.Name;
                    calmodel.HabitColourID = habit.ColourID;
                    calmodel.GroupName = groupname;
                    database.Update(calmodel);
                }
            }
        }

        /// <summary>
        /// Deletes only the habit's Pending entries. Entries with any other status stay, and the
        /// return value is how many were removed.
        /// </summary>
        public int DeleteIncompleteHabitEntries(int habitID)
        {
            lock (locker)
            {
                // Delete any calendar habit entries with habitid
                return database.Table<CalendarModel>().Delete(n => n.HabitID == habitID && n.Status == (int)SevenDaysConstants.CalendarStatus.Pending);
            }
        }

        /// <summary>
        /// Filters by both the global user's ID and the habit. The long habitID is compared
        /// directly with the stored HabitID.
        /// </summary>
        public List<HabitReminderModel> HabitReminderList(long habitID)
        {
            lock (locker)
            {
                // Return reminders of the habit for user only
                return database.Table<HabitReminderModel>().Where(n => n.UserID == ((App)Application.Current).GlobalUser.UserID && n.HabitID == habitID).ToList();
            }
        }

        /// <summary>
        /// Returns every reminder belonging to the global user, across all habits.
        /// </summary>
        public List<HabitReminderModel> HabitReminderListAll()
        {
            lock (locker)
            {
                // Return all reminders for user only
                return database.Table<HabitReminderModel>().Where(n => n.UserID == ((App)Application.Current).GlobalUser.UserID).ToList();
            }
        }

        /// <summary>
        /// A reminder whose HabitReminderID is not stored is inserted, and one that is stored is
        /// overwritten in full.
        /// </summary>
        public int HabitReminderUpsert(HabitReminderModel habitReminder)
        {
            lock (locker)
            {
                return database.InsertOrReplace(habitReminder);
            }
        }

        /// <summary>
        /// Only HabitReminderID is read from the passed object; every row with that ID is deleted
        /// and the count returned.
        /// </summary>
        public int HabitReminderDelete(HabitReminderModel habitReminder)
        {
            lock (locker)
            {
                return database.Table<HabitReminderModel>().Delete(n => n.HabitReminderID == habitReminder.HabitReminderID);
            }
        }

        /// <summary>
        /// Loads the stored entry and changes only Total. It then saves whatever
        /// CalendarHelper.CleanCalendarEntry returns for that entry. The entry must exist, or the
        /// Total assignment throws on null.
        /// </summary>
        public int UpdateTotalCalendarEntry(int calendarID, int total)
        {
            lock (locker)
            {
                CalendarModel calendarEntry = database.Table<CalendarModel>().Where(n => n.CalendarID == calendarID).FirstOrDefault();
                calendarEntry.Total = total;

                return database.Update(CalendarHelper.CleanCalendarEntry(calendarEntry));
            }
        }

        /// <summary>
        /// Sets the status on the stored entry. Failed and Holiday also clear Total, while other
        /// statuses keep it: an entry with Total 4 marked Failed is saved with Total 0, and marked
        /// Complete it keeps 4. The helper's result is what is written.
        /// </summary>
        public int SetStatusCalendarEntry(int calendarID, int status)
        {
            lock (locker)
            {
                CalendarModel calendarEntry = database.Table<CalendarModel>().Where(n => n.CalendarID == calendarID).FirstOrDefault();
                calendarEntry.Status = status;
                if (status == (int)SevenDaysConstants.CalendarStatus.Failed || status == (int)SevenDaysConstants.CalendarStatus.Holiday)
                {
                    // Delete any current total
                    calendarEntry.Total = 0;
                }
                return database.Update(CalendarHelper.CleanCalendarEntry(calendarEntry));
            }
        }

        /// <summary>
        /// Sets Total equal to the entry's Goal, so Goal 10 gives Total 10. Status is not assigned
        /// here, so the saved status is the stored one after CleanCalendarEntry has processed the
        /// entry.
        /// </summary>
        public int MarkCompleteCalendarEntry(int calendarID)
        {
            lock (locker)
            {
                CalendarModel calendarEntry = database.Table<CalendarModel>().Where(n => n.CalendarID == calendarID).FirstOrDefault();
                calendarEntry.Total = calendarEntry.Goal;
                return database.Update(CalendarHelper.CleanCalendarEntry(calendarEntry));
            }
        }

        /// <summary>
        /// Resets both Total to 0 and Status to Pending before the helper runs. An entry reset this
        /// way becomes eligible for DeleteIncompleteHabitEntries.
        /// </summary>
        public int MarkIncompleteCalendarEntry(int calendarID)
        {
            lock (locker)
            {
                CalendarModel calendarEntry = database.Table<CalendarModel>().Where(n => n.CalendarID == calendarID).FirstOrDefault();
                calendarEntry.Total = 0;
                calendarEntry.Status = (int)SevenDaysConstants.CalendarStatus.Pending;
                return database.Update(CalendarHelper.CleanCalendarEntry(calendarEntry));
            }
        }

        /// <summary>
        /// Returns the global user's friend groups ordered by name.
        /// </summary>
        public List<FriendsGroupModel> FriendGroupsList()
        {
            lock (locker)
            {
                return database.Table<FriendsGroupModel>().Where(n => n.UserID == ((App)Application.Current).GlobalUser.UserID).OrderBy(n => n.Name).ToList();
            }
        }

        /// <summary>
        /// Adds a friend group whose key is new, or overwrites the stored one with the same key.
        /// </summary>
        public int FriendGroupUpsert(FriendsGroupModel friendGroup)
        {
            lock (locker)
            {
                return database.InsertOrReplace(friendGroup);
            }
        }

        /// <summary>
        /// Deletes by the object's primary key and returns the number of rows removed.
        /// </summary>
        public int FriendGroupDelete(FriendsGroupModel friendsGroup)
        {
            lock (locker)
            {
                return database.Delete(friendsGroup);
            }
        }

        /// <summary>
        /// Replaces the whole friend-group table with the given list by dropping and recreating it,
        /// so rows of any user not in the list are gone afterwards. An empty list leaves the table
        /// empty. It always returns 1; a failure surfaces as an exception rather than a 0.
        /// </summary>
        public int FriendGroupsUpdate(List<FriendsGroupModel> groups)
        {
            lock (locker)
            {
                database.DropTable<FriendsGroupModel>();
                database.CreateTable<FriendsGroupModel>();
                foreach (var group in groups)
                {
                    database.InsertOrReplace(group);
                }

                return 1;
            }
        }

        /// <summary>
        /// Merges a backup into local data. The user row is only filled in, never overwritten.
        /// Groups, habits, reminders, goals, calendar entries, friend groups and motivation
        /// messages are each dropped, recreated and refilled from the backup. Countries, metrics,
        /// workout types and chat messages are left alone. Returns 1 on success and 0 if anything
        /// throws.
        /// </summary>
        public int RestoreBackup(BackupModel backup)
        {
            lock (locker)
            {
                // The catch covers every step, including a null local user when no user row
                // exists. Steps are not undone on failure: tables replaced before the failing step
                // keep the backup data, and later ones keep their old rows.
                try
                {
                    // Update user
                    var user = UserGet();
                    // Each personal field is copied only when the local value is blank and the
                    // backup's is not. A local empty first name takes the backup's, while a local
                    // non-empty one is kept even if the backup differs.
                    var bkuser = backup.User;
                    // Only update personal details
                    if(String.IsNullOrWhiteSpace(user.FirstName) && !String.IsNullOrWhiteSpace(bkuser.FirstName))
                        user.FirstName = bkuser.FirstName;
                    if (String.IsNullOrWhiteSpace(user.LastName) && !String.IsNullOrWhiteSpace(bkuser.LastName))
                        user.LastName = bkuser.LastName;
                    if (String.IsNullOrWhiteSpace(user.Email) && !String.IsNullOrWhiteSpace(bkuser.Email))
                        user.Email = bkuser.Email;
                    if (String.IsNullOrWhiteSpace(user.ProfileImage) && !String.IsNullOrWhiteSpace(bkuser.ProfileImage))
                        user.ProfileImage = bkuser.ProfileImage;
                    // CountryID is nullable; the backup's country is used only when the local one
                    // has no value.
                    if(!user.CountryID.HasValue)
                    {
                        if (bkuser.CountryID.HasValue)
                            user.CountryID = bkuser.CountryID;
                    }
                    // UserUpdate takes the same lock again, which works because this thread
                    // already holds it.
                    UserUpdate(user);

                    // Add groups
                    database.DropTable<GroupModel>();
                    // Recreating the table also removes the seeded default groups. If the backup
                    // has no groups the table stays empty. The count-zero check in
                    // GroupAddDefaults will then reseed it on the next construction or reset.
                    database.CreateTable<GroupModel>();
                    if(backup != null && backup.Groups != null)
                    {
                        foreach (var group in backup.Groups)
                        {
                            database.Insert(group);
                        }
                    }

                    // Add habits
                    database.DropTable<HabitModel>();
                    database.CreateTable<HabitModel>();
                    if (backup != null && backup.Habits != null)
                    {
                        foreach (var habit in backup.Habits)
                        {
                            database.Insert(habit);
                        }
                    }

                    // Add reminders
                    database.DropTable<HabitReminderModel>();
                    database.CreateTable<HabitReminderModel>();
                    if (backup != null && backup.HabitReminders != null)
                    {
                        foreach (var rem in backup.HabitReminders)
                        {
                            database.Insert(rem);
                        }
                    }

                    // Add goals
                    database.DropTable<GoalModel>();
                    database.CreateTable<GoalModel>();
                    if (backup != null && backup.Goals != null)
                    {
                        foreach (var goal in backup.Goals)
                        {
                            database.Insert(goal);
                        }
                    }

                    // Add calendar
                    database.DropTable<CalendarModel>();
                    database.CreateTable<CalendarModel>();
                    if (backup != null && backup.CalendarEntries != null)
                    {
                        // Backup entries with Pending status are skipped, so only entries with
                        // another status, such as Complete, Failed or Holiday, are restored.
                        foreach (var cal in backup.CalendarEntries.Where(n => n.Status != (int)SevenDaysConstants.CalendarStatus.Pending).ToList())
                        {
                            database.Insert(cal);
                        }
                    }

                    // Add friend groups
                    database.DropTable<FriendsGroupModel>();
                    database.CreateTable<FriendsGroupModel>();
                    if (backup != null && backup.FriendGroups != null)
                    {
                        foreach (var frgrp in backup.FriendGroups)
                        {
                            database.Insert(frgrp);
                        }
                    }

                    // Add motivation messages
                    database.DropTable<MotivationMessageModel>();
                    database.CreateTable<MotivationMessageModel>();
                    if (backup != null && backup.MotivationMessages != null)
                    {
                        foreach (var msg in backup.MotivationMessages)
                        {
                            database.Insert(msg);
                        }
                    }

                    // Reached only after every table listed above has been refilled.
                    return 1;
                }
                catch { return 0; }
            }
        }

        /// <summary>
        /// Seeds the workout types only when no row with ID 85, the last in the list, is present.
        /// In that case the table is dropped and recreated first, so it ends up holding exactly the
        /// rows below. A database with IDs 1 to 84 but not 85 is rebuilt, while one holding 85 is
        /// left untouched even if other IDs are missing.
        /// </summary>
        private void WorkoutActivityTypeAddDefaults()
        {
            // Only add defaults when none exist
            if (database.Table<WorkoutActivityTypeModel>().Where(n => n.ID == 85).Count() < 1) // Check for last mindfulness
            {
                // The ID 85 check runs before the lock, and the drop, create and inserts run
                // inside it.
                lock (locker)
                {
                    // Clear data
                    database.DropTable<WorkoutActivityTypeModel>();
                    database.CreateTable<WorkoutActivityTypeModel>();

                    // Add new records
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 1, WorkoutActivityType = "americanfootball", Name = "American Football" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 2, WorkoutActivityType = "archery", Name = "Archery" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 3, WorkoutActivityType = "australianfootball", Name = "Australian Football" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 4, WorkoutActivityType = "badminton", Name = "Badminton" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 5, WorkoutActivityType = "barre", Name = "Barre" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 6, WorkoutActivityType = "baseball", Name = "Baseball" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 7, WorkoutActivityType = "basketball", Name = "Basketball" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 8, WorkoutActivityType = "bowling", Name = "Bowling" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 9, WorkoutActivityType = "boxing", Name = "Boxing" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 10, WorkoutActivityType = "cardiodance", Name = "Cardio Dance" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 11, WorkoutActivityType = "climbing", Name = "Climbing" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 12, WorkoutActivityType = "cooldown", Name = "Cooldown" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 13, WorkoutActivityType = "coretraining", Name = "Core Training" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 14, WorkoutActivityType = "cricket", Name = "Cricket" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 15, WorkoutActivityType = "crosscountryskiing", Name = "Cross Country Skiing" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 16, WorkoutActivityType = "crosstraining", Name = "Cross Training" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 17, WorkoutActivityType = "curling", Name = "Curling" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 18, WorkoutActivityType = "cycling", Name = "Cycling" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 19, WorkoutActivityType = "dance", Name = "Dance" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 20, WorkoutActivityType = "danceinspiredtraining", Name = "Dance Inspired Training" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 21, WorkoutActivityType = "discsports", Name = "Disc Sports" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 22, WorkoutActivityType = "downhillskiing", Name = "Downhill Skiing" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 23, WorkoutActivityType = "elliptical", Name = "Elliptical" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 24, WorkoutActivityType = "equestriansports", Name = "Equestrian Sports" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 25, WorkoutActivityType = "fencing", Name = "Fencing" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 26, WorkoutActivityType = "fishing", Name = "Fishing" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 27, WorkoutActivityType = "fitnessgaming", Name = "Fitness Gaming" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 28, WorkoutActivityType = "flexibility", Name = "Flexibility" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 29, WorkoutActivityType = "functionalstrengthtraining", Name = "Functional Strength Training" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 30, WorkoutActivityType = "golf", Name = "Golf" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 31, WorkoutActivityType = "gymnastics", Name = "Gymnastics" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 32, WorkoutActivityType = "handball", Name = "Handball" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 33, WorkoutActivityType = "handcycling", Name = "Hand Cycling" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 34, WorkoutActivityType = "highintensityintervaltraining", Name = "High Intensity Interval Training" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 35, WorkoutActivityType = "hiking", Name = "Hiking" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 36, WorkoutActivityType = "hockey", Name = "Hockey" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 37, WorkoutActivityType = "hunting", Name = "Hunting" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 38, WorkoutActivityType = "jumprope", Name = "Jump Rope" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 39, WorkoutActivityType = "kickboxing", Name = "Kickboxing" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 40, WorkoutActivityType = "lacrosse", Name = "Lacrosse" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 41, WorkoutActivityType = "martialarts", Name = "Martial Arts" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 42, WorkoutActivityType = "mindandbody", Name = "Mind and Body" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 43, WorkoutActivityType = "mixedcardio", Name = "Mixed Cardio" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 44, WorkoutActivityType = "mixedmetaboliccardiotraining", Name = "Mixed Metabolic Cardio Training" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 46, WorkoutActivityType = "paddlesports", Name = "Paddle Sports" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 47, WorkoutActivityType = "pickleball", Name = "Pickleball" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 48, WorkoutActivityType = "pilates", Name = "Pilates" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 49, WorkoutActivityType = "play", Name = "Play" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 50, WorkoutActivityType = "preparationandrecovery", Name = "Preparation and Recovery" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 51, WorkoutActivityType = "racquetball", Name = "Racquetball" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 52, WorkoutActivityType = "rowing", Name = "Rowing" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 53, WorkoutActivityType = "rugby", Name = "Rugby" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 54, WorkoutActivityType = "running", Name = "Running" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 55, WorkoutActivityType = "sailing", Name = "Sailing" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 56, WorkoutActivityType = "skatingsports", Name = "Skating Sports" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 57, WorkoutActivityType = "snowboarding", Name = "Snowboarding" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 58, WorkoutActivityType = "snowsports", Name = "Snow Sports" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 59, WorkoutActivityType = "soccer", Name = "Soccer" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 60, WorkoutActivityType = "socialdance", Name = "Social Dance" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 61, WorkoutActivityType = "softball", Name = "Softball" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 62, WorkoutActivityType = "squash", Name = "Squash" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 63, WorkoutActivityType = "stairclimbing", Name = "Stair Climbing" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 64, WorkoutActivityType = "stairs", Name = "Stairs" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 65, WorkoutActivityType = "steptraining", Name = "Step Training" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 66, WorkoutActivityType = "surfingsports", Name = "Surfing Sports" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 67, WorkoutActivityType = "swimbikerun", Name = "Swim Bike Run" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 68, WorkoutActivityType = "swimming", Name = "Swimming" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 69, WorkoutActivityType = "tabletennis", Name = "Table Tennis" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 70, WorkoutActivityType = "taichi", Name = "Tai Chi" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 71, WorkoutActivityType = "tennis", Name = "Tennis" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 72, WorkoutActivityType = "trackandfield", Name = "Track and Field" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 73, WorkoutActivityType = "traditionalstrengthtraining", Name = "Traditional Strength Training" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 74, WorkoutActivityType = "transition", Name = "Transition" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 75, WorkoutActivityType = "underwaterdiving", Name = "Under Water Diving" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 76, WorkoutActivityType = "volleyball", Name = "Volleyball" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 77, WorkoutActivityType = "walking", Name = "Walking" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 78, WorkoutActivityType = "waterfitness", Name = "Water Fitness" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 79, WorkoutActivityType = "waterpolo", Name = "Water Polo" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 80, WorkoutActivityType = "watersports", Name = "Water Sports" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 81, WorkoutActivityType = "wheelchairrunpace", Name = "Wheelchair Run Pace" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 82, WorkoutActivityType = "wheelchairwalkpace", Name = "Wheelchair Walk Pace" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 83, WorkoutActivityType = "wrestling", Name = "Wrestling" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 84, WorkoutActivityType = "yoga", Name = "Yoga" });
                    database.InsertOrReplace(new WorkoutActivityTypeModel { ID = 85, WorkoutActivityType = "mindfulness", Name = "Mindfulness" });
                }
            }
        }

        /// <summary>
        /// Returns every workout type in table order.
        /// </summary>
        public List<WorkoutActivityTypeModel> WorkoutActivityTypeList()
        {
            lock (locker)
            {
                // Get list
                return database.Table<WorkoutActivityTypeModel>().ToList();
            }
        }

        /// <summary>
        /// Collects both directions of a conversation. First come messages whose UserID is userID
        /// addressed to friendUserID, then the friend's messages back. The two parts are appended,
        /// not merged by Sent, so a caller that needs time order must sort the result.
        /// </summary>
        public List<ChatMessageModel> ChatMessagesList(long userID, long friendUserID)
        {
            lock (locker)
            {
                // Get list
                List<ChatMessageModel> msgs = new List<ChatMessageModel>();
                msgs.AddRange(database.Table<ChatMessageModel>().Where(n => n.UserID == userID && n.FriendUserID == friendUserID).ToList());
                msgs.AddRange(database.Table<ChatMessageModel>().Where(n => n.UserID == friendUserID && n.FriendUserID == userID).ToList());
                return msgs;
            }
        }

        /// <summary>
        /// A message whose key is new is inserted, and one already stored is overwritten.
        /// </summary>
        public int ChatMessageUpsert(ChatMessageModel msg)
        {
            lock (locker)
            {
                return database.InsertOrReplace(msg);
            }
        }

        /// <summary>
        /// Takes the latest message in each direction by Sent and returns the later of the two. If
        /// only one direction has a message, it is returned only when its MsgID is above 0;
        /// otherwise the result is null. If both exist, the later Sent wins: with m1 at 10:00 and
        /// m2 at 10:05, m2 is returned. Null is returned when neither direction has any message.
        /// </summary>
        public ChatMessageModel ChatLastMessage(long userID, long friendUserID)
        {
            lock (locker)
            {
                // Get list
                ChatMessageModel m1 = database.Table<ChatMessageModel>().Where(n => n.UserID == userID && n.FriendUserID == friendUserID).OrderByDescending(n => n.Sent).FirstOrDefault();
                ChatMessageModel m2 = database.Table<ChatMessageModel>().Where(n => n.UserID == friendUserID && n.FriendUserID == userID).OrderByDescending(n => n.Sent).FirstOrDefault();
                if(m1 != null && m1.MsgID > 0 && m2 == null)
                {
                    return m1;
                }
                if(m2 != null && m2.MsgID > 0 && m1 == null)
                {
                    return m2;
                }
                // A tie in Sent is settled here in favour of m1, the message sent by userID.
                if(m1 != null && m2 != null && m1.Sent >= m2.Sent)
                {
                    return m1;
                }
                // Reached only when m2 is strictly later, since equal times were returned by the
                // branch above.
                if(m2 != null && m1 != null && m2.Sent >= m1.Sent)
                {
                    return m2;
                }
                // Also reached when only one side has a message and its MsgID is 0 or below.
                return null;
            }
        }

        /// <summary>
        /// Returns all motivation messages in table order.
        /// </summary>
        public List<MotivationMessageModel> MotivationMessagesList()
        {
            lock (locker)
            {
                // Get list
                return database.Table<MotivationMessageModel>().ToList();
            }
        }

        /// <summary>
        /// Adds or overwrites a message keyed by its MsgID field.
        /// </summary>
        public int MotivationMessageUpsert(MotivationMessageModel msg)
        {
            lock (locker)
            {
                return database.InsertOrReplace(msg);
            }
        }

        /// <summary>
        /// Seeds eight messages with IDs 1 to 8, and only into an empty table. Any existing
        /// message, including ones restored from a backup, stops this from running.
        /// </summary>
        private void MotivationMessagesAddDefaults()
        {
            if (database.Table<MotivationMessageModel>().Count() < 1)
            {
                lock (locker)
                {
                    // Add new records
                    database.InsertOrReplace(new MotivationMessageModel { MsgID = 1, Message = "Believe in yourself 👍 You've got this." });
                    database.InsertOrReplace(new MotivationMessageModel { MsgID = 2, Message = "☁" + '\uFE0F' + " Dream big. Work hard. Stay focused." });
                    database.InsertOrReplace(new MotivationMessageModel { MsgID = 3, Message = "Every habit counts 🏆 Keep going!" });
                    database.InsertOrReplace(new MotivationMessageModel { MsgID = 4, Message = "Focus on progress 📊 Not perfection!" });
                    database.InsertOrReplace(new MotivationMessageModel { MsgID = 5, Message = "Great work this week! 👏" });
                    database.InsertOrReplace(new MotivationMessageModel { MsgID = 6, Message = "👣 Small steps lead to big victories.🏅" });
                    database.InsertOrReplace(new MotivationMessageModel { MsgID = 7, Message = "Success begins with a decision to try." });
                    database.InsertOrReplace(new MotivationMessageModel { MsgID = 8, Message = "You have what it takes. Do it! 🎉" });
                }
            }
        }
    }
}
