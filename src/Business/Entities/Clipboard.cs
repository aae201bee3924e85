/*
 * Plain data types for clipboard handling: two mode enums, a record describing a process that
 * asked for the clipboard, and match settings whose delay variant adds a wait time; none of them
 * holds logic.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    public enum ClipboardCopyMethod
    {
        Default,
        DelayedRendering
    }

    public enum CredentialCopyOptionMode
    {
        Default,
        PasswordOnly
    }

    /// <summary>A process that asked for the clipboard.</summary>
    public class ClipboardRequesterInformation
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string CommandLine { get; set; }
        public IntPtr Requester { get; set; }
        public bool PrivateFormatViolation { get; set; }
    }

    /// <summary>The Display properties hold each value as shown to the user.</summary>
    public class ClipboardBlacklistConfiguration
    {
        public bool Enabled { get; set; }
        public string Description { get; set; }
        public string ProcessNameDisplay { get; set; }
        public string CommandLineDisplay { get; set; }
    }

    /// <summary>
    /// Carries the same Enabled, Description and display fields as a blacklist setting and adds
    /// only the wait length in milliseconds.
    /// </summary>
    public class ClipboardDelayConfiguration : ClipboardBlacklistConfiguration
    {
        public int DelayInMilliseconds { get; set; }
    }
}
