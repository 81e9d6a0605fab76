/*
 * Holds the license facts read from an access token, fixed at construction, and offers a
 * membership check over the permission list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Mimedor.SoftwareFactory;

public class LicenseDetails
{
    public LicenseDetails(
        string userAccountName,
        string userDisplayName,
        long outputByteLimit,
        string description,
        IReadOnlyCollection<string> permissions,
        string mimedorOpenAiApiKey)
    {
        UserAccountName = userAccountName;
        UserDisplayName = userDisplayName;
        OutputByteLimit = outputByteLimit;
        Description = description;
        Permissions = permissions;
        MimedorOpenAiApiKey = mimedorOpenAiApiKey;
    }

    public string UserAccountName { get; }
    public string UserDisplayName { get; }
    public long OutputByteLimit { get; }
    public string Description { get; }
    public IReadOnlyCollection<string> Permissions { get; }
    public string MimedorOpenAiApiKey { get; }

    /// <summary>
    /// Uses the collection's default string equality, so the match is exact and case-sensitive; an
    /// empty permission list always returns false.
    /// </summary>
    public bool HasPermission(string permission)
    {
        return Permissions.Contains(permission);
    }
}
