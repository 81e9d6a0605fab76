/*
 * License tiers, each carrying its display text in a Description attribute.
 */
using System.ComponentModel;

namespace Mimedor.BralaVo.Common.Types;

public enum LicenseType
{
    /// <summary>
    /// Readonly sits at -1 below Community's 0, and the implicit tiers after Community take 1
    /// through 4, so inserting a member renumbers those after it.
    /// </summary>
    [Description("Readonly")]
    Readonly = -1,

    [Description("Community")]
    Community = 0,

    [Description("Community (Unrestricted)")]
    CommunityUnrestricted,

    [Description("Startup")]
    Startup,

    [Description("Professional")]
    Professional,

    [Description("Premium")]
    Premium
}
