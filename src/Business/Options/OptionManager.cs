/*
 * A single static OptionExtension, built on first use of OptionManager, holds the shared list of
 * ConnectionEventHash records, each naming an entry only by its Guid; the list itself does not
 * prevent duplicates.
 */
using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    public static class OptionManager
    {
        public static OptionExtension OptionExtension { get; } = new OptionExtension();
    }

    public class OptionExtension
    {
        /// <summary>The entries whose events the user has accepted.</summary>
        public List<ConnectionEventHash> EventHash { get; } = new List<ConnectionEventHash>();
    }

    public class ConnectionEventHash
    {
        public Guid ConnectionGuid { get; set; }
    }
}
