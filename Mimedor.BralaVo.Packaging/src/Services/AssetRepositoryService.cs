/*
 * Loads and saves the ordered list of asset repositories. The list is merged from a global
 * app-data file and optional mimedor.repositories.config files in the solution and application
 * directories. GetRepositories inserts solution entries into the global list by their Order, then
 * inserts application entries into that result, and ends with exactly one built-in repository.
 * UpdateRepositories splits a list in that merged order by Context. It writes Order values so that
 * a later GetRepositories call rebuilds the same sequence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.CrossPlatform.IO;
using Exception = System.Exception;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;

namespace Mimedor.BralaVo.Packaging.Services;

public class AssetRepositoryService(ISolutionContext solutionContext) : IAssetRepositoryService
{
    public IList<IAssetRepository> GetRepositories()
    {
        var result = new List<IAssetRepository>(
            AssetRepositoriesPersistable.LoadFromAppData()
                .Entries.Select(x =>
                    AssetRepository.Create(x, RepositoryContext.Global)));

        if (solutionContext.InSolutionContext() &&
            File.Exists(Path.Combine(solutionContext.Solution.Directory, "mimedor.repositories.config")))
        {
            foreach (var repo in AssetRepositoriesPersistable.Load(
                             Path.Combine(solutionContext.Solution.Directory, "mimedor.repositories.config"))
                         .Entries.OrderBy(x => x.Order))
            {
                // Entries are inserted in ascending Order, clamped to the list length. With a
                // global list [A, B], Order 1 gives [A, S, B], Order 9 appends, and a missing
                // Order puts the entry first.
                result.Insert(Math.Min(result.Count, repo.Order ?? 0),
                    AssetRepository.Create(repo, RepositoryContext.Solution,
                        rootDirectory: solutionContext.Solution.DirectoryPath));
            }
        }

        if (solutionContext.InApplicationContext() &&
            !solutionContext.Application.FileNotFound &&
            File.Exists(Path.Combine(
                        solutionContext.Application.DirectoryPath, "mimedor.repositories.config")))
        {
            foreach (var repo in AssetRepositoriesPersistable.Load(
                             Path.Combine(
                                 solutionContext.Application.DirectoryPath, "mimedor.repositories.config"))
                         .Entries.OrderBy(x => x.Order))
            {
                // Application entries go in after the solution ones, so their Order counts
                // positions in the already merged list.
                result.Insert(Math.Min(result.Count, repo.Order ?? 0),
                    AssetRepository.Create(repo, RepositoryContext.Application,
                        rootDirectory: solutionContext.Application.DirectoryPath));
            }
        }

        // The first entry marked IsBuiltIn is replaced by a fresh built-in repository at the same
        // position; if there is none, one is added at the front. The filter below then drops every
        // other IsBuiltIn entry by reference comparison, so one remains.
        var foundBuiltInIndex = result.FindIndex(x => x.IsBuiltIn);
        var builtInRepo = AssetRepository.GetBuiltIn();
        if (foundBuiltInIndex >= 0)
        {
            result[foundBuiltInIndex] = builtInRepo;
        }
        else
        {
            result.Insert(0, builtInRepo);
        }
        return result
            .Where(x => !x.IsBuiltIn || x == builtInRepo)
            .ToList();
    }

    public void UpdateRepositories(IList<AssetRepositoryEntry> repositories)
    {
        // Two entries with the same Address, ignoring case, in the same Context make the update
        // throw before any file is written.
        var duplicate = repositories.FirstOrDefault(x => repositories.Count(y =>
            string.Equals(y.Address, x.Address, StringComparison.InvariantCultureIgnoreCase) &&
            y.Context.Equals(x.Context)) > 1);
        if (duplicate != null)
        {
            throw new Exception($"Address '{duplicate.Address}' is used more than once.");
        }

        if (solutionContext.InApplicationContext())
        {
            var file = AssetRepositoriesPersistable.LoadOrCreate(
                Path.Combine(solutionContext.Application.DirectoryPath, "mimedor.repositories.config"));

            // When no entries of this context remain, the config file is deleted rather than saved
            // empty.
            if (repositories.All(x => x.Context != RepositoryContext.Application))
            {
                file.Delete();
            }
            else
            {
                // Application entries store their index in the full list, matching the last
                // insertion pass in GetRepositories.
                file.Entries = repositories
                    .Where(x => x.Context == RepositoryContext.Application)
                    .Select(x => new AssetRepositoryEntry
                    {
                        Address = x.Address,
                        Name = x.Name,
                        IsBuiltIn = x.IsBuiltIn,
                        Order = repositories.IndexOf(x)
                    })
                    .ToArray();
                file.Save();
            }
        }

        if (solutionContext.InSolutionContext())
        {
            var file = AssetRepositoriesPersistable.LoadOrCreate(
                Path.Combine(solutionContext.Solution.Directory, "mimedor.repositories.config"));

            if (repositories.All(x => x.Context != RepositoryContext.Solution))
            {
                file.Delete();
            }
            else
            {
                // Solution entries store their index among Global and Solution entries only,
                // because GetRepositories inserts them before any application entry. For example,
                // [G1, S1, A1, G2] saves S1 at 1 and A1 at 2. Reloading gives [G1, G2], then [G1,
                // S1, G2], then [G1, S1, A1, G2].
                file.Entries = repositories
                    .Where(x => x.Context == RepositoryContext.Solution)
                    .Select(x => new AssetRepositoryEntry
                    {
                        Address = x.Address,
                        Name = x.Name,
                        IsBuiltIn = x.IsBuiltIn,
                        Order = repositories
                            .Where(a => a.Context is RepositoryContext.Global or RepositoryContext.Solution)
                            .ToList()
                            .IndexOf(x)
                    })
                    .ToArray();
                file.Save();
            }
        }

        // The global file is always rewritten and stores no Order, because its entry order alone
        // forms the base list.
        var globalFile = AssetRepositoriesPersistable.LoadFromAppData();
        globalFile.Entries = repositories
            .Where(x => x.Context == RepositoryContext.Global)
            .Select(x => new AssetRepositoryEntry
            {
                Address = x.Address,
                Name = x.Name,
                IsBuiltIn = x.IsBuiltIn
            })
            .ToArray();
        globalFile.Save();
    }
}
