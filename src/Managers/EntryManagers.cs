using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Results;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class VariableManager
    {
        /// <summary>
        /// A copy of the entry whose host, user name and description have their variables resolved.
        /// Level counts the parents above a sub-entry.
        /// </summary>
        public static Connection ApplyVariables(ConnectionEngine engine, bool hideSecurity, bool hideVariables, Connection connection, int level = 0)
        {
            var result = connection.Clone();
            result.Url = ReplaceVariables(engine, connection.Url, connection, hideVariables, hideSecurity, false);
            result.UserName = ReplaceVariables(engine, connection.UserName, connection, hideVariables, hideSecurity, false);
            result.Description = ReplaceVariables(engine, connection.Description, connection, hideVariables, hideSecurity, false);

            return result;
        }

        /// <summary>
        /// Resolves $NAME$ and $GROUP$ from the entry, and $HOST$ and $USERNAME$ unless hideVariables
        /// asks to leave those unresolved.
        /// </summary>
        public static string ReplaceVariables(ConnectionEngine engine, string text, Connection connection, bool hideVariables, bool hideSecurity, bool @static)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            text = text.Replace("$NAME$", connection.Name).Replace("$GROUP$", connection.GroupMain);

            return hideVariables ? text : text.Replace("$HOST$", connection.Url).Replace("$USERNAME$", connection.UserName);
        }
    }

    public static class TemporaryAccessManager
    {
        public static bool IsReady(ConnectionEngine engine) => engine.DataSourceSettings.EnableTemporaryAccess;

        /// <summary>The user's requests for the entry that have not expired.</summary>
        public static AccessRequest[] GetActiveAccessRequests(ConnectionEngine engine, Guid connectionID, string userID)
        {
            return engine.DataSource.AccessRequests.Where(x => x.ConnectionID == connectionID && x.UserID == userID && !(x.AuthorizationExpirationDate <= DateTime.UtcNow)).ToArray();
        }
    }

    public static class PermissionSetManager
    {
        /// <summary>The name of the permission set with that id, else the name the request carries.</summary>
        public static string Get(Guid? permissionSetID, DataSourceSettings settings, string permissionSet)
        {
            return permissionSetID != null && settings.PermissionSets.TryGetValue(permissionSetID.Value, out var name) ? name : permissionSet;
        }
    }

    public static class ContactTypeManager
    {
        public static string FormatContactName(ConnectionEngine engine, string contactID)
        {
            return contactID != null && engine.DataSource.Contacts.TryGetValue(contactID, out var name) ? name : string.Empty;
        }
    }

    public static class RepositoryManager
    {
        public static string GetRepositoryName(ConnectionEngine engine, Guid repositoryID) => engine.DataSource.Vaults.TryGetValue(repositoryID, out var name) ? name : null;
    }

    public static class PamVaultManager
    {
        public static PamSyncStatus GetSyncStatus(ConnectionEngine engine, Connection connection)
        {
            return engine.DataSource.Pam.SyncStatus.TryGetValue(connection.ID, out var status) ? status : PamSyncStatus.InSync;
        }
    }

    public static class EventManager
    {
        public static RiskyEvents RiskyEventsSettings(ConnectionEngine engine) => engine.DataSourceSettings.RiskyEvents;

        /// <summary>An event that runs a command line or a script is risky.</summary>
        public static bool ContainsRiskyEvent(Connection connection) => connection.EventCommandLines.Any(x => !string.IsNullOrWhiteSpace(x));
    }

    public static class ConnectionStateManager
    {
        /// <summary>The entry states of the current data source.</summary>
        public static ConnectionStateInformation[] ConnectionStateInformations => EngineCurrencyManager.DataSourceEngine?.DataSource.ConnectionStates.ToArray();

        public static ConnectionCheckoutInfo GetCheckoutInfo(ConnectionEngine engine, Connection connection)
        {
            var states = engine.DataSource.ConnectionStates.Where(x => x.ConnectionID == connection.ID && x.State == ConnectionStateType.CheckedOut).ToArray();

            return new ConnectionCheckoutInfo { IsCheckedOut = states.Any(), States = states };
        }
    }

    public static class DashboardWarningManager
    {
        /// <summary>The ids of the warnings the user chose not to see again.</summary>
        public static HashSet<string> HiddenWarningIds { get; } = new HashSet<string>();

        public static bool WarningIsHidden(string id) => id != null && HiddenWarningIds.Contains(id);
    }

    public enum ProtocolHandlerAction
    {
        WebLinkShow,
        DashboardWarningHide,
        Execute,
        RevealItem,
        Send
    }

    public enum ProtocolHandlerExecuteAction
    {
        CopyCustomField1,
        CopyCustomField2,
        CopyCustomField3
    }

    public static class ProtocolHandlerManager
    {
        /// <summary>A link that the program handles: app://action/value/…, each value escaped.</summary>
        public static string GenerateUriAction(ProtocolHandlerAction action, params string[] values)
        {
            return $"app://{action}/" + string.Join("/", values.Select(x => Uri.EscapeDataString(x ?? string.Empty)));
        }
    }
}
