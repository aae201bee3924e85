/*
 * Enums and records for entry state, PAM status, access-request actions and risky-event handling;
 * a state record ties one entry ID to a state and a user.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    public enum ConnectionStateType
    {
        None,
        CheckedOut,
        Locked
    }

    public enum PamSyncStatus
    {
        InSync,
        OutOfSync
    }

    public enum PamCheckoutStatus
    {
        CheckedIn,
        CheckedOut,
        LockedDueFailedToUpdatePermissions
    }

    public enum AccessRequestAction
    {
        View,
        Execute,
        ViewCredential,
        EditPermission
    }

    public enum RiskyEvents
    {
        Allow,
        Inform
    }

    public class ConnectionStateInformation
    {
        public Guid ConnectionID { get; set; }
        public ConnectionStateType State { get; set; }
        public string UserID { get; set; }
    }

    /// <summary>
    /// Adds a free-text comment to a state record and can stand wherever the base record is
    /// expected.
    /// </summary>
    public class ConnectionStateInformationDetail : ConnectionStateInformation
    {
        public string Comment { get; set; }
    }
}
