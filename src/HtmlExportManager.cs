/*
 * Renders HTML from Handlebars templates: an overview page for a list of connection entries, a
 * page for sealed entries, a clipboard diagnostic report, a data grid export, and small HTML
 * fragments built by string concatenation. Export and Sealed share one Handlebars context and a
 * dictionary of compiled templates, both held in static fields. PrepareTemplates builds them on
 * first use and, on every call, registers the stylesheet, font and script partials again from that
 * call's parameters and the current theme. For the overview, GenerateEntryModel builds an
 * OverviewModel whose warnings come from the first entry and whose sections are chosen by
 * connection type. The InsertRowPartial helper then renders each row array through the row
 * template that matches each row's runtime type.
 */
using Daldevel.RemoteDesktopManager.Business;
using HandlebarsDotNet;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Logs;
using Daldevel.Utils;
using Daldevel.Images;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Business.Results;
using System.Drawing.Imaging;
using System.Globalization;
using System.Text.Json;
using Daldevel.Drawing;
using System.Linq.Expressions;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Static, so the two fields below are shared by every caller of Export and Sealed. The
    /// clipboard and data grid reports create their own Handlebars instances and do not touch them.
    /// </summary>
    public static class HtmlExportManager
    {
        #region Handlebar Properties

        /// <summary>
        /// Created in PrepareTemplates the first time the template dictionary is null or empty. The
        /// shared partials, the InsertRowPartial helper and the per-call "cssText", "fontText" and
        /// "script" partials are all registered on it. It stays null until then, so
        /// RegisterCssReport must not run before that first build.
        /// </summary>
        private static IHandlebars handlebarOverviewContext = null;

        /// <summary>
        /// Compiled templates keyed by "Template", "Sealed", "Row", "RowHref", "RowKeyword",
        /// "RowPassword", "RowSpace", "RowTable" and "RowAudit". The InsertRowPartial helper
        /// captures this dictionary and looks rows up by these keys at render time, so the keys
        /// added in PrepareTemplates and the keys read in the helper must stay the same.
        /// </summary>
        private static Dictionary<string, HandlebarsTemplate<object, object>> registeredTemplates = null;

        #endregion Handlebar Properties
        
        #region Methods

        /// <summary>
        /// Read from the palette each time the property is accessed; nothing is cached.
        /// </summary>
        public static Color ActionButtonColor => ImagePaletteManager.GetPaletteColorAsColor(ImagePaletteType.BlueShade0_0);
        
        /// <summary>
        /// Builds the clipboard report in a fresh Handlebars instance, renders it once and returns
        /// the text converted by ToBytes. The thread cultures are switched for the duration of the
        /// build and put back in the finally block, even when loading or compiling the template
        /// throws.
        /// </summary>
        public static byte[] CreateClipboardDiagnosticReport(int clipboardDelay, ClipboardCopyMethod clipboardCopyMethod, CredentialCopyOptionMode credentialCopyOption, ClipboardRequesterInformation[] blacklisted, ClipboardRequesterInformation[] whitelisted, ClipboardBlacklistConfiguration[] blacklists, ClipboardDelayConfiguration[] delays)
        {
            // Both cultures are captured before anything changes, so the finally block can restore
            // exactly what the caller had.
            var originalUICulture = Thread.CurrentThread.CurrentUICulture;
            var originalCulture = Thread.CurrentThread.CurrentCulture;

            try
            {
                // Number formatting such as clipboardDelay.ToString and
                // DelayInMilliseconds.ToString follows CurrentCulture, so the report prints
                // numbers the same way whatever the user's regional settings. Generated resource
                // properties normally look up strings by CurrentUICulture, so the labels below
                // come from the en-US resources as well.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");

                // Holds only the single rendered template; AppendLine adds one trailing newline
                // before the bytes are produced.
                var str = new StringBuilder();
                
                // The dark theme selects the dark stylesheet resource; every other theme gets the
                // standard one.
                var cssResource = ThemeManager.Theme == WindowsUITheme.Black ? "Daldevel.RemoteDesktopManager.Resources.CSS.black.ExportHtmlStyleBlack.css" : "Daldevel.RemoteDesktopManager.Resources.CSS.ExportHtmlStyle.css";
                // An anonymous model; Handlebars reads its properties by name. For the delay, a
                // negative value means disabled and shows its magnitude: -500 becomes "Disabled
                // (500)", while 0 and 250 print as "0" and "250". Each Select is lazy and runs
                // while the template renders, but Select checks its source at once, so a null
                // array throws here. Blacklisted is built from the blacklists configurations and
                // Requesters from the blacklisted requester information.
                var model = new
                {
                    Values = new[]
                    {
                        new[]
                        {
                            Properties.UIResources.lblClearClipboardDelay,
                            clipboardDelay < 0 ? $"{Properties.UIResources.lblDisabled} ({Math.Abs(clipboardDelay)})" : clipboardDelay.ToString()
                        },
                        new []
                        {
                            Properties.UIResources.lblClipboardCopyMethod,
                            LocalizationManager.GetEnumText(clipboardCopyMethod)
                        },
                        new []
                        {
                            Properties.UIResources.lblCredentialCopyOptions,
                            LocalizationManager.GetEnumText(credentialCopyOption)
                        }
                    },
                    Delays = delays.Select(delay => new[] { delay.Enabled.ToString(), delay.Description, delay.ProcessNameDisplay, delay.CommandLineDisplay, delay.DelayInMilliseconds.ToString() }),
                    Blacklisted = blacklists.Select(bl => new[] { bl.Enabled.ToString(), bl.Description, bl.ProcessNameDisplay, bl.CommandLineDisplay }),
                    Whitelisted = whitelisted.Select(wl => new[] { wl.Id.ToString(), wl.Name, wl.Description, wl.CommandLine, wl.Requester.ToString(), wl.PrivateFormatViolation.ToString() }),
                    Requesters = blacklisted.Select(bl => new[] { bl.Id.ToString(), bl.Name, bl.Description, bl.CommandLine, bl.Requester.ToString(), bl.PrivateFormatViolation.ToString() })
                };
                // A new instance per call, so the partials registered below never leak into the
                // shared overview context.
                var handlebar = Handlebars.Create();
                
                // The stylesheet, font and clipboard icon are registered as partials before
                // compiling, so the report template can pull them in by name.
                HtmlAssetManager.RegisterExternalCss(handlebar, "cssText", HtmlAssetManager.GetAssetHtmlCss(cssResource, false, null));
                HtmlAssetManager.RegisterExternalFont(handlebar, "fontText", HtmlAssetManager.GetOpenSansCssFont(false));
                handlebar.RegisterTemplate("image", ImageResources.GetSvgRaw("Clipboard", ImagePaletteType.ClipboardIcon));
                // The report template is read from an embedded resource on each call; nothing is
                // cached between reports.
                var template = handlebar.Compile(ReportManager.GetResourceContent("Daldevel.RemoteDesktopManager.Resources.Reports.ClipboardDiagnostic.hbs"));
                
                str.AppendLine(template(model));
                return str.ToString().ToBytes();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = originalCulture;
                Thread.CurrentThread.CurrentUICulture = originalUICulture;
            }
        }

        /// <summary>
        /// Makes sure the shared templates exist and carry this call's CSS, font and script, builds
        /// the model for all given entries, and renders it with the main "Template".
        /// PrepareTemplates has to run first, because the dictionary read on the last line is
        /// created there.
        /// </summary>
        public static string Export(ConnectionEngine engine, List<Connection> connections, string title, HtmlExportParameters parameters)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);
            PrepareTemplates(engine, parameters);
            // An empty connection list produces a page with no entries and no warnings.
            var overviewModel = GenerateEntryModel(engine, connections, title, parameters);
            
            // Row arrays in the model are rendered by the InsertRowPartial helper, which picks a
            // row template for each row by its type.
            return registeredTemplates["Template"](overviewModel);
        }

        /// <summary>
        /// Renders the caller's model with the DataGridView template in a fresh Handlebars
        /// instance, so the shared overview context is left unchanged.
        /// </summary>
        public static string ExportDataGridView(ConnectionEngine engine, DataGridViewTemplateModel model)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);
            var cssResource = ThemeManager.Theme == WindowsUITheme.Black ? "Daldevel.RemoteDesktopManager.Resources.CSS.black.ExportHtmlStyleBlack.css" : "Daldevel.RemoteDesktopManager.Resources.CSS.ExportHtmlStyle.css";
            var reportContent = ReportManager.GetResourceContent("Daldevel.RemoteDesktopManager.Resources.Reports.DataGridView.hbs");
            var handlebar = Handlebars.Create();
            var template = handlebar.Compile(reportContent);
            
            // Uses the same report GUID that PrepareTemplates passes to RegisterCssReport, but
            // asks ReportDescriptor with its last argument set to true, where GetCssReportContent
            // passes false. The partial is registered before the template is invoked on the next
            // line.
            handlebar.RegisterTemplate("cssText", ReportDescriptor.GetCssText(engine, cssResource, Guid.Parse("{66079BB7-D174-4E0A-895B-CC9025F52975}"), true));
            
            return template(model);
        }

        /// <summary>
        /// Returns the model that Export would render, without building or touching the shared
        /// templates. The engine is checked inside GenerateEntryModel.
        /// </summary>
        public static OverviewModel GetEntryModel(ConnectionEngine engine, List<Connection> connections, string title, HtmlExportParameters parameters)
        {
            return GenerateEntryModel(engine, connections, title, parameters);
        }

        /// <summary>
        /// Returns the entry's icon as HTML: either an img tag with an inline PNG, or raw SVG text.
        /// It tries a linked image, then the entry's own image, then a coloured default SVG, a
        /// custom SVG, the PAM image, the PAM provider image, the palette SVG for the type, and
        /// last the custom large image. The first source that yields text wins.
        /// </summary>
        public static string GetImageFromConnection(ConnectionEngine engine, Connection connection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            string imageString = null;
            // No entry, no image; callers then leave the Image field null.
            if (connection == null)
            {
                return null;
            }

            // Linked images return at once. The next branch gives the same kind of result but sets
            // imageString and reaches the final return instead.
            if (connection.HasLinkedImage)
            {
                return ImageToBase64WithHtmlTag(GetLargeImage(engine, connection));
            }
            else if (connection.HasImage && !string.IsNullOrEmpty(connection.ImageMD5))
            {
                imageString = ImageToBase64WithHtmlTag(GetLargeImage(engine, connection));
            }
            else
            {
                var typeDescriptor = ConnectionTypeManager.GetDescriptor(engine, connection);

                // Only default coloured images take this path. A null colour from the image name
                // leaves imageString null, so the custom SVG below is tried next.
                if (ImageManager.IsDefaultColoredImage(connection))
                {
                    var color = ImageManager.GetColorFromImageName(connection.ImageName);

                    if (color != null)
                    {
                        imageString = ImageResources.GetSvgRaw(connection.GetSvgName(engine), color);
                    }
                }

                if (imageString == null)
                {
                    // When this returns text, both PAM checks below are skipped, because each of
                    // them requires imageString to still be null.
                    imageString = ImageResources.GetCustomSvgRaw(connection.GetSvgName(engine), CustomImageManager.GetCustomImageColorHex(connection.ImageName));
                }

                // The as-cast yields null for any descriptor that is not a PAM descriptor, and the
                // null-conditional then skips the call, so connection.PAM is read only for PAM
                // types.
                var pamImage = (typeDescriptor as AnyIdentityPamDescriptor)?.GetLargeImage(connection.PAM.ConnectionSubType);
                if (pamImage != null && imageString == null)
                {
                    imageString = ImageToBase64WithHtmlTag(pamImage);
                }

                // Same pattern as the PAM image above, for PAM provider descriptors;
                // connection.PAMProvider is read only when the cast succeeds.
                var pamProviderImage = (typeDescriptor as AnyIdentityPamProviderTypeDescriptor)?.GetLargeImage(connection.PAMProvider.ConnectionSubType);
                if (pamProviderImage != null && imageString == null)
                {
                    imageString = ImageToBase64WithHtmlTag(pamProviderImage);
                }

                // An empty string counts as no image, so it falls through to the palette SVG as
                // well.
                if (!string.IsNullOrEmpty(imageString))
                {
                    return imageString;
                }

                // With no descriptor the default palette is used. For example, an unknown type
                // with SVG name "X" asks for "X" in the default colours.
                imageString = ImageResources.GetSvgRaw(connection.GetSvgName(engine), typeDescriptor?.ImagePaletteType ?? ImagePaletteType.Default);

                if (string.IsNullOrEmpty(imageString))
                {
                    // Reached only when even the palette SVG is empty. The custom SVG is
                    // preferred, and the loaded bitmap is encoded as PNG only when no SVG text
                    // comes back. With no custom image at all, the method returns whatever null or
                    // empty value it already holds.
                    var customImage = CustomImageManager.LoadCustomLargeImage(connection.ImageName);

                    if (customImage != null)
                    {
                        imageString = ImageResources.GetCustomSvgRaw(connection.GetSvgName(engine), CustomImageManager.GetCustomImageColorHex(connection.ImageName)) ?? ImageToBase64WithHtmlTag(customImage);
                    }
                }
            }

            return imageString;
        }

        /// <summary>
        /// htmlStyleName is placed into the class attribute as given, without encoding. The div it
        /// opens must be closed by WriteItemContentEnd.
        /// </summary>
        public static string GetItemContentStart(string htmlStyleName)
        {
            return $"<div class=\"data-section-container {htmlStyleName}\">";
        }

        /// <summary>
        /// Appends icon, label, value and action as raw HTML in that order; a null argument adds
        /// nothing, since StringBuilder.Append ignores a null string. Callers are expected to pass
        /// markup such as GetRowLabel output, which does its own encoding.
        /// </summary>
        public static string GetRow(string label, string value, string icon = "", string action = "")
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("<div class=\"data-section\">")
                .Append(icon)
                .AppendLine("   <div class=\"data-section--label-holder\">")
                .Append(label)
                .Append(value)
                .AppendLine("    </div>")
                .Append(action)
                .AppendLine("</div>");

            return sb.ToString();
        }

        /// <summary>
        /// The title and label are HTML-encoded; className is inserted as given.
        /// </summary>
        public static string GetRowLabel(string label, string className = "", string title = "")
        {
            return $"<div title=\"{HtmlUtils.HtmlEncode(title)}\" class=\"data-section--label {className}\"><span>{HtmlUtils.HtmlEncode(label)}</span></div>";
        }

        /// <summary>
        /// Builds a table with one header row from cols and one body row per inner array. For
        /// example, cols {"A","B"} and rows {{"1","2"}} give two th cells and one tr with two td
        /// cells. Headers and cells are inserted unencoded. When rows is null or empty, the result
        /// is an empty string, or a single "no data" row if showWhenNoData is true. cols must not
        /// be null once rows has data.
        /// </summary>
        public static string GetRowTable(string[] cols, string[][] rows, bool showWhenNoData = false)
        {
            if (rows == null || !rows.Any())
            {
                if (!showWhenNoData)
                {
                    return string.Empty;
                }

                return GetRow(GetRowLabel(Properties.UIResources.lblNoDataToDisplay), null, "", "");
            }

            StringBuilder table = new StringBuilder();
            
            
            table.Append("<div class=\"table-holder\">")
                .Append("<table class=\"data-section\">")
                .Append("<thead><tr>")
                .Append(string.Join("\r\n", cols.Select(col =>
                {
                    return "<th>" + col + "</th>";
                })))
                .Append("</tr></thead>")
                .Append("<tbody>")
                .Append(string.Join("\r\n", rows.Select(row =>
                {
                    return "<tr>" + string.Join("\r\n", row.Select(col =>
                    {
                        // Every cell gets the preserveBreaks class, so line breaks inside a value
                        // can be kept by the stylesheet.
                        return $"<td class=\"data-section--value preserveBreaks\">{col}</td>";
                    })) + "</tr>";
                })))
                .Append("</tbody>")
                .Append("</table>")
                .Append("</div>");
            
            return table.ToString();
        }

        /// <summary>
        /// A null date gives an empty string. Otherwise the date is formatted with the long or
        /// short pattern from FormatManager. When formatting throws, the exception text is logged
        /// and also returned as the value, so the row still shows something instead of the export
        /// failing.
        /// </summary>
        public static string GetRowValueDate(DateTime? dateTime, bool longDateFormat = false)
        {
            string dateValue;

            if (dateTime != null)
            {
                try
                {
                    dateValue = dateTime.Value.ToString(FormatManager.GetDateFormat(longDateFormat));
                }
                catch (Exception e)
                {
                    LogManager.LogDebug(e);
                    dateValue = e.ToString();
                }
            }
            else
            {
                return string.Empty;
            }

            return dateValue;
        }

        /// <summary>
        /// Delegates to FormatManager with its flag set to true; a null date is passed through
        /// unchanged.
        /// </summary>
        public static string GetRowValueDateAgo(DateTime? dateTime)
        {
            return FormatManager.ToAgoString(dateTime, true);
        }

        /// <summary>
        /// If encoding fails, GetImageToBase64 returns an empty string, and the tag is still
        /// produced with an empty base64 payload.
        /// </summary>
        public static string ImageToBase64WithHtmlTag(Image image)
        {
            return "<img src=\"data:image/png;base64," + GetImageToBase64(image) + "\" />";
        }

        /// <summary>
        /// Renders the sealed-entry page through the shared "Sealed" template. The model carries
        /// the offline flag, the localized messages and the chest image.
        /// </summary>
        public static string Sealed(ConnectionEngine engine, Connection connection, HtmlExportParameters parameters)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            // The PNG is written out to the Images asset folder first, because the img markup on
            // the next line refers to it by the relative path "Images/SealedChest.png".
            HtmlAssetManager.DeployAsset("Daldevel.RemoteDesktopManager.Resources.Images.SealedChest.png", "Images");
            var assetHtmlImage = HtmlAssetManager.GetAssetHtmlImage("Images/SealedChest.png", true, null, "150em");
            var model = new
            {
                IsOffline = engine.IsOffline,
                ThisIsASealedEntry = Properties.MsgResources.ThisIsASealedEntry,
                UnsealingThisEntry = Properties.MsgResources.UnsealingThisEntryWillNotifyTheAdministrators,
                SealedEntriesCantBeAccessedOffline = Properties.MsgResources.SealedEntriesCannotBeAccessedInOfflineMode,
                UnsealEntry = Properties.UIResources.lblUnsealEntry,
                AssetImage = assetHtmlImage
            };
            
            // Called after the model is built but before rendering. It creates the templates if
            // needed and sets the CSS and script for this call's parameters, so the sealed page
            // uses the current theme and password settings.
            PrepareTemplates(engine, parameters);
            
            return registeredTemplates["Sealed"](model);
        }

        /// <summary>
        /// A null builder is ignored. This closes the div opened by WriteItemContentStart or
        /// GetItemContentStart.
        /// </summary>
        public static void WriteItemContentEnd(StringBuilder div)
        {
            div?.Append("</div>");
        }

        /// <summary>
        /// A null builder is ignored, so callers can pass an optional builder without checking it.
        /// </summary>
        public static void WriteItemContentStart(string htmlStyleName, StringBuilder div)
        {
            div?.Append(GetItemContentStart(htmlStyleName));
        }

        #endregion Methods

        #region Private Methods

        /// <summary>
        /// Skips only null or empty values; a value of spaces still produces a row.
        /// </summary>
        private static void AddOverviewItemNonEmpty(List<OverviewRow> result, string className, string label, string value)
        {
            if (string.IsNullOrEmpty(value)) return;

            result.Add(new OverviewRow { ClassName = className, Label = label, Value = value });
        }

        /// <summary>
        /// Custom contact text takes priority over the linked contact ID. A null entry returns an
        /// empty string before the engine is even checked. MetaInformation is dereferenced without
        /// a null check.
        /// </summary>
        private static string FormatContactLink(ConnectionEngine engine, Connection connection)
        {
            if (connection == null)
            {
                return string.Empty;
            }

            EngineCurrencyManager.AssertNotNull(ref engine);

            // For example, ContactLinkCustom "Help desk" returns "Help desk" even when
            // ContactLinkID is also set.
            if (!string.IsNullOrEmpty(connection.MetaInformation.ContactLinkCustom))
            {
                return connection.MetaInformation.ContactLinkCustom;
            }
            else
            {
                return ContactTypeManager.FormatContactName(engine, connection.MetaInformation.ContactLinkID);
            }
        }

        /// <summary>
        /// Same rule as FormatContactLink for the team fields: custom text first, otherwise the
        /// name formatted from TeamLinkID through ContactTypeManager.
        /// </summary>
        private static string FormatTeamLink(ConnectionEngine engine, Connection connection)
        {
            if (connection == null)
            {
                return string.Empty;
            }

            EngineCurrencyManager.AssertNotNull(ref engine);

            if (!string.IsNullOrEmpty(connection.MetaInformation.TeamLinkCustom))
            {
                return connection.MetaInformation.TeamLinkCustom;
            }
            else
            {
                return ContactTypeManager.FormatContactName(engine, connection.MetaInformation.TeamLinkID);
            }
        }

        /// <summary>
        /// The last heartbeat date is shown only when that heartbeat succeeded, and it is formatted
        /// with DateTime.ToString in the current culture, while the modification date uses
        /// GetRowValueDate's long pattern. The final filter drops rows with null or blank values.
        /// For example, a failed heartbeat and an empty UpdatedBy leave only the ModifiedOn row.
        /// </summary>
        private static OverviewRow[] GenerateAdditionalInfoPamSectionRows(Connection connection)
        {
            List<OverviewRow> result = new List<OverviewRow>
            {
                new OverviewRow
                {
                    ClassName = "LastSuccessfulHeartbeat",
                    Label = Properties.UIResources.lblLastSuccessfulHeartbeat,
                    Value = connection.PAM.LastHeartbeatSuccessful ? connection.PAM.LastHeartbeatDateTime?.ToString() : null
                }
            };

            if (connection.UpdateDateTime != null)
            {
                result.Add(new OverviewRow
                {
                    ClassName = "ModifiedOn",
                    Label = Properties.UIResources.lblModifiedOn,
                    Value = GetRowValueDate(connection.UpdateDateTime, true)
                });
            }

            result.Add(new OverviewRow
            {
                ClassName = "ModifiedBy",
                Label = Properties.UIResources.lblModifiedBy,
                Value = connection.UpdatedBy
            });
            
            return result.Where(x => !string.IsNullOrWhiteSpace(x.Value)).ToArray();
        }

        /// <summary>
        /// PAM entries have their own rows. Other entries get one audit row, with the modification
        /// date, how long ago it was and who made it, when the entry was modified.
        /// </summary>
        private static OverviewRow[] GenerateAdditionalInfoSectionRows(ConnectionEngine engine, Connection connection, HtmlExportParameters parameters)
        {
            // PAM entries switch to their own row set here and skip the audit row built below.
            if (connection.ConnectionType == ConnectionType.PAM)
            {
                return GenerateAdditionalInfoPamSectionRows(connection);
            }

            List<OverviewRow> result = new List<OverviewRow>();

            if (connection.UpdateDateTime != null)
            {
                // An OverviewRowAudit row, so the InsertRowPartial helper renders it with the
                // "RowAudit" template, which also receives the relative time and the user. When
                // UpdateDateTime is null, the result is an empty array.
                result.Add(new OverviewRowAudit
                {
                    ClassName = "ModifiedOn",
                    Label = Properties.UIResources.lblModifiedOn,
                    Value = GetRowValueDate(connection.UpdateDateTime, true),
                    DateAgo = GetRowValueDateAgo(connection.UpdateDateTime),
                    User = connection.UpdatedBy
                });
            }

            return result.ToArray();
        }

        /// <summary>
        /// Always starts with a spacer row, so the array has at least one element even when every
        /// asset field is empty. The remaining rows follow a fixed order from site down to blade
        /// details, and each is added only when its value is not null or empty.
        /// </summary>
        private static OverviewRow[] GenerateAsset(ConnectionMetaInformation connectionMetaInformation)
        {
            List<OverviewRow> result = new List<OverviewRow>
            {
                new OverviewRowSpace()
            };

            AddOverviewItemNonEmpty(result, "Site", Properties.UIResources.lblSite, connectionMetaInformation.Site);
            AddOverviewItemNonEmpty(result, "Floor", Properties.UIResources.lblFloor, connectionMetaInformation.Floor);
            AddOverviewItemNonEmpty(result, "Room", Properties.UIResources.lblRoom, connectionMetaInformation.Room);
            AddOverviewItemNonEmpty(result, "Rack", Properties.UIResources.lblRack, connectionMetaInformation.Rack);
            AddOverviewItemNonEmpty(result, "RackUnit", Properties.UIResources.lblRackUnit, connectionMetaInformation.RackUnit);
            AddOverviewItemNonEmpty(result, "Blade", Properties.UIResources.lblBlade, connectionMetaInformation.Blade);
            AddOverviewItemNonEmpty(result, "BladeDetails", Properties.UIResources.lblBladeDetails, connectionMetaInformation.BladeDetails);

            return result.ToArray();
        }

        /// <summary>
        /// Finds the connector registered for the entry's type and subtype and lets it produce the
        /// rows. An unknown type yields an empty array. Rows with null or empty values are dropped,
        /// while whitespace-only values are kept, unlike the sections that filter with
        /// IsNullOrWhiteSpace.
        /// </summary>
        private static OverviewRow[] GenerateConnectionSectionRows(ConnectionEngine engine, Connection connection, HtmlExportParameters parameters)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            List<OverviewRow> overviewItems = new List<OverviewRow>();

            var typeInfo = ConnectionTypeManager.FindConnector(engine, connection.ConnectionType, connection.ConnectionSubType);

            if (typeInfo == null)
            {
                return Array.Empty<OverviewRow>();
            }

            overviewItems.AddRange(typeInfo.ExportToHtml(connection, parameters).Where(x => !string.IsNullOrEmpty(x.Value)));
            
            return overviewItems.ToArray();
        }

        /// <summary>
        /// Builds a two-column name and value table from the five fixed custom fields, followed by
        /// any extra custom field entities. It returns null only when all five fixed values are
        /// blank and there are no extra entities. The blank test here uses IsNullOrWhiteSpace, but
        /// each field below is added when not IsNullOrEmpty. So a field holding only spaces, next
        /// to at least one extra entity, still gets a row.
        /// </summary>
        private static OverviewTable GenerateCustomFieldSection(ConnectionEngine engine, Connection connection, HtmlExportParameters parameters)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);
            ConnectionMetaInformation metaInformation = connection.MetaInformation;
            string[] customFieldValues =
            {
                metaInformation.GetCustomField1ValueOrSensitive(), 
                metaInformation.GetCustomField2ValueOrSensitive(), 
                metaInformation.GetCustomField3ValueOrSensitive(), 
                metaInformation.GetCustomField4ValueOrSensitive(),
                metaInformation.GetCustomField5ValueOrSensitive()
            };

            if (customFieldValues.All(string.IsNullOrWhiteSpace))
            {
                if (metaInformation.CustomFieldEntities == null || !metaInformation.CustomFieldEntities.Any())
                {
                    return null;
                }
            }
            List<CustomFieldEntity> customFields = new List<CustomFieldEntity>();

            // Each fixed field copies its title (or the numbered default), its hidden flag and its
            // value. A hidden field becomes a Password-type field. Tag records the slot number
            // from 1 to 5, which the locator and CreateButton below read back.
            if (!string.IsNullOrEmpty(metaInformation.GetCustomField1ValueOrSensitive()))
            {
                var cfEntity = new CustomFieldEntity();

                cfEntity.CustomFieldTitle = string.IsNullOrEmpty(metaInformation.CustomField1Title) ? Properties.UIResources.lblCustomFieldTitle1 : metaInformation.CustomField1Title;
                cfEntity.CustomFieldHidden = metaInformation.CustomField1Hidden;
                cfEntity.CustomFieldType = metaInformation.CustomField1Hidden ? CustomFieldType.Password : CustomFieldType.Normal;
                cfEntity.SetCustomFieldValueOrSensitive(metaInformation.GetCustomField1ValueOrSensitive());
                cfEntity.Tag = 1;
                customFields.Add(cfEntity);
            }

            if (!string.IsNullOrEmpty(metaInformation.GetCustomField2ValueOrSensitive()))
            {
                var cfEntity = new CustomFieldEntity();

                cfEntity.CustomFieldTitle = string.IsNullOrEmpty(metaInformation.CustomField2Title) ? Properties.UIResources.lblCustomFieldTitle2 : metaInformation.CustomField2Title;
                cfEntity.CustomFieldHidden = metaInformation.CustomField2Hidden;
                cfEntity.CustomFieldType = metaInformation.CustomField2Hidden ? CustomFieldType.Password : CustomFieldType.Normal;
                cfEntity.SetCustomFieldValueOrSensitive(metaInformation.GetCustomField2ValueOrSensitive());
                cfEntity.Tag = 2;
                customFields.Add(cfEntity);
            }

            if (!string.IsNullOrEmpty(metaInformation.GetCustomField3ValueOrSensitive()))
            {
                var cfEntity = new CustomFieldEntity();

                cfEntity.CustomFieldTitle = string.IsNullOrEmpty(metaInformation.CustomField3Title) ? Properties.UIResources.lblCustomFieldTitle3 : metaInformation.CustomField3Title;
                cfEntity.CustomFieldHidden = metaInformation.CustomField3Hidden;
                cfEntity.CustomFieldType = metaInformation.CustomField3Hidden ? CustomFieldType.Password : CustomFieldType.Normal;
                cfEntity.SetCustomFieldValueOrSensitive(metaInformation.GetCustomField3ValueOrSensitive());
                cfEntity.Tag = 3;
                customFields.Add(cfEntity);
            }

            if (!string.IsNullOrEmpty(metaInformation.GetCustomField4ValueOrSensitive()))
            {
                var cfEntity = new CustomFieldEntity();

                cfEntity.CustomFieldTitle = string.IsNullOrEmpty(metaInformation.CustomField4Title) ? Properties.UIResources.lblCustomFieldTitle4 : metaInformation.CustomField4Title;
                cfEntity.CustomFieldHidden = metaInformation.CustomField4Hidden;
                cfEntity.CustomFieldType = metaInformation.CustomField4Hidden ? CustomFieldType.Password : CustomFieldType.Normal;
                cfEntity.SetCustomFieldValueOrSensitive(metaInformation.GetCustomField4ValueOrSensitive());
                cfEntity.Tag = 4;
                customFields.Add(cfEntity);
            }
            
            if (!string.IsNullOrEmpty(metaInformation.GetCustomField5ValueOrSensitive()))
            {
                var cfEntity = new CustomFieldEntity();

                cfEntity.CustomFieldTitle = string.IsNullOrEmpty(metaInformation.CustomField5Title) ? Properties.UIResources.lblCustomFieldTitle5 : metaInformation.CustomField5Title;
                cfEntity.CustomFieldHidden = metaInformation.CustomField5Hidden;
                cfEntity.CustomFieldType = metaInformation.CustomField5Hidden ? CustomFieldType.Password : CustomFieldType.Normal;
                cfEntity.Tag = 5;
                cfEntity.SetCustomFieldValueOrSensitive(metaInformation.GetCustomField5ValueOrSensitive());
                customFields.Add(cfEntity);
            }
            // Maps a fixed field's Tag to the property path used by the send button. For example,
            // Tag 3 gives "MetaInformation.CustomField3ValueSensitive". Any entity whose Tag is
            // not an int gets an empty string.
            string CustomFieldEntityLocator(CustomFieldEntity customFieldEntity)
            {
                if (customFieldEntity.Tag is int index)
                {
                    return $"MetaInformation.CustomField{index}ValueSensitive";
                }
                return string.Empty;
            }
            // The null-conditional with "?? 0" lets a null entity array run zero times. Extra
            // entities are copied whether or not they hold a value. A blank title is numbered
            // after the five fixed fields: index 0 becomes field 6 and index 2 becomes field 8.
            for (int i = 0; i < (metaInformation.CustomFieldEntities?.Length ?? 0); i++)
            {
                var cfEntity = new CustomFieldEntity();
                cfEntity.CustomFieldTitle = metaInformation.CustomFieldEntities[i].CustomFieldTitle;
                cfEntity.CustomFieldHidden = metaInformation.CustomFieldEntities[i].CustomFieldHidden;
                cfEntity.CustomFieldType = metaInformation.CustomFieldEntities[i].CustomFieldType;
                cfEntity.SetCustomFieldValueOrSensitive(metaInformation.CustomFieldEntities[i].GetCustomFieldValueOrSensitive());

                if (string.IsNullOrEmpty(cfEntity.CustomFieldTitle))
                {
                    cfEntity.CustomFieldTitle = string.Format(Properties.UIResources.lblCustomFieldTitleX, i + 6);
                }
                
                customFields.Add(cfEntity);
            }
            // Both flags are computed once and captured by CreateButton and the row lambda below.
            // The send option also needs the data source setting that enables it.
            bool canViewSensitiveInformation = engine.Role.CanViewSensitiveInformation(connection);
            bool allowDaldevelSend = engine.DataSourceSettings.EnableDaldevelSend && canViewSensitiveInformation;

            // Returns a copy button only for Tags 1, 2 and 3, with each button tied to its own
            // copy action. Every other Tag, and any untagged entity, gets null in the button
            // array.
            ActionButton CreateButton(CustomFieldEntity customFieldEntity)
            {
                switch (customFieldEntity.Tag)
                {
                    case 1:
                        return OverviewRow.CreateCopyButton(canViewSensitiveInformation, ProtocolHandlerExecuteAction.CopyCustomField1);
                    case 2:
                        return OverviewRow.CreateCopyButton(canViewSensitiveInformation, ProtocolHandlerExecuteAction.CopyCustomField2);
                    case 3:
                        return OverviewRow.CreateCopyButton(canViewSensitiveInformation, ProtocolHandlerExecuteAction.CopyCustomField3);
                }

                return null;
            }
            
            // Each row holds the title and then the value. Hidden values carry the sensitive value
            // and the export password, and their third argument is false in Web mode and true in
            // every other mode. They also get reveal, send and copy buttons, built from the
            // permissions computed above. Visible values are plain entries. Value is "Table" when
            // at least one field was collected.
            return new OverviewTable
            {
                Headers = new[] { Properties.UIResources.lblName, Properties.UIResources.lblValue },
                Rows = customFields.Select(customFieldEntity => new OverviewTable.Entry[]
                {
                    new OverviewTable.Entry(customFieldEntity.CustomFieldTitle),
                    customFieldEntity.CustomFieldHidden
                        // If the secret is hidden, we create an item reveal button and also a send button only if supported by the data source
                        ? new OverviewTable.Entry(customFieldEntity.CustomFieldValueSensitive, parameters.Password, parameters.Mode != HtmlExportMode.Web, new []
                        {
                            OverviewRow.CreateRevealItemButton(canViewSensitiveInformation),
                            OverviewRow.CreateSendButton(engine, allowDaldevelSend, connection, CustomFieldEntityLocator(customFieldEntity)),
                            CreateButton(customFieldEntity)
                        })
                        : new OverviewTable.Entry(customFieldEntity.CustomFieldValue)
                }).ToArray(),
                Value = customFields.Any() ? "Table" : string.Empty
            };
        }

        /// <summary>
        /// Collects up to two dashboard warnings, one for a deprecated entry type and one for a
        /// type excluded from the free licence. Each carries a hide button whose URI holds the same
        /// Id as the warning, so the final filter can drop any warning the user has already hidden.
        /// </summary>
        private static DashboardWarning[] GenerateDashboardWarnings(ConnectionEngine engine, Connection connection)
        {
            List<DashboardWarning> result = new List<DashboardWarning>();
            var typeDescriptor = ConnectionTypeManager.GetDescriptor(engine, connection);

            // Comparing with true also covers a null descriptor, which adds no warning.
            if (typeDescriptor?.IsDeprecated == true)
            {
                string txt = Properties.UIResources.lblThisEntryTypeIsDeprecatedNewFunctionalitiesWillNotBeDevelopedAndItMayEventuallyBeRemoved;

                if (!string.IsNullOrEmpty(typeDescriptor.DeprecatedCustomMessage))
                {
                    txt = typeDescriptor.DeprecatedCustomMessage;
                }

                var actionButtons = new List<ActionButton>();

                // The more-information button is added only when the type has a link. The hide
                // button is always added, so this warning has one or two buttons.
                if (!string.IsNullOrEmpty(typeDescriptor.DeprecatedURLLink))
                {
                    var url = ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.WebLinkShow, typeDescriptor.DeprecatedURLLink);

                    var moreInformationButton = new ActionButton
                    {
                        Url = url,
                        LinkMessage = Properties.UIResources.lblClickHereForMoreInformation
                    };

                    actionButtons.Add(moreInformationButton);
                }
                var urlHide = ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.DashboardWarningHide, typeDescriptor.DeprecatedCustomID);
                ActionButton hideButton = new ActionButton
                {
                    Url = urlHide,
                    LinkMessage = Properties.UIResources.lblDontShowThisMessageAgain
                };

                actionButtons.Add(hideButton);

                var itemDeprecated = new DashboardWarning
                {
                    Id = typeDescriptor.DeprecatedCustomID,
                    Message = txt,
                    ActionButtons = actionButtons.ToArray()
                };

                result.Add(itemDeprecated);
            }

            // Free licences only. For example, TypeID "X" gives the Id "FreeLicenseWarning-X", and
            // the hide URI is built from the same string, so hiding it matches on that Id.
            if (typeDescriptor != null && typeDescriptor.IsExcludedFromFree && RegistrationManager.IsFree(engine))
            {
                var freeLicenseMessage = string.Format(Properties.MsgResources.ALicenseIsRequiredAnEntryOfTypeXCannotBeUsedOnAFreeVersionOfRDM, typeDescriptor.Name);
                var actionButtons = new List<ActionButton>();
                var urlHide = ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.DashboardWarningHide, "FreeLicenseWarning-" + typeDescriptor.TypeID);
                var hideButton = new ActionButton
                {
                    Url = urlHide,
                    LinkMessage = Properties.UIResources.lblDontShowThisMessageAgain
                };

                actionButtons.Add(hideButton);

                var itemFree = new DashboardWarning
                {
                    Id = "FreeLicenseWarning-" + typeDescriptor.TypeID,
                    Message = freeLicenseMessage,
                    ActionButtons = actionButtons.ToArray()
                };

                result.Add(itemFree);
            }
            
            return result.Where(x => !DashboardWarningManager.WarningIsHidden(x.Id)).ToArray();
        }

        /// <summary>
        /// Asks each data entry type descriptor for its rows, in the order the types are listed.
        /// When the entry has more than one type, a spacer row follows each exported type's rows.
        /// The final filter removes rows whose values are null or blank.
        /// </summary>
        private static OverviewRow[] GenerateDataEntrySectionRows(ConnectionEngine engine, Connection connection, HtmlExportParameters parameters)
        {
            List<OverviewRow> result = new List<OverviewRow>();

            // An unknown type is logged and skipped; the later types of the same entry are still
            // exported.
            foreach (var connectionTypeInfo in connection.DataEntry.ConnectionTypes)
            {
                var typeDescriptor = DataEntryConnectionTypeManager.Find(engine, connectionTypeInfo.DataEntryConnectionType, connectionTypeInfo.SubConnectionType);

                if (typeDescriptor == null)
                {
                    LogManager.LogInfo($"No type descriptor for {connectionTypeInfo.DataEntryConnectionType}-{connectionTypeInfo.SubConnectionType}");
                    continue;
                }

                result.AddRange(typeDescriptor.ExportToHtml(connection, parameters));
                // The count covers every listed type, including the ones skipped above. So with
                // two types of which one is unknown, the remaining type still gets a trailing
                // spacer row.
                if (connection.DataEntry.ConnectionTypes.Count > 1)
                {
                    result.Add(new OverviewRowSpace());
                }
            }

            return result.Where(x => !string.IsNullOrWhiteSpace(x.Value)).ToArray();
        }

        /// <summary>
        /// In Url mode with a non-blank URL, returns a link row whose text and target are both the
        /// formatted URL. Otherwise it shows the plain text, or the RTF converted to text in Rtf
        /// mode, and returns null when both are blank. Url mode with a blank URL falls through to
        /// the plain Description, since only Rtf mode reads the RTF.
        /// </summary>
        private static OverviewRow GenerateDescriptionRow(ConnectionEngine engine, Connection connection)
        {
            if (connection.DescriptionMode == DescriptionMode.Url && !string.IsNullOrWhiteSpace(connection.DescriptionUrl))
            {
                var descriptionUrlFormatted = connection.GetDescriptionUrlFormatted(engine);
                
                var item = new OverviewRowHref
                {
                    ClassName = "Description",
                    Label = Properties.UIResources.lblDescription,
                    Value = descriptionUrlFormatted,
                    Href = descriptionUrlFormatted,
                    ButtonSvg = ImageResources.GetSvgRaw("OpenWeb", ImagePaletteType.BlueShade0_0)
                };

                return item;
            }

            if (!string.IsNullOrWhiteSpace(connection.Description) || !string.IsNullOrWhiteSpace(connection.DescriptionRtf))
            {
                OverviewRow item = new OverviewRow
                {
                    ClassName = "Description",
                    Label = Properties.UIResources.lblDescription,
                    Value = connection.DescriptionMode == DescriptionMode.Rtf ? RtfHelper.ToText(connection.DescriptionRtf) : connection.Description
                };

                return item;
            }

            return null;
        }

        /// <summary>
        /// Warnings and dashboard warnings come only from the first entry; an empty list passes
        /// null to both. Each entry is then copied with its variables applied, and every section is
        /// built from that copy. The general and connection sections are each chosen by a switch on
        /// the connection type. Entries keep the order of the input list.
        /// </summary>
        private static OverviewModel GenerateEntryModel(ConnectionEngine engine, List<Connection> connections, string title, HtmlExportParameters parameters)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            OverviewModel result = new OverviewModel
            {
                FileName = title,
                Warnings = GenerateWarnings(engine, connections.FirstOrDefault(), parameters),
                DashboardWarnings = GenerateDashboardWarnings(engine, connections.FirstOrDefault())
            };

            var entryList = new List<OverviewEntry>();

            foreach (var connection in connections)
            {
                // Web mode hides variables when they are resolved, for the entry itself and,
                // later, for its sub-connections.
                var hideVariables = parameters.Mode == HtmlExportMode.Web;
                // From here on only computedConnection is used, so every section shows the values
                // with variables resolved.
                var computedConnection = VariableManager.ApplyVariables(engine, false, hideVariables, connection);

                OverviewEntry overviewEntry = new OverviewEntry();

                // Temporary access warnings are computed only when the manager is ready; otherwise
                // the property keeps its default.
                if (TemporaryAccessManager.IsReady(engine))
                {
                    overviewEntry.TemporaryAccessWarnings = GetTemporaryAccessWarningMessages(engine, computedConnection);
                }

                overviewEntry.Title = computedConnection.GetNameExpanded(engine);
                overviewEntry.SubTitle = ConnectionTypeManager.GetTypeName(engine, computedConnection);
                overviewEntry.Image = GetImageFromConnection(engine, computedConnection);
                // CyberArk entries get their own general rows but fall to the default connection
                // rows. PAMProvider entries get the default general rows but their own connection
                // rows.
                overviewEntry.GeneralRows = computedConnection.ConnectionType switch
                {
                    ConnectionType.Contact => GenerateGeneralContactSectionRows(engine, computedConnection),
                    ConnectionType.DataEntry => GenerateGeneralDataEntrySectionRows(engine, computedConnection),
                    ConnectionType.PAM => GenerateGeneralPamSectionRows(engine, computedConnection),
                    ConnectionType.CyberArk => GenerateGeneralCyberArkAccountSectionRows(computedConnection),
                    _ => GenerateGeneralSectionRows(engine, computedConnection, parameters.Mode)
                };
                overviewEntry.ConnectionRows = computedConnection.ConnectionType switch
                {
                    ConnectionType.DataEntry => GenerateDataEntrySectionRows(engine, computedConnection, parameters),
                    ConnectionType.PAM => GeneratePamSectionRows(engine, computedConnection, parameters),
                    ConnectionType.PAMProvider => GeneratePamProviderSectionRows(engine, computedConnection, parameters),
                    _ => GenerateConnectionSectionRows(engine, computedConnection, parameters)
                };

                // Null when the entry has no custom fields, as returned by
                // GenerateCustomFieldSection.
                overviewEntry.CustomFieldTable = GenerateCustomFieldSection(engine, computedConnection, parameters);
                overviewEntry.AdditionalInfoRows = GenerateAdditionalInfoSectionRows(engine, computedConnection, parameters);
                overviewEntry.AssetRows = GenerateAsset(computedConnection.MetaInformation);
                // Children are looked up from the computed entry. Each child gets general,
                // connection and additional rows, but no custom field, asset or warning sections.
                overviewEntry.SubConnectionOverviews = GenerateSubConnectionSection(engine, computedConnection, parameters);
                entryList.Add(overviewEntry);
            }

            result.Entries = entryList.ToArray();
            
            return result;
        }

        /// <summary>
        /// The folder row appears only when GroupMain differs from the entry name, using ordinal
        /// string comparison. Then come the description, keywords, asset owner and team rows. The
        /// final filter drops rows with blank values.
        /// </summary>
        private static OverviewRow[] GenerateGeneralContactSectionRows(ConnectionEngine engine, Connection connection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            var result = new List<OverviewRow>();

            if (connection.GroupMain != connection.Name)
            {
                result.Add(new OverviewRow
                {
                    ClassName = "Group",
                    Label = Properties.UIResources.lblFolder,
                    Value = connection.GroupMain
                });
            }

            var item = GenerateDescriptionRow(engine, connection);
            if (item != null)
            {
                result.Add(item);   
            }

            GenerateKeywords(engine, connection, connection.MetaInformation, result);

            // The row depends on ContactLinkID being set, even though FormatContactLink returns
            // the custom text first. With no ID but ContactLinkCustom "Ops", no owner row is
            // added.
            if (!string.IsNullOrEmpty(connection.MetaInformation.ContactLinkID))
            {
                var assetOwner = FormatContactLink(engine, connection);
                if (!string.IsNullOrEmpty(assetOwner))
                {
                    result.Add(new OverviewRow
                    {
                        ClassName = "Employee",
                        Label = Properties.UIResources.lblAsset + " - " + Properties.UIResources.lblOwner,
                        Value = assetOwner
                    });
                }
            }

            if (!string.IsNullOrEmpty(connection.MetaInformation.TeamLinkID))
            {
                var team = FormatTeamLink(engine, connection);
                if (!string.IsNullOrEmpty(team))
                {
                    result.Add(new OverviewRow
                    {
                        ClassName = "Team",
                        Label = Properties.UIResources.lblTeam,
                        Value = team
                    });
                }
            }

            return result.Where(x => !string.IsNullOrWhiteSpace(x.Value)).ToArray();
        }

        /// <summary>
        /// Adds name, address, domain and platform in that order. Null or empty values are skipped
        /// and whitespace-only values are kept.
        /// </summary>
        private static OverviewRow[] GenerateGeneralCyberArkAccountSectionRows(Connection connection)
        {
            var result = new List<OverviewRow>();

            void AddOverview(string value, string name, string label)
            {
                if (string.IsNullOrEmpty(value)) return;

                result.Add(new OverviewRow
                {
                    ClassName = name,
                    Label = label,
                    Value = value
                });
            }

            AddOverview(connection.CyberArkAccount.Name, "Name", Properties.UIResources.lblName);
            AddOverview(connection.CyberArkAccount.Address, "Address", Properties.UIResources.lblAddress);
            AddOverview(connection.CyberArkAccount.Domain, "Domain", Properties.UIResources.lblDomain);
            AddOverview(connection.CyberArkAccount.PlatformID, "Platform", Properties.UIResources.lblPlatform);

            return result.ToArray();
        }

        /// <summary>
        /// Builds the folder, description, website, disposal and expiration dates, keywords,
        /// resource and owner rows. The website, resource and owner rows are always added and may
        /// be empty, so the final blank-value filter is what removes them.
        /// </summary>
        private static OverviewRow[] GenerateGeneralDataEntrySectionRows(ConnectionEngine engine, Connection connection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            List<OverviewRow> result = new List<OverviewRow>();

            if (connection.GroupMain != connection.Name)
            {
                result.Add(new OverviewRow
                {
                    ClassName = "Folder",
                    Label = Properties.UIResources.lblFolder,
                    Value = connection.GroupMain
                });
            }

            OverviewRow item = GenerateDescriptionRow(engine, connection);

            if (item != null)
            {
                result.Add(item);
            }

            // Takes the first non-empty of DownloadUrl, Url and UrlMain. For example, an empty
            // DownloadUrl, Url "a" and UrlMain "b" give "a". If all three are empty the result is
            // null and the row is filtered out.
            var urlConnection = new List<string> { connection.DataEntry.DownloadUrl, connection.DataEntry.Url, connection.DataEntry.UrlMain }.FirstOrDefault(x => !string.IsNullOrEmpty(x));
            result.Add(new OverviewRowHref()
            {
                ClassName = "DescriptionUrl",
                Label = Properties.UIResources.lblWebsite,
                Value = urlConnection,
                Href = urlConnection,
                ButtonSvg = ImageResources.GetSvgRaw("OpenWeb", ImagePaletteType.RdmBlueColor),
            });

            if (connection.MetaInformation.DisposedDate != null)
            {
                // DateTime.MinValue is treated like null, so a cleared date shows no row. The same
                // rule applies to the expiration date below.
                if (connection.MetaInformation.DisposedDate.Value != DateTime.MinValue)
                {
                    result.Add(new OverviewRow
                    {
                        ClassName = "DisposedDate",
                        Label = Properties.UIResources.lblDisposedDate,
                        Value = GetRowValueDate(connection.MetaInformation.DisposedDate)
                    });
                }
            }

            if (connection.MetaInformation.Expiration != null)
            {
                if (connection.MetaInformation.Expiration.Value != DateTime.MinValue)
                {
                    result.Add(new OverviewRow
                    {
                        ClassName = "Expiration",
                        Label = Properties.UIResources.lblExpirationDate,
                        Value = GetRowValueDate(connection.MetaInformation.Expiration)
                    });
                }
            }
            
            GenerateKeywords(engine, connection, connection.MetaInformation, result);

            // The labels use the entry's own resource and owner texts when set, and the default
            // resource strings otherwise.
            result.Add(new OverviewRow
            {
                ClassName = "MachineName",
                Label = string.IsNullOrEmpty(connection.MetaInformation.ResourceText) ? Properties.UIResources.lblResource : connection.MetaInformation.ResourceText,
                Value = connection.DataEntry.Host
            });

            result.Add(new OverviewRow
            {
                ClassName = "Employee",
                Label = string.IsNullOrEmpty(connection.MetaInformation.OwnerText) ? Properties.UIResources.lblOwner : connection.MetaInformation.OwnerText,
                Value = connection.DataEntry.Employee
            });

            return result.Where(x => !string.IsNullOrWhiteSpace(x.Value)).ToArray();
        }

        /// <summary>
        /// Rows are folder, provider name and description, in that order; blank values are filtered
        /// out at the end.
        /// </summary>
        private static OverviewRow[] GenerateGeneralPamSectionRows(ConnectionEngine engine, Connection connection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            List<OverviewRow> result = new List<OverviewRow>();

            if (connection.GroupMain != connection.Name)
            {
                result.Add(new OverviewRow
                {
                    ClassName = "Folder",
                    Label = Properties.UIResources.lblFolder,
                    Value = connection.GroupMain
                });
            }

            result.Add(new OverviewRow
            {
                ClassName = "Provider",
                Label = Properties.UIResources.lblProvider,
                Value = connection.PAM.ProviderName
            });

            OverviewRow item = GenerateDescriptionRow(engine, connection);

            if (item != null)
            {
                result.Add(item);
            }

            return result.Where(x => !string.IsNullOrWhiteSpace(x.Value)).ToArray();
        }

        /// <summary>
        /// Builds the general rows for every type without its own builder: folder, vault,
        /// description, expiration, keywords, asset owner, team and contact. In Web mode, variables
        /// in the folder path are resolved against the folder group and hidden, and a folder that
        /// comes out blank adds no row.
        /// </summary>
        private static OverviewRow[] GenerateGeneralSectionRows(ConnectionEngine engine, Connection connection, HtmlExportMode exportMode)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            List<OverviewRow> result = new List<OverviewRow>();

            if (connection.GroupMain != connection.Name)
            {
                var txt = connection.GroupMain;

                if (exportMode == HtmlExportMode.Web && !string.IsNullOrWhiteSpace(txt))
                {
                    // The group is looked up through EngineCurrencyManager.DataSourceEngine rather
                    // than the engine passed in. When no group is found, the raw path is kept.
                    var parent = EngineCurrencyManager.DataSourceEngine.FindConnectionGroup(txt);

                    if (parent != null)
                    {
                        txt = VariableManager.ReplaceVariables(engine, txt, parent, hideVariables: true, hideSecurity: false, @static: true);
                    }
                }

                if (!string.IsNullOrWhiteSpace(txt))
                {
                    result.Add(new OverviewRow
                    {
                        ClassName = "Group",
                        Label = Properties.UIResources.lblFolder,
                        Value = txt
                    });
                }
            }

            // Only entries in an external repository get a vault row, named from RepositoryID.
            if (connection.IsExternalRepository)
            {
                result.Add(new OverviewRow
                {
                    ClassName = "Vault",
                    Label = Properties.UIResources.lblVault,
                    Value = RepositoryManager.GetRepositoryName(engine, connection.RepositoryID.ToGuid())
                });
            }
            
            var item = GenerateDescriptionRow(engine, connection);

            if (item != null)
            {
                result.Add(item);
            }

            var metaInformation = connection.MetaInformation;

            if (metaInformation.Expiration != null)
            {
                if (metaInformation.Expiration.Value != DateTime.MinValue)
                {
                    result.Add(new OverviewRow
                    {
                        ClassName = "Expiration",
                        Label = Properties.UIResources.lblExpirationDate,
                        Value = GetRowValueDate(metaInformation.Expiration)
                    });
                }
            }
            
            GenerateKeywords(engine, connection, metaInformation, result);

            if (!string.IsNullOrEmpty(connection.MetaInformation.ContactLinkID))
            {
                var assetOwner = FormatContactLink(engine, connection);
                if (!string.IsNullOrEmpty(assetOwner))
                {
                    result.Add(new OverviewRow
                    {
                        ClassName = "Employee",
                        Label = Properties.UIResources.lblAsset + " - " + Properties.UIResources.lblOwner,
                        Value = assetOwner
                    });
                }
            }

            if (!string.IsNullOrEmpty(connection.MetaInformation.TeamLinkID))
            {
                var team = FormatTeamLink(engine, connection);
                if (!string.IsNullOrEmpty(team))
                {
                    result.Add(new OverviewRow
                    {
                        ClassName = "Team",
                        Label = Properties.UIResources.lblTeam,
                        Value = team
                    });
                }
            }

            // Requires both a contact name and a non-empty FormatContactLink result, which can
            // come from the custom contact text or from the contact ID. The row shows ContactName
            // itself, not the formatted link.
            if (!string.IsNullOrEmpty(connection.MetaInformation.ContactName) && !string.IsNullOrEmpty(FormatContactLink(engine, connection)))
            {
                result.Add(new OverviewRow
                {
                    ClassName = "Employee",
                    Label = Properties.UIResources.lblAsset + " - " + Properties.UIResources.lblContact,
                    Value = connection.MetaInformation.ContactName
                });
            }

            return result.Where(x => !string.IsNullOrWhiteSpace(x.Value)).ToArray();
        }

        /// <summary>
        /// Adds one keyword row when the entry has keywords. Blank keywords are left out.
        /// </summary>
        private static void GenerateKeywords(ConnectionEngine engine, Connection connection, ConnectionMetaInformation metaInformation, List<OverviewRow> result)
        {
            // Null keywords become an empty array, and blank ones are removed. For example,
            // {"web"," ","db"} gives the Value "web db" and the Keywords {"web","db"}.
            var keywords = (metaInformation.Keywords ?? Array.Empty<string>()).Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();

            if (keywords.Any())
            {
                result.Add(new OverviewRowKeyword
                {
                    ClassName = "Keywords",
                    Label = Properties.UIResources.lblKeywords,
                    Value = string.Join(" ", keywords),
                    Keywords = keywords
                });
            }
        }

        /// <summary>
        /// The descriptor is found by PAM type, subtype and template ID, and its rows are returned
        /// without the blank-value filter used by the other sections. An unknown provider is logged
        /// and yields an empty array.
        /// </summary>
        private static OverviewRow[] GeneratePamProviderSectionRows(ConnectionEngine engine, Connection connection, HtmlExportParameters parameters)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            var typeDescriptor = PamProviderTypeManager.Find(engine, connection.PAMProvider.PamType, connection.PAMProvider.ConnectionSubType, connection.PAMProvider.AnyIdentityTemplateID);

            if (typeDescriptor != null)
            {
                return typeDescriptor.ExportToHtml(connection, parameters);
            }
            
            LogManager.LogInfo($"No type descriptor for PAM provider {connection.PAMProvider.PamType}-{connection.PAMProvider.ConnectionSubType}-{connection.PAMProvider.AnyIdentityTemplateID}");

            return Array.Empty<OverviewRow>();
        }

        /// <summary>
        /// Same lookup as the provider version, using connection.PAM. This one has no engine
        /// assertion, and its log line leaves out the template ID.
        /// </summary>
        private static OverviewRow[] GeneratePamSectionRows(ConnectionEngine engine, Connection connection, HtmlExportParameters parameters)
        {
            var typeDescriptor = PamTypeManager.Find(engine, connection.PAM.PamType, connection.PAM.ConnectionSubType, connection.PAM.AnyIdentityTemplateID);

            if (typeDescriptor != null)
            {
                return typeDescriptor.ExportToHtml(connection, parameters);
            }
            
            LogManager.LogInfo($"No type descriptor for {connection.PAM.PamType}-{connection.PAM.ConnectionSubType}");
            return Array.Empty<OverviewRow>();
        }

        /// <summary>
        /// Builds at most three warnings: out of sync, checked out by a named user, and locked
        /// after failing to update permissions on check-in. Only the first checkout with each of
        /// those two statuses counts.
        /// </summary>
        private static OverviewWarning[] GeneratePamWarnings(ConnectionEngine engine, Connection connection)
        {
            var result = new List<OverviewWarning>();

            if (PamVaultManager.GetSyncStatus(engine, connection) == PamSyncStatus.OutOfSync)
            {
                result.Add(new OverviewWarning(string.Empty, Properties.UIResources.lblOutOfSync, WarningStateColor.Error));
            }

            var pamAccount = engine.DataSource.Pam.ToPamAccountViewModel(connection);
            
            // When pamAccount is null, the null-conditional makes the whole test null, and the "??
            // false" turns that into false. So a missing view model, or one with no checkouts,
            // skips both checks.
            if (!pamAccount?.Checkouts.IsNullOrEmpty() ?? false)
            {
                var checkout = pamAccount.Checkouts.FirstOrDefault(x => x.Status == PamCheckoutStatus.CheckedOut);
                
                if (checkout != null)
                {
                    result.Add(new OverviewWarning(string.Format(Properties.UIResources.lblCheckedOutByX, checkout.UserName), Properties.UIResources.lblCheckedOut, WarningStateColor.Information));
                }
                
                var lockedCheckout = pamAccount.Checkouts.FirstOrDefault(x => x.Status == PamCheckoutStatus.LockedDueFailedToUpdatePermissions);
                
                if (lockedCheckout != null)
                {
                    result.Add(new OverviewWarning(string.Empty, Properties.MsgResources.PAMCredentialHasBeenLockedDueInabilityRevokePrivilegedRightsDuringCheckIn, WarningStateColor.Error));
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Processes the children in the order GetChildrenSorted returns them. Each child is
        /// resolved with ApplyVariables, whose extra argument is 1, and then gets title, type name,
        /// image and row sections.
        /// </summary>
        private static SubConnectionOverview[] GenerateSubConnectionSection(ConnectionEngine engine, Connection connection, HtmlExportParameters parameters)
        {
            bool hideVariables = parameters.Mode == HtmlExportMode.Web;
            List<SubConnectionOverview> subConnectionOverviews = new List<SubConnectionOverview>();
            EngineCurrencyManager.AssertNotNull(ref engine);

            foreach (var subConnection in connection.GetChildrenSorted(engine))
            {
                var subOverviewItem = new SubConnectionOverview();
                var computedSubConnection = VariableManager.ApplyVariables(engine, false, hideVariables, subConnection, 1);

                subOverviewItem.Title = computedSubConnection.GetNameExpanded(engine);
                subOverviewItem.SubTitle = ConnectionTypeManager.GetTypeName(engine, computedSubConnection);
                subOverviewItem.Image = GetImageFromConnection(engine, computedSubConnection);
                
                // The switch reads the type of the original child, while the rows are built from
                // the computed copy. Contact children get contact general rows but connector-based
                // connection rows, and PAM children fall to the default branch.
                switch (subConnection.ConnectionType)
                {
                    case ConnectionType.Contact:
                        subOverviewItem.GeneralSubRows = GenerateGeneralContactSectionRows(engine, computedSubConnection);
                        subOverviewItem.ConnectionSubRows = GenerateConnectionSectionRows(engine, computedSubConnection, parameters);
                        break;
                    case ConnectionType.DataEntry:
                        subOverviewItem.GeneralSubRows = GenerateGeneralDataEntrySectionRows(engine, computedSubConnection);
                        subOverviewItem.ConnectionSubRows = GenerateDataEntrySectionRows(engine, computedSubConnection, parameters);
                        break;
                    default:
                        subOverviewItem.GeneralSubRows = GenerateGeneralSectionRows(engine, computedSubConnection, parameters.Mode);
                        subOverviewItem.ConnectionSubRows = GenerateConnectionSectionRows(engine, computedSubConnection, parameters);
                        break;
                }

                // GenerateAdditionalInfoSectionRows checks the computed child's type itself, so
                // PAM children still get PAM audit rows.
                subOverviewItem.AdditionalSubRows = GenerateAdditionalInfoSectionRows(engine, computedSubConnection, parameters);
                subConnectionOverviews.Add(subOverviewItem);
            }

            return subConnectionOverviews.ToArray();
        }

        private static OverviewWarning[] GenerateWarnings(ConnectionEngine engine, Connection connection, HtmlExportParameters parameters)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            // An empty selection has no first entry, and so no warnings.
            if (connection == null)
            {
                return Array.Empty<OverviewWarning>();
            }

            // PAM entries get only their own warnings; the seal, risky event and state checks
            // below are skipped.
            if (connection.ConnectionType == ConnectionType.PAM)
            {
                return GeneratePamWarnings(engine, connection);
            }

            List<OverviewWarning> result = new List<OverviewWarning>();

            if (connection.SealState != SealState.None)
            {
                // The WaitingUnsealing state shows its own text, and every other state except None
                // shows the Sealed text.
                result.Add(new OverviewWarning(
                    string.Empty, 
                    connection.SealState == SealState.WaitingUnsealing
                        ? SealState.WaitingUnsealing.ToLocalizedString()
                        : SealState.Sealed.ToLocalizedString(), 
                    WarningStateColor.Warning));
            }
            
            // Warns only in Inform mode, when the entry has a risky event and no EventHash item
            // carries this entry's ID. Once such an item exists, the warning is no longer shown.
            if (EventManager.RiskyEventsSettings(engine) == RiskyEvents.Inform && EventManager.ContainsRiskyEvent(connection) && OptionManager.OptionExtension.EventHash.All(x => x.ConnectionGuid != connection.ID))
            {
                result.Add(new OverviewWarning(Properties.MsgResources.EntryContainsCommandLineScriptEvent, Properties.MsgResources.EntryContainsCommandLineScriptEvent, WarningStateColor.Warning));
            }

            // A null state list is treated as empty; only the first state whose ConnectionID
            // matches is used.
            var connectionStateInformation = (ConnectionStateManager.ConnectionStateInformations ?? Array.Empty<ConnectionStateInformation>()).FirstOrDefault(x => x.ConnectionID == connection.ID);
            
            // With ShowState off or no state found, the method returns the seal and event warnings
            // collected so far.
            if (!parameters.ShowState || connectionStateInformation == null)
            {
                return result.ToArray();
            }

            switch (connectionStateInformation.State)
            {
                case ConnectionStateType.CheckedOut:
                    var checkOut = ConnectionStateManager.GetCheckoutInfo(engine, connection);
                    StringBuilder txtCheckedOut = new StringBuilder();

                    // Writes one line per state, "user | comment" or just "user" when there is no
                    // comment. AppendLine ends every line, including the last, with a newline.
                    if (checkOut.IsCheckedOut)
                    {
                        foreach (var state in checkOut.States)
                        {
                            var detail = state as ConnectionStateInformationDetail;
                            var comment = detail != null && !string.IsNullOrEmpty(detail.Comment) ? " | " + detail.Comment : string.Empty;
                            
                            txtCheckedOut.AppendLine($"{engine.Context.User.GetUserNameByUserInfoID(state.UserID)}{comment}");
                        }

                        result.Add(new OverviewWarning(txtCheckedOut.ToString(), Properties.UIResources.lblCheckedOut, WarningStateColor.Information));
                    }

                    break;
                // Locked adds one warning with no details; every other state adds nothing.
                case ConnectionStateType.Locked:
                    result.Add(new OverviewWarning(string.Empty, Properties.UIResources.lblLockedEdit, WarningStateColor.Warning));

                    break;
            }

            return result.ToArray();
        }

        /// <summary>
        /// The GUID is parsed before the theme suffix is appended, because the suffixed text is no
        /// longer a valid GUID. The ref parameter hands the suffixed ID back, so RegisterCssReport
        /// can name the CSS asset per theme, for example "&lt;id&gt;-light.css".
        /// </summary>
        private static string GetCssReportContent(ConnectionEngine engine, ref string reportID)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);
            Guid guid = new Guid(reportID);
            string cssResource;

            if (ThemeManager.Theme == WindowsUITheme.Black)
            {
                cssResource = "Daldevel.RemoteDesktopManager.Resources.CSS.black.ExportHtmlStyleBlack.css";
                reportID = reportID + "-dark";
            }
            else
            {
                cssResource = "Daldevel.RemoteDesktopManager.Resources.CSS.ExportHtmlStyle.css";
                reportID = reportID + "-light";
            }

            return ReportDescriptor.GetCssText(engine, cssResource, guid, false);
        }

        /// <summary>
        /// Any encoding failure is logged at debug level and gives an empty string, so one bad
        /// image does not stop the export.
        /// </summary>
        private static string GetImageToBase64(Image image)
        {
            try
            {
                return ImageUtils.ImageToBase64(image, ImageFormat.Png);
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e);

                return string.Empty;
            }
        }

        /// <summary>
        /// The decryption script is added only when the export has a password. Its %Name%
        /// placeholders are replaced with localized strings. Without a password, the "script"
        /// partial is set to an empty string, which also clears a script left by an earlier call on
        /// the shared context.
        /// </summary>
        private static string GetJavascript(HtmlExportParameters parameters)
        {
            if (!StringUtils.IsNullOrEmpty(parameters.Password))
            {
                var res = ManifestManager.GetText("Daldevel.RemoteDesktopManager.Resources.Javascript.jsencryption.js");

                res = res.Replace("%PleaseEnterThePassword%", Properties.UIResources.lblPleaseEnterThePassword).
                    Replace("%InvalidDecryptionKey%", Properties.UIResources.lblInvalidPassword).
                    Replace("%EnterPassword%", Properties.UIResources.lblEnterPassword).
                    Replace("%Cancel%", Properties.UIResources.lblCancel).
                    Replace("%OK%", Properties.UIResources.lblOk).
                    Replace("%BadKey%", Properties.UIResources.lblBadKey).
                    Replace("%DecryptionErrorMaybeBadCipher%", Properties.UIResources.lblDecryptionErrorMaybeBadCipher).
                    Replace("%DecryptionErrorMaybeBadKey%", Properties.UIResources.lblDecryptionErrorMaybeBadKey).
                    Replace("%InvalidKeySizeSpecified%", Properties.UIResources.lblInvalidKeySizeSpecified);

                return res;
            }
            else
            {
                return string.Empty;
            }
        }

        private static Image GetLargeImage(ConnectionEngine engine, Connection connection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            return ImageManager.GetLargeImage(engine, connection);
        }

        /// <summary>
        /// Loads the current user's active requests for this entry. For each of view, execute, view
        /// credential and edit permission, the first request with that action gives one warning,
        /// provided it has an expiration date. So there are at most four warnings. The expiration
        /// is converted to local time before formatting.
        /// </summary>
        private static TemporaryAccessWarning[] GetTemporaryAccessWarningMessages(ConnectionEngine engine, Connection connection)
        {
            void AddWarning(List<TemporaryAccessWarning> list, string details, string message, string authorizedBy)
            {
                // For example, an authorizer "Admin" with the message "audit" gives the title
                // "Authorized by Admin | audit" (shown with the localized wording); an empty
                // message leaves the suffix off.
                var authorizedByTxt = string.Format(Properties.UIResources.lblAuthorizedByX, authorizedBy);
                if (!string.IsNullOrEmpty(message))
                {
                    authorizedByTxt += " | " + message;
                }

                list.Add(new TemporaryAccessWarning
                {
                    Title = authorizedByTxt,
                    Details = details
                });
            }
            
            var accessRequests = TemporaryAccessManager.GetActiveAccessRequests(engine, connection.ID, engine.Context.User.UserID);

            if (accessRequests.Length == 0)
            {
                return Array.Empty<TemporaryAccessWarning>();
            }

            var result = new List<TemporaryAccessWarning>();


            if (accessRequests.Any(r => r.ResolvedAction == AccessRequestAction.View))
            {
                var request = accessRequests.FirstOrDefault(r => r.ResolvedAction == AccessRequestAction.View);

                if (request != null && request.AuthorizationExpirationDate != null)
                {
                    AddWarning(result, string.Format(Properties.UIResources.lblYouHaveTheRightToUseThisEntryUntilX, FormatManager.FormatDateTime(request.AuthorizationExpirationDate.Value.ToLocalTime())), request.AuthorizationMessage, request.AuthorizedLoggedUserName);
                }
            }

            if (accessRequests.Any(r => r.ResolvedAction == AccessRequestAction.Execute))
            {
                var request = accessRequests.FirstOrDefault(r => r.ResolvedAction == AccessRequestAction.Execute);

                if (request != null && request.AuthorizationExpirationDate != null)
                {
                    AddWarning(result, string.Format(Properties.UIResources.lblYouHaveTheRightToExecuteThisEntryUntilX, FormatManager.FormatDateTime(request.AuthorizationExpirationDate.Value.ToLocalTime())), request.AuthorizationMessage, request.AuthorizedLoggedUserName);
                }
            }

            if (accessRequests.Any(r => r.ResolvedAction == AccessRequestAction.ViewCredential))
            {
                var request = accessRequests.FirstOrDefault(r => r.ResolvedAction == AccessRequestAction.ViewCredential);

                if (request != null && request.AuthorizationExpirationDate != null)
                {
                    AddWarning(result, string.Format(Properties.UIResources.lblYouHaveTheRightToViewThisEntrysCredentialsUntilX, FormatManager.FormatDateTime(request.AuthorizationExpirationDate.Value.ToLocalTime())), request.AuthorizationMessage, request.AuthorizedLoggedUserName);
                }
            }

            if (accessRequests.Any(r => r.ResolvedAction == AccessRequestAction.EditPermission))
            {
                var request = accessRequests.FirstOrDefault(r => r.ResolvedAction == AccessRequestAction.EditPermission);

                if (request != null && request.AuthorizationExpirationDate != null)
                {
                    // The edit-permission warning also needs the permission set to resolve; when
                    // Get returns null, no warning is added for that request.
                    var ps = PermissionSetManager.Get(request.AuthorizedPermissionSetID, engine.DataSourceSettings, request.PermissionSet);

                    if (ps != null)
                    {
                        AddWarning(result, string.Format(Properties.UIResources.lblYouHaveTheXPermissionSetOnThisEntryUntilY, ps, FormatManager.FormatDateTime(request.AuthorizationExpirationDate.Value.ToLocalTime())), request.AuthorizationMessage, request.AuthorizedLoggedUserName);
                    }
                }
            }

            return result.ToArray();
        }

        private static void PrepareHandlebarHelpers(IHandlebars hbContext, Dictionary<string, HandlebarsTemplate<object, object>> templateList)
        {
            // Reads the first helper argument, so the helper needs at least one argument, since
            // First throws on none. Anything that is not a non-empty OverviewRow array writes
            // nothing. Encoding is turned off while the rendered rows are written, because each
            // row template already returns finished HTML; it is turned back on afterwards.
            hbContext.RegisterHelper("InsertRowPartial", (writer, context, parameters) =>
            {
                if (!(parameters.First() is OverviewRow[] rows) || !rows.Any())
                {
                    return;
                }

                writer.SuppressEncoding = true;

                foreach (var row in rows)
                {
                    string html;

                    // Cases are tested top to bottom, so a row type derived from another must come
                    // before its base. Any row that matches none of them, such as a plain
                    // OverviewRow, uses the "Row" template.
                    switch (row)
                    {
                        case OverviewRowHref _:
                            html = templateList["RowHref"](row);
                            break;
                        case OverviewRowKeyword _:
                            html = templateList["RowKeyword"](row);
                            break;
                        case OverviewRowPassword _:
                            html = templateList["RowPassword"](row);
                            break;
                        case OverviewTable _:
                            html = templateList["RowTable"](row);
                            break;
                        case OverviewRowSpace _:
                            html = templateList["RowSpace"](row);
                            break;
                        case OverviewRowAudit _:
                            html = templateList["RowAudit"](row);
                            break;
                        default:
                            html = templateList["Row"](row);
                            break;
                    }

                    writer.Write(html);
                }

                writer.SuppressEncoding = false;
            });
        }

        /// <summary>
        /// Builds the shared context and the template dictionary only when the dictionary is null
        /// or empty, so later calls reuse them. The CSS, font and script partials are registered
        /// again on every call, because they depend on the theme and on this call's parameters.
        /// </summary>
        private static void PrepareTemplates(ConnectionEngine engine, HtmlExportParameters parameters)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            if (registeredTemplates == null || registeredTemplates.IsEmpty())
            {
                handlebarOverviewContext = Handlebars.Create();
                registeredTemplates = new Dictionary<string, HandlebarsTemplate<object, object>>();

                var reportContent = ReportManager.GetResourceContent("Daldevel.RemoteDesktopManager.Resources.Reports.EntryOverview.hbs");
                registeredTemplates.Add("Template", handlebarOverviewContext.Compile(reportContent));
                
                reportContent = ReportManager.GetResourceContent("Daldevel.RemoteDesktopManager.Resources.Reports.SealedEntry.hbs");
                registeredTemplates.Add("Sealed", handlebarOverviewContext.Compile(reportContent));
                
                // The OverviewTable partial is registered under the name "CustomFieldTable", while
                // the same markup is compiled below as the "RowTable" row template.
                var partialTemplate = ReportManager.GetHandlebarPartialTemplateByName("OverviewTable");
                handlebarOverviewContext.RegisterTemplate("CustomFieldTable", partialTemplate);
                handlebarOverviewContext.Compile(partialTemplate);
                
                partialTemplate = ReportManager.GetHandlebarPartialTemplateByName("SubConnectionOverview");
                handlebarOverviewContext.RegisterTemplate("SubConnectionOverview", partialTemplate);
                handlebarOverviewContext.Compile(partialTemplate);

                partialTemplate = ReportManager.GetHandlebarPartialTemplateByName("OverviewWarning");
                handlebarOverviewContext.RegisterTemplate("OverviewWarning", partialTemplate);
                handlebarOverviewContext.Compile(partialTemplate);

               
                // Each key added here is the one the InsertRowPartial helper looks up for the
                // matching row type.
                registeredTemplates.Add("Row", handlebarOverviewContext.Compile(ReportManager.GetHandlebarPartialTemplateByName("OverviewRow")));
                registeredTemplates.Add("RowHref", handlebarOverviewContext.Compile(ReportManager.GetHandlebarPartialTemplateByName("OverviewRowHref")));
                registeredTemplates.Add("RowKeyword", handlebarOverviewContext.Compile(ReportManager.GetHandlebarPartialTemplateByName("OverviewRowKeyword")));
                registeredTemplates.Add("RowPassword", handlebarOverviewContext.Compile(ReportManager.GetHandlebarPartialTemplateByName("OverviewRowPassword")));
                registeredTemplates.Add("RowSpace", handlebarOverviewContext.Compile(ReportManager.GetHandlebarPartialTemplateByName("OverviewSpace")));
                registeredTemplates.Add("RowTable", handlebarOverviewContext.Compile(ReportManager.GetHandlebarPartialTemplateByName("OverviewTable")));
                registeredTemplates.Add("RowAudit", handlebarOverviewContext.Compile(ReportManager.GetHandlebarPartialTemplateByName("OverviewRowAudit")));
                // Registered after the dictionary is filled. The helper keeps a reference to the
                // dictionary and reads it only while rendering.
                PrepareHandlebarHelpers(handlebarOverviewContext, registeredTemplates);
            }

            // Uses the same report GUID as ExportDataGridView, and the theme suffix is added
            // inside GetCssReportContent.
            RegisterCssReport(engine, parameters, "{66079BB7-D174-4E0A-895B-CC9025F52975}");
            // Registered on every call, so the script always matches the current call's password
            // setting.
            handlebarOverviewContext.RegisterTemplate("script", GetJavascript(parameters));
        }

        /// <summary>
        /// Writes the CSS and font partials into the shared overview context, so PrepareTemplates
        /// must have created that context first. When assets are embedded, the CSS goes inline in a
        /// style tag. Otherwise it becomes an asset file named from the themed report ID, and the
        /// font follows the same embed flag.
        /// </summary>
        private static void RegisterCssReport(ConnectionEngine engine, HtmlExportParameters parameters, string reportID)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            var cssText = GetCssReportContent(engine, ref reportID);
            string htmlCss;

            if (parameters.EmbedAsset)
            {
                htmlCss = "<style type=\"text/css\">" + cssText + "</style>";
            }
            else
            {
                htmlCss = HtmlAssetManager.GetAssetHtmlCss(reportID + ".css", false, content: cssText);
            }

            HtmlAssetManager.RegisterExternalCss(handlebarOverviewContext, "cssText", htmlCss);
            HtmlAssetManager.RegisterExternalFont(handlebarOverviewContext, "fontText", HtmlAssetManager.GetOpenSansCssFont(parameters.EmbedAsset));
        }

        #endregion Private Methods
    }
}
