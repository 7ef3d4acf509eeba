/*
 * Creates the application data, user and preference stores together. Init then initializes the
 * application data and the users, but not the preference store.
 */
using SelreRia.Db.Entities;

namespace SelreRia.Models
{
    public class AppDataSource
    {
        public AppData ApplicationData { get; }
        public AppUsers Users { get; }
        public AppUserPreference UserPreference { get; }

        public AppDataSource()
        {
            ApplicationData = new AppData();
            Users = new AppUsers();
            UserPreference = new AppUserPreference();
        }

        public void Init()
        {
            ApplicationData.Init();
            Users.Init();
        }
    }
}
