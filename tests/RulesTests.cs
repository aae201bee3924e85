/*
 * Checks the decisions behind the export pages by reading the OverviewModel that
 * HtmlExportManager.GetEntryModel builds, rather than rendered HTML. Each test changes engine
 * settings, the data source's collections or global managers such as OptionManager and
 * DashboardWarningManager, then asks for the model of a single connection and compares titles,
 * values, buttons and warnings in order.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Business.Results;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Xunit;

namespace HtmlExport.Tests
{
    /// <summary>The rules the jobs rest on, through GetEntryModel.</summary>
    public class RulesTests
    {
        /// <summary>
        /// Wraps the one connection in a list. The default parameters set ShowState = true, and
        /// passing any parameters replaces them, so new HtmlExportParameters() turns state warnings
        /// off.
        /// </summary>
        private static OverviewModel Model(ConnectionEngine engine, Connection connection, HtmlExportParameters parameters = null)
        {
            return HtmlExportManager.GetEntryModel(engine, Fixture.List(connection), "Rules", parameters ?? new HtmlExportParameters { ShowState = true });
        }

        [Fact]
        public void CustomFieldTable_TitlesValuesAndButtonsFollowTheFieldAndTheRights()
        {
            var engine = Fixture.NewEngine();
            engine.DataSourceSettings.EnableDaldevelSend = true;
            var server = Fixture.Server();
            // With no custom field set, the table is null rather than empty.
            Assert.Null(Model(engine, server).Entries[0].CustomFieldTable);

            var meta = server.MetaInformation;
            meta.CustomField1Hidden = true;
            meta.CustomField1ValueSensitive = "one";
            meta.CustomField2Title = "Named";
            meta.CustomField2Value = "two";
            meta.CustomField4Hidden = true;
            meta.CustomField4ValueSensitive = "four";
            meta.CustomFieldEntities = new[]
            {
                new CustomFieldEntity { CustomFieldHidden = true, CustomFieldValueSensitive = "six" },
                new CustomFieldEntity { CustomFieldTitle = "Extra", CustomFieldValue = "seven" }
            };

            var table = Model(engine, server).Entries[0].CustomFieldTable;
            // Untitled fields are named by position, and fields 3 and 5, left empty, produce no
            // rows. The first entry of CustomFieldEntities is numbered 6, after the five fixed
            // fields.
            Assert.Equal(new[] { "Custom field 1", "Named", "Custom field 4", "Custom field 6", "Extra" }, table.Rows.Select(x => x[0].Value));
            Assert.Equal(new[] { "one", "two", "four", "six", "seven" }, table.Rows.Select(x => x[1].Value));
            // IsSecret follows the Hidden flag, not whether a title was given.
            Assert.Equal(new[] { true, false, true, true, false }, table.Rows.Select(x => x[1].IsSecret));
            // A secret row has three buttons in this order: Reveal, Send with the entry ID and the
            // property path, then Copy.
            Assert.Equal(new[] { "app://RevealItem/", $"app://Send/{server.ID}/MetaInformation.CustomField1ValueSensitive", "app://Execute/CopyCustomField1" }, table.Rows[0][1].Buttons.Select(x => x.Url));
            // Field 4 keeps its third slot, but it holds null, so button positions stay fixed.
            Assert.Null(table.Rows[2][1].Buttons[2]);
            // The extra field's Send link stops after the entry ID, with no property path.
            Assert.Equal("app://Send/" + server.ID + "/", table.Rows[3][1].Buttons[1].Url);

            // Without the right to view sensitive information, in Web mode, the secret value and
            // all its buttons become null while the plain value stays.
            engine.Role.AllowViewSensitiveInformation = false;
            table = Model(engine, server, new HtmlExportParameters { Mode = HtmlExportMode.Web }).Entries[0].CustomFieldTable;
            Assert.All(table.Rows[0][1].Buttons, Assert.Null);
            Assert.Null(table.Rows[0][1].Value);
            Assert.Equal("two", table.Rows[1][1].Value);
        }

        [Fact]
        public void Warnings_FollowSealEventsStateAndPamOfTheFirstEntry()
        {
            var engine = Fixture.NewEngine();
            // Inform makes an entry with command-line events produce the script-event warning.
            engine.DataSourceSettings.RiskyEvents = RiskyEvents.Inform;
            var server = Fixture.Server();
            server.SealState = SealState.WaitingUnsealing;
            server.EventCommandLines.Add("script.ps1");
            engine.DataSource.ConnectionStates.Add(new ConnectionStateInformation { ConnectionID = server.ID, State = ConnectionStateType.Locked });

            // Expected order: the seal state as spaced enum text, then the script event, then the
            // locked state, which needs ShowState.
            Assert.Equal(new[] { "Waiting Unsealing", MsgResources.EntryContainsCommandLineScriptEvent, UIResources.lblLockedEdit }, Model(engine, server).Warnings.Select(x => x.Title));

            // Listing the entry's ID in EventHash removes the script-event warning, and the bare
            // parameters turn ShowState off, so only the seal warning is left.
            OptionManager.OptionExtension.EventHash.Add(new ConnectionEventHash { ConnectionGuid = server.ID });
            try
            {
                Assert.Equal(new[] { "Waiting Unsealing" }, Model(engine, server, new HtmlExportParameters()).Warnings.Select(x => x.Title));
            }
            finally
            {
                // EventHash is global, so it is cleared even when the assertion fails.
                OptionManager.OptionExtension.EventHash.Clear();
            }

            var pam = new Connection { Name = "Account", ConnectionType = ConnectionType.PAM, SealState = SealState.Sealed };
            engine.DataSource.Pam.SyncStatus[pam.ID] = PamSyncStatus.OutOfSync;
            var account = new PamAccountViewModel();
            account.Checkouts.Add(new PamCheckout { Status = PamCheckoutStatus.CheckedOut, UserName = "Frank" });
            account.Checkouts.Add(new PamCheckout { Status = PamCheckoutStatus.LockedDueFailedToUpdatePermissions });
            engine.DataSource.Pam.Accounts[pam.ID] = account;

            // Although this entry is sealed, its warnings are only the sync status and the two
            // checkout states. Out of sync and locked checkouts are Errors, a plain checkout is
            // Information, and its Details carry the user name.
            var warnings = Model(engine, pam).Warnings;
            Assert.Equal(new[] { UIResources.lblOutOfSync, UIResources.lblCheckedOut, MsgResources.PAMCredentialHasBeenLockedDueInabilityRevokePrivilegedRightsDuringCheckIn }, warnings.Select(x => x.Title));
            Assert.Equal(new[] { WarningStateColor.Error, WarningStateColor.Information, WarningStateColor.Error }, warnings.Select(x => x.StateColor).ToArray());
            Assert.Equal(string.Format(UIResources.lblCheckedOutByX, "Frank"), warnings[1].Details);
        }

        [Fact]
        public void DashboardAndTemporaryAccessWarnings_DropHiddenExpiredAndUnresolvedOnes()
        {
            var engine = Fixture.NewEngine();
            engine.DataSourceSettings.EnableTemporaryAccess = true;
            engine.DataSource.CurrentUserID = "me";
            var setID = Guid.NewGuid();
            engine.DataSourceSettings.PermissionSets[setID] = "Operators";
            var account = new Connection { Name = "Vault", ConnectionType = ConnectionType.CyberArk };

            // Builds a request for the current user that expires the given number of hours from
            // now, so a negative count makes it already expired.
            AccessRequest Request(AccessRequestAction action, int hours, Guid? permissionSetID = null) => new AccessRequest { ConnectionID = account.ID, UserID = "me", ResolvedAction = action, AuthorizationExpirationDate = DateTime.UtcNow.AddHours(hours), AuthorizedLoggedUserName = "Gina", AuthorizationMessage = "ok", AuthorizedPermissionSetID = permissionSetID };
            // Expired, so it must not produce a warning.
            engine.DataSource.AccessRequests.Add(Request(AccessRequestAction.View, -1));
            engine.DataSource.AccessRequests.Add(Request(AccessRequestAction.Execute, 1));
            engine.DataSource.AccessRequests.Add(Request(AccessRequestAction.EditPermission, 1, setID));
            // Its permission set is not among the configured ones, so it is dropped. The other
            // user's request below is dropped too, which leaves two warnings.
            engine.DataSource.AccessRequests.Add(Request(AccessRequestAction.EditPermission, 1, Guid.NewGuid()));
            engine.DataSource.AccessRequests.Add(new AccessRequest { ConnectionID = account.ID, UserID = "other", ResolvedAction = AccessRequestAction.ViewCredential, AuthorizationExpirationDate = DateTime.UtcNow.AddHours(1) });

            var model = Model(engine, account);
            var temporary = model.Entries[0].TemporaryAccessWarnings;
            // Every title joins the authorizer text and the authorization message with " | ".
            Assert.All(temporary, x => Assert.Equal(string.Format(UIResources.lblAuthorizedByX, "Gina") + " | ok", x.Title));
            // Formatting with an empty date gives the fixed text that comes before the expiry
            // date, which StartsWith then matches.
            Assert.StartsWith(string.Format(UIResources.lblYouHaveTheRightToExecuteThisEntryUntilX, ""), temporary[0].Details);
            Assert.StartsWith(string.Format(UIResources.lblYouHaveTheXPermissionSetOnThisEntryUntilY, "Operators", ""), temporary[1].Details);
            Assert.Equal(2, temporary.Length);

            var free = model.DashboardWarnings.Single();
            // The message is formatted with the type's display name, and the single action button
            // links to the hide URL.
            Assert.Equal(string.Format(MsgResources.ALicenseIsRequiredAnEntryOfTypeXCannotBeUsedOnAFreeVersionOfRDM, "CyberArk account"), free.Message);
            Assert.Equal("app://DashboardWarningHide/FreeLicenseWarning-CyberArk", free.ActionButtons.Single().Url);

            // Once its Id is in HiddenWarningIds, later models leave the warning out.
            DashboardWarningManager.HiddenWarningIds.Add(free.Id);
            Assert.Empty(Model(engine, account).DashboardWarnings);
        }

        [Fact]
        public void DataEntryRows_SkipAnUnknownTypeAndKeepTheLaterKnownOnes()
        {
            var engine = Fixture.NewEngine();
            var site = new Connection { Name = "Site", ConnectionType = ConnectionType.DataEntry };
            // The undefined value 99 is skipped without stopping the loop, so the Web type after
            // it still yields the user-name row.
            site.DataEntry.ConnectionTypes.Add(new DataEntryConnectionTypeInfo { DataEntryConnectionType = (DataEntryConnectionType)99 });
            site.DataEntry.ConnectionTypes.Add(new DataEntryConnectionTypeInfo { DataEntryConnectionType = DataEntryConnectionType.Web });
            site.DataEntry.UserName = "henry";

            Assert.Equal(new[] { "henry" }, Model(engine, site).Entries[0].ConnectionRows.Select(x => x.Value));
        }
    }
}
