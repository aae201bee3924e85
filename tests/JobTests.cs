/*
 * Exercises the public jobs of HtmlExportManager the way a caller does. Each test starts from
 * Fixture, which makes a fresh engine current and resets the theme and hidden warnings, since the
 * managers keep static state. One test builds a full model from entries of several types and
 * checks every section and warning. The others cover the image fallback chain, HTML fragment
 * builders, date text, PNG encoding and the action-button colour.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Results;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Xunit;

namespace HtmlExport.Tests
{
    /// <summary>One test a public job of HtmlExportManager, through the calls a caller makes.</summary>
    public class JobTests
    {
        /// <summary>
        /// Three entries of different types go through a single GetEntryModel call. Each assertion
        /// below ties one piece of set-up data to the row or warning it must produce.
        /// </summary>
        [Fact]
        public void GetEntryModel_FillsEverySectionAndWarningFromEntriesOfSeveralTypes()
        {
            var engine = Fixture.NewEngine();
            // Temporary access must be on for the access request below to yield a temporary-access
            // warning. RiskyEvents.Inform is what makes the command-line event produce a warning.
            engine.DataSourceSettings.EnableTemporaryAccess = true;
            engine.DataSourceSettings.RiskyEvents = RiskyEvents.Inform;
            engine.DataSource.CurrentUserID = "u1";
            engine.DataSource.UserNames["u2"] = "Carol";
            engine.DataSource.Contacts["c1"] = "Dave";

            // A sealed CyberArk entry. The tests expect it to produce the "Sealed" warning and,
            // because the stubbed registration always reports a free engine, the free-license
            // dashboard warning.
            var account = new Connection { Name = "Vault account", GroupMain = "Vault", ConnectionType = ConnectionType.CyberArk, SealState = SealState.Sealed };
            account.CyberArkAccount.Name = "svc";
            account.CyberArkAccount.Address = "db01";
            account.CyberArkAccount.UserName = "svc_user";
            account.EventCommandLines.Add("cmd.exe /c run.bat");
            // The checker-out "u2" is resolved through UserNames, so the warning details become
            // "Carol | maintenance".
            engine.DataSource.ConnectionStates.Add(new ConnectionStateInformationDetail { ConnectionID = account.ID, State = ConnectionStateType.CheckedOut, UserID = "u2", Comment = "maintenance" });
            // The request belongs to the current user "u1" and expires in two hours, so it is
            // still active and yields an "Authorized by Erin" warning.
            engine.DataSource.AccessRequests.Add(new AccessRequest { ConnectionID = account.ID, UserID = "u1", ResolvedAction = AccessRequestAction.View, AuthorizationExpirationDate = DateTime.UtcNow.AddHours(2), AuthorizedLoggedUserName = "Erin" });

            var server = Fixture.Server();
            // The expected value is "Runs Server": $NAME$ is replaced with the entry's own name.
            server.Description = "Runs $NAME$";
            // Three days back, which the audit row must show as "3 day(s) ago".
            server.UpdateDateTime = DateTime.Now.AddDays(-3);
            server.UpdatedBy = "alice";
            server.MetaInformation.CustomField2Value = "rack note";
            // The blank keyword must leave no trace in the rows: the expected general values hold
            // only "prod".
            server.MetaInformation.Keywords = new[] { "prod", " " };
            // Contact ids are resolved through Contacts, so the row shows "Dave".
            server.MetaInformation.ContactLinkID = "c1";
            server.MetaInformation.Site = "Lab";
            server.SubConnections.Add(new Connection { Name = "Child", ConnectionType = ConnectionType.RDPConfigured, Url = "child01" });

            var site = new Connection { Name = "Bank", GroupMain = "Web", ConnectionType = ConnectionType.DataEntry };
            site.DataEntry.ConnectionTypes.Add(new DataEntryConnectionTypeInfo { DataEntryConnectionType = DataEntryConnectionType.Web });
            site.DataEntry.Url = "https://bank.example";
            site.DataEntry.UserName = "bob";

            // Entries come back in input order, which the Entries[0..2] indexing below relies on.
            var model = HtmlExportManager.GetEntryModel(engine, Fixture.List(account, server, site), "Export", new HtmlExportParameters { ShowState = true });

            Assert.Equal("Export", model.FileName);
            // Warnings are expected in this order: sealed, command-line event, then check-out.
            Assert.Equal(new[] { "Sealed", MsgResources.EntryContainsCommandLineScriptEvent, UIResources.lblCheckedOut }, model.Warnings.Select(x => x.Title));
            Assert.Equal("Carol | maintenance", model.Warnings[2].Details.Trim());
            // The id joins a fixed prefix to the descriptor's TypeID, "CyberArk".
            Assert.Equal("FreeLicenseWarning-CyberArk", model.DashboardWarnings.Single().Id);

            var (a, s, w) = (model.Entries[0], model.Entries[1], model.Entries[2]);
            Assert.StartsWith(string.Format(UIResources.lblAuthorizedByX, "Erin"), a.TemporaryAccessWarnings.Single().Title);
            Assert.Equal(new[] { "svc", "db01" }, a.GeneralRows.Take(2).Select(x => x.Value));
            // The CyberArk credentials hold no password, so only two connection rows remain.
            Assert.Equal(new[] { "db01", "svc_user" }, a.ConnectionRows.Select(x => x.Value));

            Assert.Equal(("Server", "Remote Desktop (RDP)"), (s.Title, s.SubTitle));
            Assert.Contains("<svg", s.Image);
            Assert.Equal(new[] { "Servers", "Runs Server", "prod", "Dave" }, s.GeneralRows.Select(x => x.Value));
            Assert.IsType<OverviewRowKeyword>(s.GeneralRows[2]);
            Assert.Equal(new[] { "srv01", "admin" }, s.ConnectionRows.Take(2).Select(x => x.Value));
            Assert.IsType<OverviewRowPassword>(s.ConnectionRows[2]);
            // Only custom field 2 has a value, so the table has a single row; its column 1 holds
            // the value.
            Assert.Equal("rack note", s.CustomFieldTable.Rows.Single()[1].Value);
            var audit = Assert.IsType<OverviewRowAudit>(s.AdditionalInfoRows.Single());
            Assert.Equal(("3 day(s) ago", "alice"), (audit.DateAgo, audit.User));
            Assert.Equal("Lab", s.AssetRows[1].Value);
            Assert.Equal("child01", s.SubConnectionOverviews.Single().ConnectionSubRows.Single().Value);

            Assert.Equal(new[] { "Web", "https://bank.example" }, w.GeneralRows.Select(x => x.Value));
            Assert.Equal(new[] { "https://bank.example", "bob" }, w.ConnectionRows.Select(x => x.Value));
        }

        /// <summary>
        /// Tests the order of image sources: stored image, then a colour-tinted type SVG, then a
        /// PAM sub-type image, then the palette SVG, then a custom image by name.
        /// </summary>
        [Fact]
        public void GetImageFromConnection_TakesTheStoredImageThenColouredSvgThenPamImageThenPaletteSvgThenCustomImage()
        {
            var engine = Fixture.NewEngine();
            // A null typeID returns the single PAM descriptor, whose LargeImages the test fills.
            var pamDescriptor = ConnectionTypeManager.FindConnector(engine, ConnectionType.PAM, null);

            using (var stored = new Bitmap(2, 2))
            using (var pamImage = new Bitmap(3, 3))
            using (var custom = new Bitmap(4, 4))
            {
                engine.DataSource.Images["md5"] = stored;
                pamDescriptor.LargeImages["Windows"] = pamImage;
                CustomImageManager.CustomImages["logo"] = custom;

                // Both dictionaries are static and shared across tests, so the finally block
                // removes what this test added even when an assertion fails.
                try
                {
                    string Image(Connection connection) => HtmlExportManager.GetImageFromConnection(engine, connection);

                    var storedImage = Fixture.Server();
                    storedImage.HasImage = true;
                    storedImage.ImageMD5 = "md5";
                    // A colour is set, but the stored image must still win.
                    storedImage.ImageName = "#123456";
                    Assert.Equal(HtmlExportManager.ImageToBase64WithHtmlTag(stored), Image(storedImage));

                    var missingLinked = new Connection { HasLinkedImage = true, ImageMD5 = "none", ConnectionType = ConnectionType.RDPConfigured };
                    // A linked image whose MD5 is not stored gives an img tag with empty data
                    // instead of falling through to an SVG.
                    Assert.Equal("<img src=\"data:image/png;base64,\" />", Image(missingLinked));

                    // A palette name as ImageName tints the type SVG with that palette's hex; a
                    // "#" value, as on the next line, is used as the colour directly.
                    Assert.Contains("fill=\"#0078D4\"", Image(new Connection { ConnectionType = ConnectionType.Contact, ImageName = "BlueShade0_0" }));
                    Assert.Contains("fill=\"#123456\"", Image(new Connection { ConnectionType = ConnectionType.Contact, ImageName = "#123456" }));

                    var pam = new Connection { ConnectionType = ConnectionType.PAM };
                    pam.PAM.ConnectionSubType = "Windows";
                    Assert.Equal(HtmlExportManager.ImageToBase64WithHtmlTag(pamImage), Image(pam));
                    pam.PAM.ConnectionSubType = "Linux";
                    // "Linux" has no large image, so the default palette colour is used.
                    Assert.Contains("fill=\"#5A5A5A\"", Image(pam));

                    // Group has no descriptor, so only the custom image named by ImageName
                    // applies. With no name, the result is null, as it is for a null entry.
                    Assert.Equal(HtmlExportManager.ImageToBase64WithHtmlTag(custom), Image(new Connection { ConnectionType = ConnectionType.Group, ImageName = "logo" }));
                    Assert.Null(Image(new Connection { ConnectionType = ConnectionType.Group }));
                    Assert.Null(Image(null));
                }
                finally
                {
                    pamDescriptor.LargeImages.Clear();
                    CustomImageManager.CustomImages.Clear();
                }
            }
        }

        /// <summary>
        /// Checks that label text and title are HTML-encoded, the nesting of a row, the empty and
        /// non-empty table cases, and that the container writers do nothing when given a null
        /// builder.
        /// </summary>
        [Fact]
        public void HtmlFragments_EncodeLabelsAndBuildRowsTablesAndContainers()
        {
            var label = HtmlExportManager.GetRowLabel("<b>Host</b>", "host", "a\"b");
            Assert.Equal("<div title=\"a&quot;b\" class=\"data-section--label host\"><span>&lt;b&gt;Host&lt;/b&gt;</span></div>", label);

            var row = HtmlExportManager.GetRow(label, "<i>v</i>", "[icon]", "[action]");
            Assert.Matches("^<div class=\"data-section\">\\s*\\[icon\\]\\s*<div class=\"data-section--label-holder\">\\s*" + System.Text.RegularExpressions.Regex.Escape(label) + "<i>v</i>\\s*</div>\\s*\\[action\\]</div>\\s*$", row);

            // With no rows, the result is empty unless the third argument asks for the "no data"
            // table.
            Assert.Equal(string.Empty, HtmlExportManager.GetRowTable(new[] { "A" }, new string[0][]));
            Assert.Contains(UIResources.lblNoDataToDisplay, HtmlExportManager.GetRowTable(new[] { "A" }, null, true));
            var table = HtmlExportManager.GetRowTable(new[] { "A", "B" }, new[] { new[] { "1", "2" }, new[] { "3", "4" } });
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(table, "<th>").Count);
            // Cells within a row are joined by "\r\n".
            Assert.Contains("<tr><td class=\"data-section--value preserveBreaks\">3</td>\r\n<td class=\"data-section--value preserveBreaks\">4</td></tr>", table);

            var div = new StringBuilder();
            HtmlExportManager.WriteItemContentStart("General", div);
            div.Append("x");
            HtmlExportManager.WriteItemContentEnd(div);
            HtmlExportManager.WriteItemContentStart("General", null);
            HtmlExportManager.WriteItemContentEnd(null);
            Assert.Equal(HtmlExportManager.GetItemContentStart("General") + "x</div>", div.ToString());
            Assert.Equal("<div class=\"data-section-container General\">", HtmlExportManager.GetItemContentStart("General"));
        }

        /// <summary>
        /// A null date gives an empty string. Otherwise the current culture's "d" format is used,
        /// or "F" when the flag is set. The "ago" form counts whole units, so 5 hours and 1 minute
        /// back gives "5 hour(s) ago".
        /// </summary>
        [Fact]
        public void DateValues_AreEmptyForNullAndFormattedOrAgoOtherwise()
        {
            var date = new DateTime(2026, 3, 4, 5, 6, 7);

            Assert.Equal(string.Empty, HtmlExportManager.GetRowValueDate(null));
            Assert.Equal(date.ToString("d"), HtmlExportManager.GetRowValueDate(date));
            Assert.Equal(date.ToString("F"), HtmlExportManager.GetRowValueDate(date, true));
            Assert.Equal(string.Empty, HtmlExportManager.GetRowValueDateAgo(null));
            Assert.Equal("5 hour(s) ago", HtmlExportManager.GetRowValueDateAgo(DateTime.Now.AddHours(-5).AddMinutes(-1)));
        }

        /// <summary>
        /// Decodes the data URI back into a bitmap, checking the format, size and one pixel so the
        /// round trip is shown to be lossless.
        /// </summary>
        [Fact]
        public void ImageToBase64WithHtmlTag_WritesTheImageAsPng()
        {
            using (var bitmap = new Bitmap(3, 2))
            {
                bitmap.SetPixel(1, 1, Color.Red);
                var tag = HtmlExportManager.ImageToBase64WithHtmlTag(bitmap);
                // Removes the data-URI prefix and the closing quote and "/>" of the tag to leave
                // only the base64 data.
                var data = tag.Substring("<img src=\"data:image/png;base64,".Length).TrimEnd(' ', '/', '>', '"');

                using (var decoded = new Bitmap(new MemoryStream(Convert.FromBase64String(data))))
                {
                    Assert.Equal(ImageFormat.Png, decoded.RawFormat);
                    Assert.Equal((3, 2), (decoded.Width, decoded.Height));
                    Assert.Equal(Color.Red.ToArgb(), decoded.GetPixel(1, 1).ToArgb());
                }
            }
        }

        [Fact]
        public void ActionButtonColor_IsThePaletteBlue()
        {
            // 0x0078D4 matches the hex listed for BlueShade0_0 in the palette.
            Assert.Equal(Color.FromArgb(0x00, 0x78, 0xD4).ToArgb(), HtmlExportManager.ActionButtonColor.ToArgb());
        }
    }
}
