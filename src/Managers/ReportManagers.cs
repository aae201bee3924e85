using System;
using System.IO;
using HandlebarsDotNet;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ManifestManager
    {
        /// <summary>The text of an embedded resource, or null when there is none of that name.</summary>
        public static string GetText(string resourceName)
        {
            using (var stream = typeof(ManifestManager).Assembly.GetManifestResourceStream(resourceName))
            {
                return stream == null ? null : new StreamReader(stream).ReadToEnd();
            }
        }
    }

    public static class ReportManager
    {
        public static string GetResourceContent(string resourceName) => ManifestManager.GetText(resourceName);

        public static string GetHandlebarPartialTemplateByName(string name) => GetResourceContent($"Daldevel.RemoteDesktopManager.Resources.Reports.Partials.{name}.hbs");
    }

    public static class ReportDescriptor
    {
        /// <summary>The CSS resource's text, as a style tag when asked.</summary>
        public static string GetCssText(ConnectionEngine engine, string cssResource, Guid reportID, bool asStyleTag)
        {
            var cssText = ManifestManager.GetText(cssResource);

            return asStyleTag ? HtmlAssetManager.GetAssetHtmlCss(cssResource, true, cssText) : cssText;
        }
    }

    public static class HtmlAssetManager
    {
        private const string OpenSansCss = "@font-face { font-family: 'Open Sans'; src: local('Open Sans'), local('OpenSans'); }";

        /// <summary>Where pages that do not embed their assets find them.</summary>
        public static string AssetFolder { get; } = Path.Combine(Path.GetTempPath(), "HtmlExportAssets");

        public static void RegisterExternalCss(IHandlebars handlebars, string name, string html) => handlebars.RegisterTemplate(name, html);

        public static void RegisterExternalFont(IHandlebars handlebars, string name, string html) => handlebars.RegisterTemplate(name, html);

        /// <summary>
        /// The CSS (the content given, else the embedded resource of that name) as a style tag when
        /// embedded; otherwise written to the asset folder under that name, and a link to it.
        /// </summary>
        public static string GetAssetHtmlCss(string name, bool embed, string content)
        {
            content = content ?? ManifestManager.GetText(name);

            if (embed)
            {
                return "<style type=\"text/css\">" + content + "</style>";
            }

            var path = Path.Combine(AssetFolder, name);
            Directory.CreateDirectory(AssetFolder);
            File.WriteAllText(path, content);

            return $"<link rel=\"stylesheet\" type=\"text/css\" href=\"{new Uri(path).AbsoluteUri}\" />";
        }

        public static string GetOpenSansCssFont(bool embed) => GetAssetHtmlCss("OpenSans.css", embed, OpenSansCss);

        /// <summary>Writes the embedded resource to the asset folder's sub-folder, named by its last two parts (SealedChest.png).</summary>
        public static void DeployAsset(string resourceName, string folder)
        {
            var fileName = resourceName.Substring(resourceName.LastIndexOf('.', resourceName.LastIndexOf('.') - 1) + 1);
            var directory = Path.Combine(AssetFolder, folder);
            Directory.CreateDirectory(directory);

            using (var stream = typeof(HtmlAssetManager).Assembly.GetManifestResourceStream(resourceName))
            using (var file = File.Create(Path.Combine(directory, fileName)))
            {
                stream.CopyTo(file);
            }
        }

        /// <summary>An img tag for a deployed asset: its data inline when embedded, else a link to the file.</summary>
        public static string GetAssetHtmlImage(string assetPath, bool embed, string title, string width)
        {
            var path = Path.Combine(AssetFolder, assetPath);
            var source = embed ? $"data:image/{Path.GetExtension(path).TrimStart('.')};base64,{Convert.ToBase64String(File.ReadAllBytes(path))}" : new Uri(path).AbsoluteUri;

            return $"<img src=\"{source}\" title=\"{title}\" width=\"{width}\" />";
        }
    }
}
