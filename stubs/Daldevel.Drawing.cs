// Stand-in for the maker's shared library Daldevel.Drawing: only the members this program calls,
// doing the real work (palette colours, image to base64).
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using Daldevel.Images;

namespace Daldevel.Drawing
{
    public static class ImagePaletteManager
    {
        private static readonly Dictionary<ImagePaletteType, string> Palette = new Dictionary<ImagePaletteType, string>
        {
            { ImagePaletteType.Default, "#5A5A5A" },
            { ImagePaletteType.BlueShade0_0, "#0078D4" },
            { ImagePaletteType.RdmBlueColor, "#1E5BA8" },
            { ImagePaletteType.ClipboardIcon, "#6B4FBB" }
        };

        public static string GetPaletteColorHex(ImagePaletteType paletteType) => Palette[paletteType];

        public static Color GetPaletteColorAsColor(ImagePaletteType paletteType) => ColorTranslator.FromHtml(GetPaletteColorHex(paletteType));
    }

    public static class ImageUtils
    {
        public static string ImageToBase64(Image image, ImageFormat format)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, format);
                return Convert.ToBase64String(stream.ToArray());
            }
        }
    }
}
