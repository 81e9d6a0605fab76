/*
 * Applies solution-folder assignments from a DTO to the applications of the current solution, then
 * saves the solution once.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.ApplicationService;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.Implementation.SolutionServiceHandlers
{
    public class UpdateSolutionFoldersSCH
    {
        private readonly ISolutionContext _solutionContext;

        public UpdateSolutionFoldersSCH(ISolutionContext solutionContext)
        {
            _solutionContext = solutionContext;
        }

        public async Task Handle(SolutionFoldersDTO solutionFolders, CancellationToken cancellationToken = default)
        {
            // Makes one update call per listed application. An empty list performs no updates but
            // still saves.
            foreach (var app in solutionFolders.Applications)
            {
                _solutionContext.Solution.UpdateApplicationSolutionFolder(app.Id, app.SolutionFolder);
            }

            // Saving after the loop writes all folder changes in one write instead of one save per
            // application.
            _solutionContext.Solution.Save();
        }
    }
}
