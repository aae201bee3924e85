using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Daldevel.Drawing;
using Daldevel.Images;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public enum WindowsUITheme
    {
        Light,
        Black
    }

    public static class ThemeManager
    {
        public static WindowsUITheme Theme { get; set; }
    }

    public static class FormatManager
    {
        /// <summary>A format string: the full date and time, or the short date.</summary>
        public static string GetDateFormat(bool longDateFormat) => longDateFormat ? "F" : "d";

        public static string FormatDateTime(DateTime dateTime) => dateTime.ToString(GetDateFormat(true));

        /// <summary>How long ago, in whole days, hours or minutes; empty for null.</summary>
        public static string ToAgoString(DateTime? dateTime, bool withSuffix)
        {
            if (dateTime == null)
            {
                return string.Empty;
            }

            var span = DateTime.UtcNow - dateTime.Value.ToUniversalTime();
            var text = span.TotalDays >= 1 ? $"{(int)span.TotalDays} day(s)" : span.TotalHours >= 1 ? $"{(int)span.TotalHours} hour(s)" : $"{(int)span.TotalMinutes} minute(s)";

            return withSuffix ? text + " ago" : text;
        }
    }

    public static class LocalizationManager
    {
        /// <summary>The enum value's name with its words apart: WaitingUnsealing gives "Waiting Unsealing".</summary>
        public static string GetEnumText(Enum value) => Regex.Replace(value.ToString(), "(?<=[a-z])(?=[A-Z])", " ");

        public static string ToLocalizedString(this SealState sealState) => GetEnumText(sealState);
    }

    public static class RtfHelper
    {
        /// <summary>The plain text of an RTF document: paragraphs as lines, control words and groups such as the font table left out.</summary>
        public static string ToText(string rtf)
        {
            if (string.IsNullOrEmpty(rtf))
            {
                return rtf;
            }

            var text = Regex.Replace(rtf, @"[\r\n]", string.Empty);
            text = Regex.Replace(text, @"\{\\(?:\*|fonttbl|colortbl|stylesheet|info)(?:[^{}]|\{[^{}]*\})*\}", string.Empty);
            text = Regex.Replace(text, @"\\'([0-9a-fA-F]{2})", x => ((char)Convert.ToInt32(x.Groups[1].Value, 16)).ToString());
            text = Regex.Replace(text, @"\\(?:par|line)\b ?", "\n");
            text = Regex.Replace(text, @"\\[a-z]+-?\d* ?|[{}]", string.Empty);

            return text.Trim();
        }
    }

    public static class ImageManager
    {
        /// <summary>An image name that names a palette colour is a default image in that colour.</summary>
        public static bool IsDefaultColoredImage(Connection connection) => GetColorFromImageName(connection.ImageName) != null;

        public static string GetColorFromImageName(string imageName)
        {
            return Enum.TryParse(imageName, out ImagePaletteType paletteType) && Enum.IsDefined(typeof(ImagePaletteType), paletteType) ? ImagePaletteManager.GetPaletteColorHex(paletteType) : null;
        }

        /// <summary>The entry's stored or linked image, read from the data source by its MD5.</summary>
        public static Image GetLargeImage(ConnectionEngine engine, Connection connection)
        {
            return connection.ImageMD5 != null && engine.DataSource.Images.TryGetValue(connection.ImageMD5, out var image) ? image : null;
        }
    }

    public static class CustomImageManager
    {
        /// <summary>The user's custom image library: image name to image.</summary>
        public static Dictionary<string, Image> CustomImages { get; } = new Dictionary<string, Image>();

        /// <summary>An image name of the form #RRGGBB is a custom colour.</summary>
        public static string GetCustomImageColorHex(string imageName) => imageName != null && Regex.IsMatch(imageName, "^#[0-9A-Fa-f]{6}$") ? imageName : null;

        public static Image LoadCustomLargeImage(string imageName) => imageName != null && CustomImages.TryGetValue(imageName, out var image) ? image : null;
    }
}
