/*
 * Builds two sample entries, a configured RDP server with a hidden sensitive custom field and a
 * web data entry, hands them with the engine to HtmlExportManager.Export, and saves the returned
 * HTML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;

// Builds an engine with two entries and writes their overview page to the file named on the
// command line (overview.html by default). A second argument sets the password for the secrets.
var engine = new ConnectionEngine();
// Registered as current because some managers, such as ConnectionStateManager, read
// EngineCurrencyManager.DataSourceEngine instead of taking an engine.
EngineCurrencyManager.DataSourceEngine = engine;

// $NAME$ is the variable that VariableManager.ReplaceVariables replaces with the entry's Name.
var server = new Connection { Name = "Web server", GroupMain = "Servers", ConnectionType = ConnectionType.RDPConfigured, Url = "web01.example.com", UserName = "admin", Password = "S3cret!", Description = "Front end of $NAME$", UpdateDateTime = DateTime.Now.AddDays(-2), UpdatedBy = "alice" };
server.MetaInformation.CustomField1Title = "PIN";
server.MetaInformation.CustomField1Hidden = true;
server.MetaInformation.CustomField1ValueSensitive = "4242";
server.MetaInformation.Keywords = new[] { "production", "web" };
server.MetaInformation.Site = "Montreal";

var site = new Connection { Name = "Bank", GroupMain = "Accounts", ConnectionType = ConnectionType.DataEntry };
site.DataEntry.ConnectionTypes.Add(new DataEntryConnectionTypeInfo { DataEntryConnectionType = DataEntryConnectionType.Web });
site.DataEntry.Url = "https://bank.example.com";
site.DataEntry.UserName = "bob";
site.DataEntry.Password = "hunter2";

// With EmbedAsset set, HtmlAssetManager inlines CSS as style tags and images as base64 data
// instead of writing files to its temp asset folder.
var parameters = new HtmlExportParameters { EmbedAsset = true, Password = args.Length > 1 ? args[1] : null };
var path = args.Length > 0 ? args[0] : "overview.html";
File.WriteAllText(path, HtmlExportManager.Export(engine, new List<Connection> { server, site }, "Overview", parameters));
// A relative path resolves against the working directory, so the full path is printed.
Console.WriteLine("Wrote " + Path.GetFullPath(path));
