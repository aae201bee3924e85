using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

// The managers keep static state (current engine, theme, compiled templates): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HtmlExport.Tests
{
    internal static class Fixture
    {
        /// <summary>A new engine, made the current one, with the light theme.</summary>
        public static ConnectionEngine NewEngine()
        {
            var engine = new ConnectionEngine();
            EngineCurrencyManager.DataSourceEngine = engine;
            ThemeManager.Theme = WindowsUITheme.Light;
            DashboardWarningManager.HiddenWarningIds.Clear();

            return engine;
        }

        public static Connection Server(string name = "Server") => new Connection { Name = name, GroupMain = "Servers", ConnectionType = ConnectionType.RDPConfigured, Url = "srv01", UserName = "admin", Password = "P@ss" };

        public static List<Connection> List(params Connection[] connections) => new List<Connection>(connections);
    }
}
