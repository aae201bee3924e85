/*
 * Describes each entry type and looks it up. A static list of descriptors pairs a ConnectionType
 * with an id, a display name, an image palette, flags and a function that pulls host, user name
 * and password from the right part of a Connection. Every lookup scans that list in order and
 * returns the first match; the data-entry, PAM and PAM-provider managers only fix the
 * ConnectionType and pass their type string on as the TypeID. ExportToHtml turns a descriptor's
 * credentials into overview rows. The list and each descriptor's LargeImages are shared, mutable
 * static state, so a test that adds to them must remove what it added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.Images;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>An entry type: its names, image palette, state, and the rows it exports.</summary>
    public class ConnectionTypeDescriptor
    {
        public ConnectionType ConnectionType { get; set; }

        /// <summary>Identifies the type; also the name of its SVG.</summary>
        public string TypeID { get; set; }

        /// <summary>
        /// Display name: GetTypeName returns it, and the export tests expect it as an entry's
        /// subtitle, for example "Remote Desktop (RDP)".
        /// </summary>
        public string Name { get; set; }

        public ImagePaletteType ImagePaletteType { get; set; }

        public bool IsDeprecated { get; set; }

        public string DeprecatedCustomMessage { get; set; }

        public string DeprecatedURLLink { get; set; }

        public string DeprecatedCustomID { get; set; }

        /// <summary>
        /// Of the built-in descriptors, only CyberArk sets this.
        /// </summary>
        public bool IsExcludedFromFree { get; set; }

        /// <summary>Sub-type to large image.</summary>
        public Dictionary<string, Image> LargeImages { get; } = new Dictionary<string, Image>();

        /// <summary>Where the type keeps the host, user name and password of an entry.</summary>
        public Func<Connection, (string Host, string UserName, string Password)> Credentials { get; set; } = connection => (connection.Url, connection.UserName, connection.Password);

        /// <summary>
        /// The null check comes first because Dictionary.TryGetValue throws on a null key. A null
        /// sub-type or an unknown one gives null, so callers can fall back to another image.
        /// </summary>
        public Image GetLargeImage(string subType) => subType != null && LargeImages.TryGetValue(subType, out var image) ? image : null;

        /// <summary>The host, user name and password rows that hold a value; the password as an OverviewRowPassword.</summary>
        public OverviewRow[] ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            // The default delegate reads Url, UserName and Password. The built-in overrides read
            // DataEntry, PAM, PAMProvider or CyberArkAccount instead, and return null in any slot
            // the type does not have.
            var (host, userName, password) = Credentials(connection);
            // Rows keep this order (Host, UserName, Password) after filtering. The password row
            // takes its value through its constructor and the export parameters rather than
            // through the Value initializer.
            OverviewRow[] rows =
            {
                new OverviewRow { ClassName = "Host", Label = UIResources.lblHost, Value = host },
                new OverviewRow { ClassName = "UserName", Label = UIResources.lblUserName, Value = userName },
                new OverviewRowPassword(password, parameters) { ClassName = "Password", Label = UIResources.lblPassword }
            };

            // Drops any row whose Value is null or empty. Example: a CyberArk entry returns a null
            // password, so it exports only its address and user name ("db01", "svc_user" in the
            // tests).
            return rows.Where(x => !string.IsNullOrEmpty(x.Value)).ToArray();
        }
    }

    /// <summary>
    /// Adds no members; only its runtime type sets it apart from the base descriptor.
    /// </summary>
    public class AnyIdentityPamDescriptor : ConnectionTypeDescriptor
    {
    }

    public class AnyIdentityPamProviderTypeDescriptor : ConnectionTypeDescriptor
    {
    }

    public static class ConnectionTypeManager
    {
        /// <summary>
        /// FindConnector returns the first match, so order matters if a second descriptor with the
        /// same ConnectionType and TypeID is ever added. Each ConnectionType appears once here, so
        /// a null typeID finds that one entry.
        /// </summary>
        public static List<ConnectionTypeDescriptor> Descriptors { get; } = new List<ConnectionTypeDescriptor>
        {
            new ConnectionTypeDescriptor { ConnectionType = ConnectionType.RDPConfigured, TypeID = "RDP", Name = "Remote Desktop (RDP)", ImagePaletteType = ImagePaletteType.BlueShade0_0 },
            new ConnectionTypeDescriptor { ConnectionType = ConnectionType.Contact, TypeID = "Contact", Name = "Contact" },
            new ConnectionTypeDescriptor { ConnectionType = ConnectionType.DataEntry, TypeID = nameof(DataEntryConnectionType.Web), Name = "Web", ImagePaletteType = ImagePaletteType.RdmBlueColor, Credentials = x => (x.DataEntry.Url, x.DataEntry.UserName, x.DataEntry.Password) },
            new AnyIdentityPamDescriptor { ConnectionType = ConnectionType.PAM, TypeID = "AnyIdentity", Name = "PAM account", Credentials = x => (null, x.PAM.UserName, x.PAM.Password) },
            new AnyIdentityPamProviderTypeDescriptor { ConnectionType = ConnectionType.PAMProvider, TypeID = "AnyIdentityProvider", Name = "PAM provider", Credentials = x => (x.PAMProvider.Host, x.PAMProvider.UserName, x.PAMProvider.Password) },
            new ConnectionTypeDescriptor { ConnectionType = ConnectionType.CyberArk, TypeID = "CyberArk", Name = "CyberArk account", IsExcludedFromFree = true, Credentials = x => (x.CyberArkAccount.Address, x.CyberArkAccount.UserName, null) }
        };

        /// <summary>Null for a null entry.</summary>
        public static ConnectionTypeDescriptor GetDescriptor(ConnectionEngine engine, Connection connection) => connection == null ? null : FindConnector(engine, connection.ConnectionType, connection.ConnectionSubType);

        /// <summary>The first descriptor of the type; a typeID, when given, picks the descriptor with that TypeID.</summary>
        public static ConnectionTypeDescriptor FindConnector(ConnectionEngine engine, ConnectionType connectionType, string typeID) => Descriptors.FirstOrDefault(x => x.ConnectionType == connectionType && (typeID == null || x.TypeID == typeID));

        /// <summary>
        /// Falls back to the enum's name when no descriptor matches; for example,
        /// ConnectionType.Group gives "Group". The connection must not be null: GetDescriptor then
        /// returns null, and the fallback dereferences the connection.
        /// </summary>
        public static string GetTypeName(ConnectionEngine engine, Connection connection) => GetDescriptor(engine, connection)?.Name ?? connection.ConnectionType.ToString();
    }

    public static class DataEntryConnectionTypeManager
    {
        /// <summary>
        /// The enum value's name is the TypeID, so DataEntryConnectionType.Web finds the "Web"
        /// descriptor. Any other data-entry kind finds nothing and gets null.
        /// </summary>
        public static ConnectionTypeDescriptor Find(ConnectionEngine engine, DataEntryConnectionType dataEntryConnectionType, string subConnectionType) => ConnectionTypeManager.FindConnector(engine, ConnectionType.DataEntry, dataEntryConnectionType.ToString());
    }

    public static class PamTypeManager
    {
        /// <summary>
        /// With a null pamType, the only PAM descriptor is found. Otherwise pamType must equal
        /// "AnyIdentity", or the result is null.
        /// </summary>
        public static ConnectionTypeDescriptor Find(ConnectionEngine engine, string pamType, string subType, Guid? anyIdentityTemplateID) => ConnectionTypeManager.FindConnector(engine, ConnectionType.PAM, pamType);
    }

    public static class PamProviderTypeManager
    {
        /// <summary>
        /// Same lookup for ConnectionType.PAMProvider, whose only TypeID is "AnyIdentityProvider".
        /// </summary>
        public static ConnectionTypeDescriptor Find(ConnectionEngine engine, string pamType, string subType, Guid? anyIdentityTemplateID) => ConnectionTypeManager.FindConnector(engine, ConnectionType.PAMProvider, pamType);
    }
}
