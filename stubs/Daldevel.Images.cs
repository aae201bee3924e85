// Stand-in for the maker's shared library Daldevel.Images: only the members this program calls,
// doing the real work (SVG lookup in the embedded Svg folder, colouring).
using System.IO;
using Daldevel.Drawing;

namespace Daldevel.Images
{
    public enum ImagePaletteType
    {
        Default,
        BlueShade0_0,
        RdmBlueColor,
        ClipboardIcon
    }

    public static class ImageResources
    {
        /// <summary>The named SVG with its currentColor fills set to the palette colour, or null when there is no such SVG.</summary>
        public static string GetSvgRaw(string svgName, ImagePaletteType paletteType) => GetSvgRaw(svgName, ImagePaletteManager.GetPaletteColorHex(paletteType));

        public static string GetSvgRaw(string svgName, string colorHex)
        {
            var stream = svgName == null ? null : typeof(ImageResources).Assembly.GetManifestResourceStream($"Daldevel.Images.Svg.{svgName}.svg");

            if (stream == null)
            {
                return null;
            }

            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd().Replace("currentColor", colorHex);
            }
        }

        /// <summary>The named SVG in a custom colour; null when there is no custom colour.</summary>
        public static string GetCustomSvgRaw(string svgName, string colorHex) => string.IsNullOrEmpty(colorHex) ? null : GetSvgRaw(svgName, colorHex);
    }
}
