/*
 * Holds the fixed English labels and messages that the export puts into rows, warnings and
 * dialogs. Each is a const string, so its text is compiled into every caller, and a change takes
 * effect only once those callers are rebuilt. Names ending in X (and Y) are composite-format
 * patterns whose {0} and {1} are filled by string.Format.
 */
namespace Daldevel.RemoteDesktopManager.Properties
{
    /// <summary>
    /// Short labels: row captions, section titles, button text and warning titles.
    /// </summary>
    public static class UIResources
    {
        public const string lblAddress = "Address";
        public const string lblAsset = "Asset";
        /// <summary>
        /// One placeholder. For example, string.Format(lblAuthorizedByX, "Erin") gives "Authorized
        /// by Erin", the prefix the tests expect on a temporary-access warning title.
        /// </summary>
        public const string lblAuthorizedByX = "Authorized by {0}";
        public const string lblBadKey = "Bad key";
        public const string lblBlade = "Blade";
        public const string lblBladeDetails = "Blade details";
        public const string lblCancel = "Cancel";
        /// <summary>
        /// The tests expect this verbatim as the title of the warning shown for a checked-out
        /// entry.
        /// </summary>
        public const string lblCheckedOut = "Checked out";
        /// <summary>
        /// One placeholder, which takes the name of whoever holds the check-out.
        /// </summary>
        public const string lblCheckedOutByX = "Checked out by {0}";
        public const string lblClearClipboardDelay = "Clear clipboard delay";
        public const string lblClickHereForMoreInformation = "Click here for more information";
        public const string lblClipboardCopyMethod = "Clipboard copy method";
        public const string lblContact = "Contact";
        public const string lblCopy = "Copy";
        public const string lblCredentialCopyOptions = "Credential copy options";
        /// <summary>
        /// Titles 1 to 5 are fixed strings. lblCustomFieldTitleX below is the pattern form, with
        /// the field number as {0}.
        /// </summary>
        public const string lblCustomFieldTitle1 = "Custom field 1";
        public const string lblCustomFieldTitle2 = "Custom field 2";
        public const string lblCustomFieldTitle3 = "Custom field 3";
        public const string lblCustomFieldTitle4 = "Custom field 4";
        public const string lblCustomFieldTitle5 = "Custom field 5";
        public const string lblCustomFieldTitleX = "Custom field {0}";
        /// <summary>
        /// This message and the next one name the two possible reasons for a decryption error, so
        /// callers can pick the one that fits the failure.
        /// </summary>
        public const string lblDecryptionErrorMaybeBadCipher = "Decryption error: the data may be damaged";
        public const string lblDecryptionErrorMaybeBadKey = "Decryption error: the password may be wrong";
        public const string lblDescription = "Description";
        public const string lblDisabled = "Disabled";
        public const string lblDisposedDate = "Disposed date";
        public const string lblDomain = "Domain";
        public const string lblDontShowThisMessageAgain = "Don't show this message again";
        public const string lblEnterPassword = "Enter password";
        public const string lblExpirationDate = "Expiration date";
        public const string lblFloor = "Floor";
        public const string lblFolder = "Folder";
        /// <summary>
        /// This label, lblUserName and lblPassword caption the three credential rows that
        /// ConnectionTypeDescriptor.ExportToHtml builds.
        /// </summary>
        public const string lblHost = "Host";
        public const string lblInvalidKeySizeSpecified = "Invalid key size specified";
        public const string lblInvalidPassword = "Invalid password";
        public const string lblKeywords = "Keywords";
        public const string lblLastSuccessfulHeartbeat = "Last successful heartbeat";
        public const string lblLockedEdit = "Locked for edit";
        public const string lblModifiedBy = "Modified by";
        public const string lblModifiedOn = "Modified on";
        public const string lblName = "Name";
        /// <summary>
        /// The tests expect GetRowTable to contain this text when it has no rows and is asked to
        /// show an empty table anyway.
        /// </summary>
        public const string lblNoDataToDisplay = "No data to display";
        public const string lblOk = "OK";
        public const string lblOutOfSync = "Out of sync";
        public const string lblOwner = "Owner";
        public const string lblPassword = "Password";
        public const string lblPlatform = "Platform";
        public const string lblPleaseEnterThePassword = "Please enter the password";
        public const string lblProvider = "Provider";
        public const string lblRack = "Rack";
        public const string lblRackUnit = "Rack unit";
        public const string lblResource = "Resource";
        public const string lblReveal = "Reveal";
        public const string lblRoom = "Room";
        public const string lblSend = "Send";
        public const string lblSite = "Site";
        public const string lblTeam = "Team";
        /// <summary>
        /// Full sentence used as a label. Its name spells out the whole text, so a change to the
        /// text leaves the name misleading.
        /// </summary>
        public const string lblThisEntryTypeIsDeprecatedNewFunctionalitiesWillNotBeDevelopedAndItMayEventuallyBeRemoved = "This entry type is deprecated: new functionalities will not be developed and it may eventually be removed.";
        public const string lblUnsealEntry = "Unseal entry";
        public const string lblUserName = "User name";
        public const string lblValue = "Value";
        public const string lblVault = "Vault";
        public const string lblWebsite = "Website";
        /// <summary>
        /// This pattern and the next two fill the single {0} with the value that follows "until".
        /// </summary>
        public const string lblYouHaveTheRightToExecuteThisEntryUntilX = "You have the right to execute this entry until {0}";
        public const string lblYouHaveTheRightToUseThisEntryUntilX = "You have the right to use this entry until {0}";
        public const string lblYouHaveTheRightToViewThisEntrysCredentialsUntilX = "You have the right to view this entry's credentials until {0}";
        /// <summary>
        /// Two placeholders, in order: {0} fills the permission-set name and {1} fills the value
        /// after "until".
        /// </summary>
        public const string lblYouHaveTheXPermissionSetOnThisEntryUntilY = "You have the {0} permission set on this entry until {1}";
    }

    /// <summary>
    /// Full-sentence messages for warnings and notices, as opposed to the short labels above.
    /// </summary>
    public static class MsgResources
    {
        /// <summary>
        /// {0} takes the name of the entry type that needs a license.
        /// </summary>
        public const string ALicenseIsRequiredAnEntryOfTypeXCannotBeUsedOnAFreeVersionOfRDM = "A license is required: an entry of type {0} cannot be used on a free version.";
        /// <summary>
        /// The tests expect this verbatim as the title of the warning for an entry that carries a
        /// command-line event, when risky events are set to inform.
        /// </summary>
        public const string EntryContainsCommandLineScriptEvent = "This entry contains an event that runs a command line or a script.";
        public const string PAMCredentialHasBeenLockedDueInabilityRevokePrivilegedRightsDuringCheckIn = "The credential has been locked: its privileged rights could not be revoked during check-in.";
        public const string SealedEntriesCannotBeAccessedInOfflineMode = "Sealed entries cannot be accessed in offline mode.";
        public const string ThisIsASealedEntry = "This is a sealed entry.";
        /// <summary>
        /// Shown before unsealing; the wording says that administrators will be notified.
        /// </summary>
        public const string UnsealingThisEntryWillNotifyTheAdministrators = "Unsealing this entry will notify the administrators.";
    }
}
