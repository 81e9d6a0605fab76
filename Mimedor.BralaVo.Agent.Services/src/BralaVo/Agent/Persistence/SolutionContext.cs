/*
 * Supplies the current solution and application for a request from two request headers: one holds
 * the solution file path and the other the application id. Each record is loaded on demand and
 * kept in a field. It is reloaded only when the header value differs from the cached record, so
 * one instance can serve changing headers. InSolutionContext and InApplicationContext report
 * whether those headers are present and usable.
 */
using System;
using System.IO;
using System.Linq;
using Mimedor.BralaVo.Agent.Persistence.Api;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.CrossCutting;
using Mimedor.BralaVo.CrossPlatform.IO;
using static System.Environment;

namespace Mimedor.BralaVo.Agent.Persistence;

public class SolutionContext : SolutionContextBase
{
    private readonly ISolutionPersistenceManager _solutionPersistenceManager;
    private SolutionPersistable _solution;
    private ApplicationPersistable _application;

    public SolutionContext(ISolutionPersistenceManager solutionPersistenceManager)
    {
        _solutionPersistenceManager = solutionPersistenceManager;
    }

    public override SolutionPersistable Solution
    {
        get
        {
            if (!OperationContext.Headers.TryGetValue(Headers.SolutionPathHeader, out var solutionPathHeaderValue) ||
                string.IsNullOrWhiteSpace(solutionPathHeaderValue))
            {
                throw new InvalidOperationException($"The {Headers.SolutionPathHeader} header is not set.");
            }

            if (!FileSystem.Exists(solutionPathHeaderValue))
            {
                throw new FileNotFoundException("File from header not found", solutionPathHeaderValue);
            }

            // The path is normalized to forward slashes after the existence check, so it compares
            // equal to the AbsolutePath stored on a loaded solution.
            solutionPathHeaderValue = solutionPathHeaderValue.EnsureUsesForwardSlashPathSeparator(false);

            if (_solution == null ||
                _solution.AbsolutePath != solutionPathHeaderValue)
            {
                _solution = _solutionPersistenceManager.Load(solutionPathHeaderValue);
            }

            // A freshly loaded solution must report the same path as the header; otherwise this
            // throws with both values shown.
            if (_solution.AbsolutePath != solutionPathHeaderValue)
            {
                throw new InvalidOperationException($"Paths do not match{NewLine}Header value: {solutionPathHeaderValue}{NewLine}Solution value: {_solution.AbsolutePath}");
            }

            return _solution;
        }
    }

    public override ApplicationPersistable Application
    {
        get
        {
            if (!OperationContext.Headers.TryGetValue(Headers.ApplicationIdHeader, out var applicationIdHeaderValue) ||
                string.IsNullOrWhiteSpace(applicationIdHeaderValue))
            {
                throw new InvalidOperationException($"The {Headers.ApplicationIdHeader} header is not set.");
            }

            // The application is reloaded when none is cached or when the header id differs from
            // the cached one.
            if (_application?.Id != applicationIdHeaderValue)
            {
                _application = GetApplication(applicationIdHeaderValue);
            }

            return _application;
        }
    }

    public override bool InSolutionContext()
    {
        return OperationContext.Headers.TryGetValue(Headers.SolutionPathHeader, out var solutionPathHeaderValue) &&
               !string.IsNullOrWhiteSpace(solutionPathHeaderValue);
    }

    public override bool InApplicationContext()
    {
        if (!InSolutionContext())
        {
            return false;
        }
        // The id must also appear among the solution's application references. Reading them goes
        // through Solution, which can throw if the path header names a missing file.
        return OperationContext.Headers.TryGetValue(Headers.ApplicationIdHeader, out var applicationIdHeaderValue) &&
               !string.IsNullOrWhiteSpace(applicationIdHeaderValue) &&
               Solution.ApplicationReferences.Any(x => x.Id == applicationIdHeaderValue);
    }

    public static class Headers
    {
        public const string SolutionPathHeader = "X-Mimedor-Architect-Solution-Path";
        public const string ApplicationIdHeader = "X-Mimedor-Architect-Application-Id";
    }
}
