using System.Linq;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>The program's view of one data source: its data, the logged-in user and their role.</summary>
    public class ConnectionEngine
    {
        public ConnectionEngine()
        {
            Context = new EngineContext(this);
        }

        public DataSource DataSource { get; } = new DataSource();

        public DataSourceSettings DataSourceSettings => DataSource.Settings;

        public EngineContext Context { get; }

        public EngineRole Role { get; } = new EngineRole();

        public bool IsOffline { get; set; }

        public Connection FindConnectionGroup(string groupName) => DataSource.Folders.FirstOrDefault(x => x.Name == groupName);
    }

    public class EngineContext
    {
        public EngineContext(ConnectionEngine engine)
        {
            User = new EngineUser(engine);
        }

        public EngineUser User { get; }
    }

    public class EngineUser
    {
        private readonly ConnectionEngine engine;

        public EngineUser(ConnectionEngine engine)
        {
            this.engine = engine;
        }

        public string UserID => engine.DataSource.CurrentUserID;

        /// <summary>The user's name, or the id itself when the data source does not know it.</summary>
        public string GetUserNameByUserInfoID(string userID) => userID != null && engine.DataSource.UserNames.TryGetValue(userID, out var name) ? name : userID;
    }

    public class EngineRole
    {
        public bool AllowViewSensitiveInformation { get; set; } = true;

        public bool CanViewSensitiveInformation(Connection connection) => AllowViewSensitiveInformation;
    }

    public static class EngineCurrencyManager
    {
        /// <summary>The current data source's engine.</summary>
        public static ConnectionEngine DataSourceEngine { get; set; }

        /// <summary>A null engine becomes the current one.</summary>
        public static void AssertNotNull(ref ConnectionEngine engine)
        {
            if (engine == null)
            {
                engine = DataSourceEngine;
            }
        }
    }
}
