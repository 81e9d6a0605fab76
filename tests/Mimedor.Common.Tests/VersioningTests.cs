/*
 * Checks the static ClientVersion against range strings and the version types in this namespace
 * for parsing and precedence.
 */
using Mimedor.BralaVo.Common;
using Mimedor.BralaVo.Common.NuGet.Versioning;
using Xunit;

namespace Mimedor.Common.Tests;

public class VersioningTests
{
    [Fact]
    public void ClientVersion_is_compatible_only_inside_the_supported_range()
    {
        // SetVersion changes shared static state that every IsCompatible call below reads.
        ClientVersion.SetVersion("4.2.0");

        Assert.True(ClientVersion.IsCompatible("[4.0.0,5.0.0-a)"));
        Assert.False(ClientVersion.IsCompatible("[4.3.0,5.0.0-a)"));
        // A string that isn't a range counts as incompatible, while a null range counts as
        // compatible.
        Assert.False(ClientVersion.IsCompatible("not a range"));
        Assert.True(ClientVersion.IsCompatible(null));
        Assert.Equal(0, ClientVersion.SemanticVersion.CompareTo(SemanticVersion.Parse("4.2.0")));
    }

    [Fact]
    public void Versions_parse_into_this_namespace_and_compare_by_precedence()
    {
        Assert.True(NuGetVersion.TryParse("1.2.0-pre.1", out var pre) && pre.IsPrerelease);
        // A release outranks its prerelease of the same numbers.
        Assert.True(NuGetVersion.Parse("1.2.0") > pre);
        Assert.False(VersionRange.TryParse("[2.0", out _));
        // Default is the zero value of the enum.
        Assert.Equal(VersionComparison.Default, default(VersionComparison));
    }
}
