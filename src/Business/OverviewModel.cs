/*
 * Builds the model for an HTML overview export of entries: OverviewModel holds warnings and
 * entries, each entry holds arrays of rows whose subclasses tell the page how to draw them, and
 * OverviewTable nests a grid of cells. Action buttons are links made by
 * ProtocolHandlerManager.GenerateUriAction, and each button factory returns null when the action
 * is not allowed. Secrets become OverviewTable.Entry cells, whose constructor decides from the
 * export mode and password whether the page gets the plain value, an AES cipher text or nothing.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public enum HtmlExportMode
    {
        Default,
        Web
    }

    public enum WarningStateColor
    {
        Information,
        Warning,
        Error
    }

    public class HtmlExportParameters
    {
        /// <summary>Web exports leave secrets out of the page.</summary>
        public HtmlExportMode Mode { get; set; }

        /// <summary>When set, secrets are written encrypted with it and the page asks for it.</summary>
        public string Password { get; set; }

        /// <summary>CSS inline in the page rather than as an asset file.</summary>
        public bool EmbedAsset { get; set; }

        /// <summary>Shows the checked-out and locked warnings.</summary>
        public bool ShowState { get; set; }
    }

    public class OverviewModel
    {
        public string FileName { get; set; }
        public OverviewWarning[] Warnings { get; set; }
        public DashboardWarning[] DashboardWarnings { get; set; }
        public OverviewEntry[] Entries { get; set; }
    }

    public class OverviewEntry
    {
        public TemporaryAccessWarning[] TemporaryAccessWarnings { get; set; }
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Image { get; set; }
        public OverviewRow[] GeneralRows { get; set; }
        public OverviewRow[] ConnectionRows { get; set; }
        public OverviewTable CustomFieldTable { get; set; }
        public OverviewRow[] AdditionalInfoRows { get; set; }
        public OverviewRow[] AssetRows { get; set; }
        public SubConnectionOverview[] SubConnectionOverviews { get; set; }
    }

    public class SubConnectionOverview
    {
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Image { get; set; }
        public OverviewRow[] GeneralSubRows { get; set; }
        public OverviewRow[] ConnectionSubRows { get; set; }
        public OverviewRow[] AdditionalSubRows { get; set; }
    }

    public class OverviewRow
    {
        public string ClassName { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }

        public static ActionButton CreateCopyButton(bool allowed, ProtocolHandlerExecuteAction action)
        {
            return allowed ? new ActionButton { Url = ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.Execute, action.ToString()), LinkMessage = UIResources.lblCopy } : null;
        }

        public static ActionButton CreateRevealItemButton(bool allowed)
        {
            return allowed ? new ActionButton { Url = ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.RevealItem), LinkMessage = UIResources.lblReveal } : null;
        }

        /// <summary>The locator names the entry property that holds the secret to send.</summary>
        public static ActionButton CreateSendButton(ConnectionEngine engine, bool allowed, Connection connection, string locator)
        {
            return allowed ? new ActionButton { Url = ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.Send, connection.ID.ToString(), locator), LinkMessage = UIResources.lblSend } : null;
        }
    }

    public class OverviewRowHref : OverviewRow
    {
        public string Href { get; set; }
        public string ButtonSvg { get; set; }
    }

    public class OverviewRowKeyword : OverviewRow
    {
        public string[] Keywords { get; set; }
    }

    /// <summary>A password row; its secret is written as OverviewTable.Entry writes one.</summary>
    public class OverviewRowPassword : OverviewRow
    {
        public OverviewRowPassword(string password, HtmlExportParameters parameters)
        {
            // The same eight-dot mask stands for any non-empty password, so the shown value does
            // not reveal its length.
            Value = string.IsNullOrEmpty(password) ? null : "••••••••";
            // Web mode passes includeValue false, so the secret cell holds neither a plain nor an
            // encrypted value; other modes encrypt it when parameters.Password is set.
            Secret = new OverviewTable.Entry(password, parameters.Password, parameters.Mode != HtmlExportMode.Web, Array.Empty<ActionButton>());
        }

        public OverviewTable.Entry Secret { get; }
    }

    public class OverviewRowSpace : OverviewRow
    {
    }

    public class OverviewRowAudit : OverviewRow
    {
        public string DateAgo { get; set; }
        public string User { get; set; }
    }

    /// <summary>
    /// Derives from OverviewRow so a table can sit among other rows; Rows is jagged, and nothing
    /// here makes each row match Headers in length.
    /// </summary>
    public class OverviewTable : OverviewRow
    {
        public string[] Headers { get; set; }
        public Entry[][] Rows { get; set; }

        public class Entry
        {
            /// <summary>PBKDF2 rounds; the page's script derives the key with the same count.</summary>
            private const int Iterations = 10000;

            /// <summary>
            /// A plain cell: IsSecret stays false and Buttons stays null.
            /// </summary>
            public Entry(string value)
            {
                Value = value;
            }

            /// <summary>
            /// A secret. With includeValue it is written into the page, encrypted when a password is
            /// given (base64 of salt, IV and AES-CBC cipher text); without it the page does not hold it.
            /// </summary>
            public Entry(string value, string password, bool includeValue, ActionButton[] buttons)
            {
                IsSecret = true;
                Buttons = buttons;

                // Three outcomes: included without a password keeps the plain value; included with
                // one stores only EncryptedValue, with a null secret encrypted as the empty
                // string; not included leaves both null.
                if (includeValue && string.IsNullOrEmpty(password))
                {
                    Value = value;
                }
                else if (includeValue)
                {
                    EncryptedValue = Encrypt(value ?? string.Empty, password);
                }
            }

            public string Value { get; }
            public string EncryptedValue { get; }
            public bool IsSecret { get; }
            public ActionButton[] Buttons { get; }

            private static string Encrypt(string value, string password)
            {
                // A fresh random salt on each call means the same secret and password give
                // different output each time.
                var salt = new byte[16];

                using (var random = RandomNumberGenerator.Create())
                using (var aes = Aes.Create())
                {
                    random.GetBytes(salt);

                    // PBKDF2 with SHA-256 stretches the password and salt into a 32-byte key, so
                    // the cipher is AES-256.
                    using (var keyDerivation = new Rfc2898DeriveBytes(password, salt, Iterations, HashAlgorithmName.SHA256))
                    using (var encryptor = aes.CreateEncryptor(keyDerivation.GetBytes(32), aes.IV))
                    {
                        var plain = Encoding.UTF8.GetBytes(value);

                        // Output is salt (16 bytes), IV (16) and cipher text; a 5-byte value pads
                        // to one 16-byte block, so 48 bytes encode to 64 base64 characters, and an
                        // empty value also pads to one full block.
                        return Convert.ToBase64String(salt.Concat(aes.IV).Concat(encryptor.TransformFinalBlock(plain, 0, plain.Length)).ToArray());
                    }
                }
            }
        }
    }

    public class OverviewWarning
    {
        /// <summary>
        /// Set once through the constructor; the properties have no setters.
        /// </summary>
        public OverviewWarning(string details, string title, WarningStateColor stateColor)
        {
            Details = details;
            Title = title;
            StateColor = stateColor;
        }

        public string Details { get; }
        public string Title { get; }
        public WarningStateColor StateColor { get; }
    }

    public class DashboardWarning
    {
        public string Id { get; set; }
        public string Message { get; set; }
        public ActionButton[] ActionButtons { get; set; }
    }

    public class ActionButton
    {
        public string Url { get; set; }
        public string LinkMessage { get; set; }
    }

    public class TemporaryAccessWarning
    {
        public string Title { get; set; }
        public string Details { get; set; }
    }

    public class DataGridViewTemplateModel
    {
        public string[] Columns { get; set; }
        public string[][] Rows { get; set; }
    }
}
