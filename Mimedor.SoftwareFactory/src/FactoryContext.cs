/*
 * Holds factory-wide state in a static Instance that stays null until Set is called, since
 * constructing a context does not publish it. It carries the messaging host, the absolute
 * application and solution file paths, user names, license details, a context id and the IsCli
 * flag. It also has a publicly settable extension list that the constructor leaves unset.
 */
using System.Collections.Generic;
using Mimedor.Plugins;

namespace Mimedor.SoftwareFactory;

public class FactoryContext
{
    internal static void Set(FactoryContext context)
    {
        Instance = context;
    }

    internal FactoryContext(IMessagingClient host, string sfApplicationFileAbsolutePath, string sfSolutionFileAbsolutePath, string userDisplayName, string userAccountName, LicenseDetails licenseDetails, string contextId, bool isCli)
    {
        Host = host;
        SFApplicationFileAbsolutePath = sfApplicationFileAbsolutePath;
        SFSolutionFileAbsolutePath = sfSolutionFileAbsolutePath;
        UserAccountName = userAccountName;
        UserDisplayName = userDisplayName;
        LicenseDetails = licenseDetails;
        ContextId = contextId;
        IsCli = isCli;
    }

    public static FactoryContext Instance { get; private set; }
    internal string SFApplicationFileAbsolutePath { get; set; }
    internal string SFSolutionFileAbsolutePath { get; set; }
    internal LicenseDetails LicenseDetails { get; set; }
    internal string UserAccountName { get; set; }
    internal string UserDisplayName { get; set; }
    internal string ContextId { get; set; }
    internal bool IsCli { get; }
    internal IMessagingClient Host { get; }
    public IEnumerable<IFactoryExtension> FactoryExtensions { get; set; }
}
