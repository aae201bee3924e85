/*
 * Records for resolved temporary access requests, PAM account checkouts and an entry's checkout
 * states.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Business.Results
{
    /// <summary>A temporary access request, as the data source resolved it. Dates are UTC.</summary>
    public class AccessRequest
    {
        public Guid ConnectionID { get; set; }
        public string UserID { get; set; }
        public AccessRequestAction ResolvedAction { get; set; }
        /// <summary>
        /// A null date never expires: GetActiveAccessRequests keeps a request unless its date is at
        /// or before now, and a lifted comparison with null is false.
        /// </summary>
        public DateTime? AuthorizationExpirationDate { get; set; }
        public string AuthorizationMessage { get; set; }
        public string AuthorizedLoggedUserName { get; set; }
        /// <summary>
        /// PermissionSetManager.Get prefers the name found for this ID and falls back to
        /// PermissionSet when the ID is null or unknown.
        /// </summary>
        public Guid? AuthorizedPermissionSetID { get; set; }
        /// <summary>The permission set name carried by the request.</summary>
        public string PermissionSet { get; set; }
    }

    public class PamAccountViewModel
    {
        public List<PamCheckout> Checkouts { get; } = new List<PamCheckout>();
    }

    public class PamCheckout
    {
        public PamCheckoutStatus Status { get; set; }
        public string UserName { get; set; }
    }

    public class ConnectionCheckoutInfo
    {
        /// <summary>
        /// GetCheckoutInfo sets this true exactly when States holds at least one checked-out
        /// record.
        /// </summary>
        public bool IsCheckedOut { get; set; }
        public ConnectionStateInformation[] States { get; set; }
    }
}
