/*
 * Lists installed Visual Studio instances on Windows. It runs the vswhere.exe that sits beside the
 * executing assembly with prerelease and JSON output, captures its standard output, and maps each
 * JSON entry to a VisualStudioVersion. On other platforms, or when running or parsing fails, it
 * returns an empty array, and the failure's exception is logged at debug level.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using CliWrap;
using Mimedor.Utils.Logging;

namespace Mimedor.BralaVo.IdeIntegration.Vs;

public static class VisualStudioHelper
{
    public static async Task<VisualStudioVersion[]> GetVersions()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return [];
        }

        try
        {
            var output = new StringBuilder();
            await Cli.Wrap(Path.Join(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                     "vswhere.exe"))
                     .WithArguments(["-prerelease", "-format", "json"])
                     .WithStandardOutputPipe(PipeTarget.ToStringBuilder(output))
                     .ExecuteAsync();
            // A JSON null gives an empty array. The pre-release flag arrives as a string and
            // counts as true only when it equals "True" ignoring case, so "true" maps to true
            // while "1" or a missing value maps to false.
            return (JsonSerializer.Deserialize<VisualStudioInstance[]>(output.ToString()) ?? [])
                .Select(x => new VisualStudioVersion(
                            x.ProductPath,
                            x.DisplayName,
                            x.Catalog.ProductMilestone,
                            string.Equals(x.Catalog.ProductMilestoneIsPreRelease, true.ToString(), StringComparison.OrdinalIgnoreCase),
                            x.Catalog.ProductSemanticVersion))
                .ToArray();
        }
        catch (Exception ex)
        {
            Log.Debug($"Could not retrieve list Visual Studio installations, the following exception occurred:{Environment.NewLine}{Environment.NewLine}{ex}");
            return [];
        }
    }

    /// <summary>
    /// Only the vswhere fields read above are mapped; the deserializer ignores other properties in
    /// the output.
    /// </summary>
    private class VisualStudioInstance
    {
        [JsonPropertyName("productPath")]
        public string ProductPath { get; set; } = null!;

        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; } = null!;

        [JsonPropertyName("catalog")]
        public Catalog Catalog { get; set; } = null!;
    }

    private class Catalog
    {
        [JsonPropertyName("productMilestone")]
        public string ProductMilestone { get; set; } = null!;

        [JsonPropertyName("productMilestoneIsPreRelease")]
        public string ProductMilestoneIsPreRelease { get; set; } = null!;

        [JsonPropertyName("productSemanticVersion")]
        public string ProductSemanticVersion { get; set; } = null!;
    }
}
