/*
 * Checks how SolutionContext resolves the current solution and application from the headers of the
 * current operation. With sets the operation context through a static call and then builds a new
 * SolutionContext. The tests check the error for a missing header, an unknown id and a missing
 * file, as well as the fallback when the id is unknown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.CrossCutting;
using Xunit;
using Headers = Mimedor.BralaVo.Agent.Persistence.SolutionContext.Headers;

namespace Mimedor.Services.Tests;

/// <summary>
/// The collection stops these tests from running in parallel with other tests in it, because they
/// set the operation context through a static call.
/// </summary>
[Collection(nameof(OperationContext))]
public class SolutionContextTests
{
    private class Context(Dictionary<string, string> headers) : IOperationContext
    {
        public IReadOnlyDictionary<string, string> Headers => headers;
    }

    private static SolutionContext With(Dictionary<string, string> headers)
    {
        // The headers are set before the context is built, so the new SolutionContext sees these
        // headers.
        OperationContext.Set(new Context(headers));
        return new SolutionContext(new SolutionPersistenceManager());
    }

    [Fact]
    public void Solution_and_application_come_from_the_operation_headers()
    {
        var (solution, application) = TestSolution.Create();

        var context = With(new() { [Headers.SolutionPathHeader] = solution.AbsolutePath, [Headers.ApplicationIdHeader] = application.Id });

        Assert.Equal(solution.Id, context.Solution.Id);
        Assert.Equal(application.Name, context.Application.Name);
        // Both headers resolve, so the current context id is the application's id.
        Assert.True(context.InApplicationContext());
        Assert.Equal(application.Id, context.GetCurrentContextId());
    }

    [Fact]
    public void Missing_or_unknown_headers_fail_as_the_context_says()
    {
        var (solution, _) = TestSolution.Create();

        var none = With(new());
        // With no headers there is no context id at all.
        Assert.False(none.InSolutionContext());
        Assert.Null(none.GetCurrentContextId());
        // The error message names the header that is missing.
        Assert.Contains(Headers.SolutionPathHeader, Assert.Throws<InvalidOperationException>(() => none.Solution).Message);
        Assert.Contains(Headers.ApplicationIdHeader, Assert.Throws<InvalidOperationException>(() => none.Application).Message);

        var unknownApplication = With(new() { [Headers.SolutionPathHeader] = solution.AbsolutePath, [Headers.ApplicationIdHeader] = "unknown" });
        Assert.False(unknownApplication.InApplicationContext());
        // An unknown application id falls back to the solution's id, and only reading Application
        // throws.
        Assert.Equal(solution.Id, unknownApplication.GetCurrentContextId());
        Assert.Contains("[unknown] could not be found", Assert.Throws<Exception>(() => unknownApplication.Application).Message);

        var missingFile = With(new() { [Headers.SolutionPathHeader] = Path.Combine(solution.DirectoryPath, "gone.isln") });
        // A path to a file that does not exist gives FileNotFoundException, not the missing-header
        // error.
        Assert.Throws<FileNotFoundException>(() => missingFile.Solution);
    }
}
