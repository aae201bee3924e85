// Stand-in for the data source server that the engine reads: its folders, contacts, users, vaults,
// permission sets, entry states and check-outs, temporary access requests, images, PAM accounts and
// their vault sync status, as plain in-memory data that the caller fills.
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Results;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataSource
    {
        public string CurrentUserID { get; set; }

        /// <summary>User id to user name.</summary>
        public Dictionary<string, string> UserNames { get; } = new Dictionary<string, string>();

        public List<Connection> Folders { get; } = new List<Connection>();

        /// <summary>Contact id to contact name.</summary>
        public Dictionary<string, string> Contacts { get; } = new Dictionary<string, string>();

        /// <summary>Vault id to vault name.</summary>
        public Dictionary<Guid, string> Vaults { get; } = new Dictionary<Guid, string>();

        /// <summary>Image MD5 to stored image.</summary>
        public Dictionary<string, Image> Images { get; } = new Dictionary<string, Image>();

        public List<ConnectionStateInformation> ConnectionStates { get; } = new List<ConnectionStateInformation>();

        public List<AccessRequest> AccessRequests { get; } = new List<AccessRequest>();

        public PamDataSource Pam { get; } = new PamDataSource();

        public DataSourceSettings Settings { get; } = new DataSourceSettings();
    }

    public class DataSourceSettings
    {
        public bool EnableDaldevelSend { get; set; }

        public bool EnableTemporaryAccess { get; set; }

        public RiskyEvents RiskyEvents { get; set; }

        /// <summary>Permission set id to permission set name.</summary>
        public Dictionary<Guid, string> PermissionSets { get; } = new Dictionary<Guid, string>();
    }

    public class PamDataSource
    {
        /// <summary>Entry id to PAM account.</summary>
        public Dictionary<Guid, PamAccountViewModel> Accounts { get; } = new Dictionary<Guid, PamAccountViewModel>();

        /// <summary>Entry id to vault sync status; an entry not listed is in sync.</summary>
        public Dictionary<Guid, PamSyncStatus> SyncStatus { get; } = new Dictionary<Guid, PamSyncStatus>();

        public PamAccountViewModel ToPamAccountViewModel(Connection connection) => Accounts.TryGetValue(connection.ID, out var account) ? account : null;
    }
}
