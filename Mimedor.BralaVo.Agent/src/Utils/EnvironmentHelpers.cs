/*
 * Works out how to launch a helper host process. In a deployed layout it starts the host from the
 * agent's own folder; while debugging it runs dotnet from a sibling project's build output.
 */
using System;
using System.Reflection;
using Mimedor.BralaVo.CrossPlatform.IO;

namespace Mimedor.BralaVo.Agent.Utils
{
    public static class EnvironmentHelpers
    {
        public record ProcessStartInfo(string FilePath, string WorkingDirectory, string[] Arguments);

        public static ProcessStartInfo GetModuleTasksHostStartInfo()
        {
            return GetProcessStartInfo("Mimedor.ModuleTasks.Host");
        }

        public static ProcessStartInfo GetSoftwareFactoryHostStartInfo()
        {
            return GetProcessStartInfo("Mimedor.SoftwareFactory.Host");
        }

        private static ProcessStartInfo GetProcessStartInfo(string hostAssemblyName)
        {
            var appFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location)!;
            var pathSegments = appFolder.Split('/');
            // Debug layout means the folder ends in bin/Debug/x; a path without '/' separators
            // gives fewer than three segments and counts as production.
            var isProductionMode = pathSegments.Length < 3 ||
                                   pathSegments[^3] != "bin" ||
                                   pathSegments[^2] != "Debug";

            // Example: from /src/Agent/bin/Debug/x, the relative part climbs four levels to /src
            // and lands in /src/Mimedor.ModuleTasks.Host/bin/Debug/x.
            var hostFolder = isProductionMode ? appFolder : Path.GetFullPath(Path.Join(appFolder, $"/../../../../{hostAssemblyName}/{pathSegments[^3]}/{pathSegments[^2]}/{pathSegments[^1]}"));
            var filePath = isProductionMode ? Path.Join(hostFolder, hostAssemblyName) : "dotnet";
            var arguments = isProductionMode ? Array.Empty<string>() : [$"{hostAssemblyName}.dll"];
            return new ProcessStartInfo(filePath, hostFolder, arguments);
        }

        public static class CommandLineSwitches
        {
            public static readonly string IpcSecret = "--mimedor-ipc-secret";
            public static readonly string ClientVersion = "--client-version";
        }
    }
}
