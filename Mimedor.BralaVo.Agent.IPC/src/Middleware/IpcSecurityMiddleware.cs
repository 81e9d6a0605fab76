/*
 * Guards every request with an optional shared secret read from the command line. A request passes
 * if a Mimedor-IPC-Secret header value or a mimedorIpcSecret query value matches the secret,
 * ignoring case. Otherwise it gets 403 with the body "FORBIDDEN". Without a secret, all requests
 * pass.
 */
using System;
using System.Linq;
using System.Net;
using Mimedor.BralaVo.Agent.Utils;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace Mimedor.BralaVo.Agent.IPC.Middleware;

public static class IpcSecurityMiddleware
{
    /// <summary>
    /// Process-wide, stored lowercased, set only by ConfigureIpcSecurity.
    /// </summary>
    private static string? _secret;
    
    public static IWebHostBuilder ConfigureIpcSecurity(this IWebHostBuilder hostBuilder, string[] args)
    {
        var indexOf = Array.IndexOf(args, EnvironmentHelpers.CommandLineSwitches.IpcSecret);

        // Same bound as the version switch: a value must follow the switch in args.
        if (indexOf >= 0 && args.Length - 2 >= indexOf)
        {
            _secret = args[indexOf + 1].ToLowerInvariant();
        }

        return hostBuilder;
    }

    public static IApplicationBuilder UseIpcSecretSecurity(this IApplicationBuilder app)
    {
        app.Use(async (context, next) =>
        {
            // An unset or whitespace secret turns the check off.
            if (string.IsNullOrWhiteSpace(_secret))
            {
                await next();
                return;
            }

            // The header is checked before the query string; any one matching value among several
            // is enough.
            if (context.Request.Headers.TryGetValue("Mimedor-IPC-Secret", out var secretH))
            {
                if (secretH.Any(x => x!.Equals(_secret, StringComparison.OrdinalIgnoreCase)))
                {
                    await next();
                    return;
                }
            }

            if (context.Request.Query.TryGetValue("mimedorIpcSecret", out var secretQ))
            {
                if (secretQ.Any(x => x!.Equals(_secret, StringComparison.OrdinalIgnoreCase)))
                {
                    await next();
                    return;
                }
            }

            context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
            // Forbidden.ToString() gives "Forbidden", written here as "FORBIDDEN".
            await context.Response.WriteAsync(HttpStatusCode.Forbidden.ToString().ToUpperInvariant());
        });
        return app;
    }
}
