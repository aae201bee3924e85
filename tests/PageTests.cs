/*
 * Renders whole HTML pages through HtmlExportManager's Export, Sealed,
 * CreateClipboardDiagnosticReport and ExportDataGridView, then checks the markup for the values
 * each test supplied. Each test builds its own engine, but ConnectionTypeManager.Descriptors and
 * ThemeManager.Theme are process-wide and are changed directly. Password-protected output is
 * checked by decrypting it here with the salt, IV and key-derivation layout the page script uses,
 * so a change to that layout has to be made in both places.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Xunit;

namespace HtmlExport.Tests
{
    /// <summary>Each page job rendered, read for the values it was given.</summary>
    public class PageTests
    {
        [Fact]
        public void Export_RendersEachEntryWithItsSectionsAndTheChosenStyle()
        {
            var engine = Fixture.NewEngine();
            // The angle brackets in the name make the h1 check prove the title is HTML-encoded
            // (&lt;01&gt;) rather than written raw. The srv01 host and P@ss password checked below
            // are not set in this test, so they come from the fixture's server.
            var server = Fixture.Server("Web <01>");
            server.MetaInformation.CustomField1Title = "PIN";
            // Marking field 1 hidden with a sensitive value means it must render inside a secret
            // details block with Reveal and Copy links, not as plain text.
            server.MetaInformation.CustomField1Hidden = true;
            server.MetaInformation.CustomField1ValueSensitive = "4242";
            server.MetaInformation.Keywords = new[] { "prod" };
            // The sub-connection must appear as its own h3 section showing its own host.
            server.SubConnections.Add(new Connection { Name = "Console", ConnectionType = ConnectionType.RDPConfigured, Url = "console01" });
            // The contact's ConnectionSubType matches this TypeID, so the contact is described by
            // this deprecated descriptor. That gives the page a deprecation warning whose hide
            // link ends with DeprecatedCustomID ("old").
            var deprecated = new ConnectionTypeDescriptor { ConnectionType = ConnectionType.Contact, TypeID = "OldContact", Name = "Old contact", IsDeprecated = true, DeprecatedCustomID = "old" };
            ConnectionTypeManager.Descriptors.Insert(0, deprecated);

            // The descriptor list is shared by the whole process, so the finally removes the
            // inserted descriptor even when an assertion fails.
            try
            {
                var contact = new Connection { Name = "Helpdesk", ConnectionType = ConnectionType.Contact, ConnectionSubType = "OldContact" };
                // EmbedAsset inlines the stylesheet, which the style-block and white background
                // checks read.
                var page = HtmlExportManager.Export(engine, Fixture.List(contact, server), "My export", new HtmlExportParameters { EmbedAsset = true });

                Assert.Contains("<title>My export</title>", page);
                Assert.Contains("<div class=\"warning--title\">" + UIResources.lblThisEntryTypeIsDeprecatedNewFunctionalitiesWillNotBeDevelopedAndItMayEventuallyBeRemoved, page);
                Assert.Contains("href=\"app://DashboardWarningHide/old\">" + UIResources.lblDontShowThisMessageAgain, page);
                Assert.Contains("<h1>Web &lt;01&gt;</h1><h2>Remote Desktop (RDP)</h2>", page);
                Assert.Contains(">srv01</div>", page);
                Assert.Contains("<span class=\"keyword\">prod</span>", page);
                Assert.Matches("<details class=\"secret\"><summary>[^<]*</summary><span class=\"preserveBreaks\">P@ss</span></details>", page);
                Assert.Matches("PIN</span></td><td [^>]*><details class=\"secret\">.*4242.*href=\"app://RevealItem/\">Reveal</a> <a [^>]*href=\"app://Execute/CopyCustomField1\">Copy</a></td>", page);
                Assert.Contains("<h3>Console</h3>", page);
                Assert.Contains(">console01</div>", page);
                Assert.Contains("<style type=\"text/css\">body {", page);
                Assert.Contains("background: #ffffff;", page);
                // No leftover double braces means every template placeholder was filled.
                Assert.DoesNotContain("{{", page);

                // With the global theme set to Black, the export links a stylesheet whose file
                // name ends in -dark.css.
                ThemeManager.Theme = WindowsUITheme.Black;
                page = HtmlExportManager.Export(engine, Fixture.List(server), "Dark", new HtmlExportParameters());
                // Without EmbedAsset the CSS is only referenced, so the href is pulled out, turned
                // into a local path through Uri, and the file is read to check the dark
                // background.
                var link = Regex.Match(page, "<link rel=\"stylesheet\" type=\"text/css\" href=\"([^\"]*-dark\\.css)\"").Groups[1].Value;
                Assert.Contains("background: #1f1f1f;", File.ReadAllText(new Uri(link).LocalPath));

                // An empty list still yields a page, with no entry blocks and no warnings, since
                // the deprecation warning came only from the contact.
                page = HtmlExportManager.Export(engine, Fixture.List(), "Empty", new HtmlExportParameters { EmbedAsset = true });
                Assert.DoesNotContain("class=\"entry\"", page);
                Assert.DoesNotContain("class=\"warning", page);
            }
            finally
            {
                ConnectionTypeManager.Descriptors.Remove(deprecated);
            }
        }

        [Fact]
        public void Export_WithPassword_WritesSecretsEncryptedAndTheScriptThatAsksForIt()
        {
            var engine = Fixture.NewEngine();
            var server = Fixture.Server();
            // The entry password and hidden field 4 are the two secrets, and they are expected in
            // that order in the page.
            server.Password = "Tr0ub4dor&3";
            server.MetaInformation.CustomField4Hidden = true;
            server.MetaInformation.CustomField4ValueSensitive = "field secret";

            // With Password set, secrets appear only as data-cipher attributes, next to a script
            // that decrypts them in the browser with crypto.subtle.
            var page = HtmlExportManager.Export(engine, Fixture.List(server), "Locked", new HtmlExportParameters { EmbedAsset = true, Password = "open sesame" });

            Assert.DoesNotContain("Tr0ub4dor", page);
            Assert.DoesNotContain("field secret", page);
            // Each data-cipher value is decrypted with the export password, and the array
            // comparison also fixes their count and order.
            var ciphers = Regex.Matches(page, "data-cipher=\"([^\"]+)\"").Cast<Match>().Select(x => Decrypt(x.Groups[1].Value, "open sesame")).ToArray();
            Assert.Equal(new[] { "Tr0ub4dor&3", "field secret" }, ciphers);
            // A different password derives a different key, so decrypting the first cipher must
            // throw a CryptographicException.
            Assert.ThrowsAny<CryptographicException>(() => Decrypt(Regex.Match(page, "data-cipher=\"([^\"]+)\"").Groups[1].Value, "wrong"));
            Assert.Contains("crypto.subtle", page);
            // The invalid-password message is written into the script as a quoted string in place
            // of the %InvalidDecryptionKey% token.
            Assert.Contains("'" + UIResources.lblInvalidPassword + "'", page);
            Assert.DoesNotContain("%InvalidDecryptionKey%", page);

            // Web mode without a password leaves secrets out entirely instead of encrypting them,
            // and emits no decryption script.
            page = HtmlExportManager.Export(engine, Fixture.List(server), "Web", new HtmlExportParameters { EmbedAsset = true, Mode = HtmlExportMode.Web });
            Assert.DoesNotContain("Tr0ub4dor", page);
            Assert.DoesNotContain("field secret", page);
            Assert.DoesNotContain("crypto.subtle", page);
        }

        /// <summary>The page script's decryption: base64 of salt, IV and AES-CBC cipher text, PBKDF2-SHA256 key.</summary>
        private static string Decrypt(string cipher, string password)
        {
            // Layout: bytes 0–15 are the salt, 16–31 the IV, and the rest is cipher text.
            var data = Convert.FromBase64String(cipher);

            // PBKDF2 with SHA-256 and 10,000 iterations gives a 32-byte key, so AES-256. These
            // values must match the page script.
            using (var keyDerivation = new Rfc2898DeriveBytes(password, data.Take(16).ToArray(), 10000, HashAlgorithmName.SHA256))
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(keyDerivation.GetBytes(32), data.Skip(16).Take(16).ToArray()))
            {
                // Decrypting from offset 32 with length 32 less than the total handles, for
                // example, a 64-byte payload as 32 bytes (two blocks) of cipher text.
                // TransformFinalBlock also strips the default PKCS7 padding.
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 32, data.Length - 32));
            }
        }

        [Fact]
        public void Sealed_ShowsTheChestAndUnsealButtonOrTheOfflineText()
        {
            var engine = Fixture.NewEngine();

            // On an online engine the sealed page shows both sealed-entry messages and an Unseal
            // button.
            var page = HtmlExportManager.Sealed(engine, Fixture.Server(), new HtmlExportParameters { EmbedAsset = true });

            // With EmbedAsset the chest image is inlined as a base64 PNG data URI, and the source
            // file must also exist under the asset folder.
            Assert.Contains("<img src=\"data:image/png;base64,iVBOR", page);
            Assert.True(File.Exists(Path.Combine(HtmlAssetManager.AssetFolder, "Images", "SealedChest.png")));
            Assert.Contains(MsgResources.ThisIsASealedEntry, page);
            Assert.Contains(MsgResources.UnsealingThisEntryWillNotifyTheAdministrators, page);
            Assert.Contains(">" + UIResources.lblUnsealEntry + "</button>", page);
            Assert.DoesNotContain(MsgResources.SealedEntriesCannotBeAccessedInOfflineMode, page);

            // Going offline swaps the Unseal button for the offline message.
            engine.IsOffline = true;
            page = HtmlExportManager.Sealed(engine, Fixture.Server(), new HtmlExportParameters { EmbedAsset = true });
            Assert.Contains(MsgResources.SealedEntriesCannotBeAccessedInOfflineMode, page);
            Assert.DoesNotContain(UIResources.lblUnsealEntry, page);
        }

        [Fact]
        public void CreateClipboardDiagnosticReport_ShowsTheValuesAndTheFourTables()
        {
            Fixture.NewEngine();
            // The report comes back as bytes and is read as UTF-8. The -5 is rendered as Disabled
            // with its absolute value: -5 → "Disabled (5)".
            var bytes = HtmlExportManager.CreateClipboardDiagnosticReport(-5, ClipboardCopyMethod.DelayedRendering, CredentialCopyOptionMode.PasswordOnly,
                new[] { new ClipboardRequesterInformation { Id = 11, Name = "spy.exe", CommandLine = "spy --watch", PrivateFormatViolation = true } },
                new[] { new ClipboardRequesterInformation { Id = 22, Name = "editor.exe" } },
                new[] { new ClipboardBlacklistConfiguration { Enabled = true, Description = "No spies", ProcessNameDisplay = "spy*" } },
                new[] { new ClipboardDelayConfiguration { Description = "Slow app", ProcessNameDisplay = "slow.exe", DelayInMilliseconds = 250 } });
            var page = Encoding.UTF8.GetString(bytes);

            Assert.Contains("<td class=\"data-section--value\">" + UIResources.lblDisabled + " (5)</td>", page);
            // Enum values are shown as spaced words: DelayedRendering → "Delayed Rendering",
            // PasswordOnly → "Password Only".
            Assert.Contains(">Delayed Rendering<", page);
            Assert.Contains(">Password Only<", page);
            // Newlines are replaced because "." in the pattern does not match them. The pattern
            // fixes the table order (Delays, Blacklists, Whitelisted, Requesters) and the column
            // order within each table. The delay row shows False because its Enabled is never set.
            Assert.Matches("Delays</h3>.*>False<.*>Slow app<.*>slow.exe<.*>250<.*Blacklists</h3>.*>True<.*>No spies<.*>spy\\*<.*Whitelisted</h3>.*>22<.*>editor.exe<.*Requesters</h3>.*>11<.*>spy.exe<.*>spy --watch<.*>0<.*>True<", page.Replace("\n", " "));
            Assert.Contains("fill=\"#6B4FBB\"", page);
        }

        [Fact]
        public void ExportDataGridView_WritesColumnsAndRowsAsATable()
        {
            Fixture.NewEngine();
            // A null first argument still produces a page. Cell text is HTML-encoded: "Beta & co"
            // → "Beta &amp; co".
            var page = HtmlExportManager.ExportDataGridView(null, new DataGridViewTemplateModel { Columns = new[] { "Name", "Host" }, Rows = new[] { new[] { "Alpha", "a01" }, new[] { "Beta & co", "b02" } } });

            Assert.Contains("<th>Name</th><th>Host</th>", page);
            Assert.Matches("<tr><td [^>]*>Alpha</td><td [^>]*>a01</td></tr><tr><td [^>]*>Beta &amp; co</td><td [^>]*>b02</td></tr>", page);
            Assert.Contains("<style type=\"text/css\">body {", page);
        }
    }
}
