/*
 * Models a stored entry: its identity, type, credentials, description forms, image references and
 * seal state, plus nested records for custom fields, data-entry details, PAM and CyberArk
 * accounts, with child entries held in SubConnections. The few methods hand their work to other
 * managers: name and description URL expansion go through VariableManager.ReplaceVariables, and
 * the SVG name comes from the type descriptor's TypeID. Custom fields follow one rule in both
 * their fixed and list forms: the Hidden flag decides whether the plain or the sensitive value is
 * the one read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    public enum ConnectionType
    {
        Group,
        RDPConfigured,
        Contact,
        DataEntry,
        PAM,
        PAMProvider,
        CyberArk
    }

    public enum DataEntryConnectionType
    {
        Web
    }

    public enum DescriptionMode
    {
        Text,
        Rtf,
        Url
    }

    public enum SealState
    {
        None,
        Sealed,
        WaitingUnsealing
    }

    public enum CustomFieldType
    {
        Normal,
        Password
    }

    public class Connection
    {
        /// <summary>
        /// Each new instance gets a fresh Guid, while Clone copies the existing one, so a clone
        /// keeps the identity that checkout states and access requests are matched on.
        /// </summary>
        public Guid ID { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public string GroupMain { get; set; }

        public ConnectionType ConnectionType { get; set; }

        /// <summary>When set, names the TypeID of the entry's type descriptor.</summary>
        public string ConnectionSubType { get; set; }

        public string Url { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string Description { get; set; }

        public string DescriptionRtf { get; set; }

        public DescriptionMode DescriptionMode { get; set; }

        public string DescriptionUrl { get; set; }

        public bool HasImage { get; set; }

        public bool HasLinkedImage { get; set; }

        public string ImageMD5 { get; set; }

        public string ImageName { get; set; }

        /// <summary>
        /// None is the enum's default value, so an entry is unsealed unless this is set.
        /// </summary>
        public SealState SealState { get; set; }

        public bool IsExternalRepository { get; set; }

        public string RepositoryID { get; set; }

        public DateTime? UpdateDateTime { get; set; }

        public string UpdatedBy { get; set; }

        /// <summary>The command lines and scripts that the entry's events run.</summary>
        public List<string> EventCommandLines { get; } = new List<string>();

        /// <summary>
        /// Children are held by reference in a list that starts empty; GetChildrenSorted orders
        /// them without changing this list.
        /// </summary>
        public List<Connection> SubConnections { get; } = new List<Connection>();

        public ConnectionMetaInformation MetaInformation { get; set; } = new ConnectionMetaInformation();

        public ConnectionDataEntry DataEntry { get; set; } = new ConnectionDataEntry();

        public ConnectionPam PAM { get; set; } = new ConnectionPam();

        /// <summary>
        /// Initialised as a separate instance from PAM, so the two records start out unshared.
        /// </summary>
        public ConnectionPam PAMProvider { get; set; } = new ConnectionPam();

        public CyberArkAccount CyberArkAccount { get; set; } = new CyberArkAccount();

        /// <summary>
        /// MemberwiseClone is shallow: the clone shares SubConnections, EventCommandLines and every
        /// nested record with the original, so only reassigning a property on the clone, as
        /// ApplyVariables does with string fields, leaves the original unchanged; changing a shared
        /// list or record affects both.
        /// </summary>
        public Connection Clone() => (Connection)MemberwiseClone();

        /// <summary>
        /// Sorts by current-culture name ignoring case, so "alpha" comes before "Beta"; OrderBy is
        /// stable, so names that are equal under that comparison keep their list order.
        /// </summary>
        public IEnumerable<Connection> GetChildrenSorted(ConnectionEngine engine) => SubConnections.OrderBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// hideVariables is false, so $HOST$ and $USERNAME$ resolve as well as $NAME$ and $GROUP$;
        /// a null or empty URL comes back unchanged.
        /// </summary>
        public string GetDescriptionUrlFormatted(ConnectionEngine engine) => VariableManager.ReplaceVariables(engine, DescriptionUrl, this, hideVariables: false, hideSecurity: true, @static: false);

        /// <summary>
        /// Example: Name "$GROUP$ db" with GroupMain "Prod" gives "Prod db"; a name with no markers
        /// is returned as is.
        /// </summary>
        public string GetNameExpanded(ConnectionEngine engine) => VariableManager.ReplaceVariables(engine, Name, this, hideVariables: false, hideSecurity: true, @static: false);

        /// <summary>
        /// Null when GetDescriptor returns null, through the null-conditional access.
        /// </summary>
        public string GetSvgName(ConnectionEngine engine) => ConnectionTypeManager.GetDescriptor(engine, this)?.TypeID;
    }

    /// <summary>
    /// Five fixed custom field slots, each a title, a Hidden flag and a plain and a sensitive
    /// value, sit beside the variable-length CustomFieldEntities array, which starts null.
    /// </summary>
    public class ConnectionMetaInformation
    {
        public string CustomField1Title { get; set; }
        public bool CustomField1Hidden { get; set; }
        public string CustomField1Value { get; set; }
        public string CustomField1ValueSensitive { get; set; }

        public string CustomField2Title { get; set; }
        public bool CustomField2Hidden { get; set; }
        public string CustomField2Value { get; set; }
        public string CustomField2ValueSensitive { get; set; }

        public string CustomField3Title { get; set; }
        public bool CustomField3Hidden { get; set; }
        public string CustomField3Value { get; set; }
        public string CustomField3ValueSensitive { get; set; }

        public string CustomField4Title { get; set; }
        public bool CustomField4Hidden { get; set; }
        public string CustomField4Value { get; set; }
        public string CustomField4ValueSensitive { get; set; }

        public string CustomField5Title { get; set; }
        public bool CustomField5Hidden { get; set; }
        public string CustomField5Value { get; set; }
        public string CustomField5ValueSensitive { get; set; }

        public CustomFieldEntity[] CustomFieldEntities { get; set; }

        public string ContactLinkID { get; set; }
        public string ContactLinkCustom { get; set; }
        public string ContactName { get; set; }
        public string TeamLinkID { get; set; }
        public string TeamLinkCustom { get; set; }

        public string Site { get; set; }
        public string Floor { get; set; }
        public string Room { get; set; }
        public string Rack { get; set; }
        public string RackUnit { get; set; }
        public string Blade { get; set; }
        public string BladeDetails { get; set; }

        public DateTime? Expiration { get; set; }
        public DateTime? DisposedDate { get; set; }

        public string ResourceText { get; set; }
        public string OwnerText { get; set; }

        public string[] Keywords { get; set; }

        /// <summary>
        /// Each getter reads only the side chosen by Hidden: with Hidden true, Value "a" and
        /// ValueSensitive null, it returns null rather than falling back to "a".
        /// </summary>
        public string GetCustomField1ValueOrSensitive() => CustomField1Hidden ? CustomField1ValueSensitive : CustomField1Value;
        public string GetCustomField2ValueOrSensitive() => CustomField2Hidden ? CustomField2ValueSensitive : CustomField2Value;
        public string GetCustomField3ValueOrSensitive() => CustomField3Hidden ? CustomField3ValueSensitive : CustomField3Value;
        public string GetCustomField4ValueOrSensitive() => CustomField4Hidden ? CustomField4ValueSensitive : CustomField4Value;
        public string GetCustomField5ValueOrSensitive() => CustomField5Hidden ? CustomField5ValueSensitive : CustomField5Value;
    }

    public class CustomFieldEntity
    {
        public string CustomFieldTitle { get; set; }
        public bool CustomFieldHidden { get; set; }
        public CustomFieldType CustomFieldType { get; set; }
        public string CustomFieldValue { get; set; }
        public string CustomFieldValueSensitive { get; set; }
        public object Tag { get; set; }

        /// <summary>A hidden field keeps its value in CustomFieldValueSensitive, any other in CustomFieldValue.</summary>
        public void SetCustomFieldValueOrSensitive(string value)
        {
            // Only one side is written and the other keeps its old value, so flipping
            // CustomFieldHidden after a set makes the getter return the untouched side.
            if (CustomFieldHidden)
            {
                CustomFieldValueSensitive = value;
            }
            else
            {
                CustomFieldValue = value;
            }
        }

        public string GetCustomFieldValueOrSensitive() => CustomFieldHidden ? CustomFieldValueSensitive : CustomFieldValue;
    }

    public class ConnectionDataEntry
    {
        /// <summary>
        /// Get-only and created empty, so callers add types to this list rather than replacing it.
        /// </summary>
        public List<DataEntryConnectionTypeInfo> ConnectionTypes { get; } = new List<DataEntryConnectionTypeInfo>();
        public string DownloadUrl { get; set; }
        public string Url { get; set; }
        public string UrlMain { get; set; }
        public string Host { get; set; }
        public string Employee { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class DataEntryConnectionTypeInfo
    {
        public DataEntryConnectionType DataEntryConnectionType { get; set; }
        public string SubConnectionType { get; set; }
    }

    /// <summary>The PAM account of a PAM entry, or the PAM provider of a PAM provider entry.</summary>
    public class ConnectionPam
    {
        public string PamType { get; set; }
        public string ConnectionSubType { get; set; }
        public Guid? AnyIdentityTemplateID { get; set; }
        public string ProviderName { get; set; }
        public string Host { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool LastHeartbeatSuccessful { get; set; }
        public DateTime? LastHeartbeatDateTime { get; set; }
    }

    public class CyberArkAccount
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string UserName { get; set; }
        public string Domain { get; set; }
        public string PlatformID { get; set; }
    }
}
