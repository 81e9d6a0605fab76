/*
 * Finds the Rider executable to launch, once per process, the first time RiderHelper is used. The
 * static constructor asks JetBrains' RiderPathLocator for every installed Rider. It passes an
 * adapter that sends the locator's JSON parsing to System.Text.Json and its messages to Mimedor
 * logging. The install with the highest build number, as ranked by RiderVersion, sets FilePath.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Mimedor.Utils;
using JetBrains.Rider.PathLocator;
using Logging = Mimedor.Utils.Logging;

namespace Mimedor.BralaVo.IdeIntegration.Rider;

public class RiderHelper
{
    static RiderHelper()
    {
        var locator = new RiderPathLocator(new RiderLocatorEnvironment());
        var riderInfos = locator.GetAllRiderPaths();
        // With no install found, FilePath stays null.
        if (riderInfos.Length == 0)
        {
            return;
        }

        // Builds are ranked by their first three dotted numbers, so "233.11799.241" beats
        // "232.9921.47" on the first number alone.
        var riderInfo = riderInfos.MaxBy(x => new RiderVersion(x.BuildNumber));

        FilePath = riderInfo.Path;
        if (OperatingSystem.IsMacOS())
        {
            // On macOS the located path is treated as an app bundle, and the executable inside it
            // is appended.
            FilePath = Path.Combine(FilePath, "Contents", "MacOS", "rider");
        }
    }

    public static string FilePath { get; }

    private record RiderVersion : IComparable<RiderVersion>
    {
        public RiderVersion(string version)
        {
            // A missing or non-numeric part counts as 0, and parts past the third are ignored, so
            // "233.SNAPSHOT" becomes 233.0.0.
            var parts = version.Split(".");
            Major = parts.Length >= 1 && int.TryParse(parts[0], out var major) ? major : 0;
            Minor = parts.Length >= 2 && int.TryParse(parts[1], out var minor) ? minor : 0;
            Patch = parts.Length >= 3 && int.TryParse(parts[2], out var patch) ? patch : 0;
        }

        public int Major { get; }

        public int Minor { get; }

        public int Patch { get; }

        public int CompareTo(RiderVersion? other)
        {
            if (ReferenceEquals(this, other)) return 0;
            // A null version ranks below any instance.
            if (other is null) return 1;

            var majorComparison = Major.CompareTo(other.Major);
            if (majorComparison != 0) return majorComparison;

            var minorComparison = Minor.CompareTo(other.Minor);
            if (minorComparison != 0) return minorComparison;

            return Patch.CompareTo(other.Patch);
        }
    }

    private class RiderLocatorEnvironment : IRiderLocatorEnvironment
    {
        public T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json);
        }

        public void Info(string message, Exception e = null)
        {
            // A null exception concatenates as an empty string, which leaves the message with a
            // trailing newline.
            Logging.Log.Info(message + Environment.NewLine + e);
        }

        public void Warn(string message, Exception e = null)
        {
            Logging.Log.Warning(message + Environment.NewLine + e);
        }

        public void Error(string message, Exception e = null)
        {
            Logging.Log.Failure(message + Environment.NewLine + e);
        }

        public void Verbose(string message, Exception e = null)
        {
            Logging.Log.Debug(message + Environment.NewLine + e);
        }

        public OS CurrentOS
        {
            get
            {
                if (OperatingSystem.IsLinux()) return OS.Linux;
                if (OperatingSystem.IsWindows()) return OS.Windows;
                if (OperatingSystem.IsMacOS()) return OS.MacOSX;
                return OS.Other;
            }
        }
    }
}
