// Stand-in for the JetBrains.Rider.PathLocator package (not served here): only the members
// RiderHelper calls. Looks for Rider in the usual install folders (Toolbox, /opt, /usr/local, /snap, Program
// Files, Applications) and on PATH, and reads each installation's build number from build.txt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JetBrains.Rider.PathLocator
{
    public enum OS
    {
        Other,
        Windows,
        MacOSX,
        Linux
    }

    public interface IRiderLocatorEnvironment
    {
        OS CurrentOS { get; }
        T FromJson<T>(string json);
        void Info(string message, Exception e = null);
        void Warn(string message, Exception e = null);
        void Error(string message, Exception e = null);
        void Verbose(string message, Exception e = null);
    }

    public struct RiderInfo
    {
        /// <summary>The launcher (rider.sh, rider64.exe) or, on macOS, the .app bundle.</summary>
        public string Path;
        public string BuildNumber;
    }

    public class RiderPathLocator
    {
        private readonly IRiderLocatorEnvironment _environment;

        public RiderPathLocator(IRiderLocatorEnvironment environment)
        {
            _environment = environment;
        }

        public RiderInfo[] GetAllRiderPaths()
        {
            try
            {
                var os = _environment.CurrentOS;
                var launcher = os == OS.Windows ? Path.Combine("bin", "rider64.exe") : Path.Combine("bin", "rider.sh");
                var homes = Roots(os).Where(Directory.Exists).SelectMany(x => FindHomes(x, launcher, os, 4));
                var onPath = (Environment.GetEnvironmentVariable("PATH") ?? "")
                    .Split(System.IO.Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
                    .Where(x => File.Exists(System.IO.Path.Combine(x, System.IO.Path.GetFileName(launcher))))
                    .Select(x => System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(x)));
                return homes.Concat(onPath)
                    .Distinct()
                    .Select(home => new RiderInfo
                    {
                        Path = os == OS.MacOSX ? home : System.IO.Path.Combine(home, launcher),
                        BuildNumber = ReadBuildNumber(os == OS.MacOSX ? System.IO.Path.Combine(home, "Contents", "Resources") : home)
                    })
                    .Where(x => x.BuildNumber != null)
                    .ToArray();
            }
            catch (Exception e)
            {
                _environment.Warn("Failed to locate Rider installations.", e);
                return [];
            }
        }

        private static IEnumerable<string> Roots(OS os)
        {
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return os switch
            {
                OS.Windows => [Path.Combine(local, "JetBrains", "Toolbox", "apps"), Path.Combine(local, "Programs"),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "JetBrains")],
                OS.MacOSX => ["/Applications", Path.Combine(home, "Applications"),
                    Path.Combine(home, "Library", "Application Support", "JetBrains", "Toolbox", "apps")],
                _ => [Path.Combine(home, ".local", "share", "JetBrains", "Toolbox", "apps"), "/opt", "/snap/rider", "/usr/local"]
            };
        }

        /// <summary>Folders under <paramref name="root"/> (to <paramref name="depth"/> levels) that hold a Rider launcher.</summary>
        private static IEnumerable<string> FindHomes(string root, string launcher, OS os, int depth)
        {
            IEnumerable<string> children;
            try
            {
                children = Directory.GetDirectories(root);
            }
            catch (Exception)
            {
                yield break;
            }

            foreach (var dir in children)
            {
                var name = Path.GetFileName(dir);
                if (os == OS.MacOSX
                        ? name.EndsWith(".app", StringComparison.OrdinalIgnoreCase) && File.Exists(Path.Combine(dir, "Contents", "MacOS", "rider"))
                        : File.Exists(Path.Combine(dir, launcher)))
                {
                    yield return dir;
                }
                else if (depth > 1 && !name.StartsWith("."))
                {
                    foreach (var found in FindHomes(dir, launcher, os, depth - 1))
                    {
                        yield return found;
                    }
                }
            }
        }

        /// <summary>build.txt holds e.g. "RD-243.21565.191"; the part after the product code is the build number.</summary>
        private static string ReadBuildNumber(string folder)
        {
            var file = Path.Combine(folder, "build.txt");
            if (!File.Exists(file))
            {
                return null;
            }

            var text = File.ReadAllText(file).Trim();
            return text.Substring(text.IndexOf('-') + 1);
        }
    }
}
