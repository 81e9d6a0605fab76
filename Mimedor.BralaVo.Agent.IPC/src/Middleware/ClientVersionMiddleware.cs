/*
 * Sets the process-wide client version. It comes from a command-line switch while the host is
 * built or, if still unset, from a request's clientVersion query value.
 */
using System;
using Mimedor.BralaVo.Agent.Utils;
using Mimedor.BralaVo.Common;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;

namespace Mimedor.BralaVo.Agent.IPC.Middleware;

public static class ClientVersionMiddleware
{
    public static IWebHostBuilder ConfigureVersion(this IWebHostBuilder hostBuilder, string[] args)
    {
        var indexOf = Array.IndexOf(args, EnvironmentHelpers.CommandLineSwitches.ClientVersion);

        // Requires a value after the switch. With 3 args and the switch at index 1, 3-2=1>=1 holds
        // and args[2] is used; with the switch at index 2 the check fails.
        if (indexOf >= 0 && args.Length - 2 >= indexOf)
        {
            ClientVersion.SetVersion(args[indexOf + 1].ToLowerInvariant());
        }

        return hostBuilder;
    }

    public static IApplicationBuilder UseConfigureVersionMiddleware(this IApplicationBuilder app)
    {
        app.Use(async (context, next) =>
        {
            // Needs exactly one query value; unlike the command-line value, this one is not
            // lowercased.
            if (ClientVersion.Version == null && context.Request.Query.TryGetValue("clientVersion", out var clientVersion) && clientVersion.Count == 1)
            {
                ClientVersion.SetVersion(clientVersion[0]);
            }

            await next();
        });
        return app;
    }
}
