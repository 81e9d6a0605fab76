/*
 * Serializable pairing of the current application and solution, reusing ApplicationDTO and
 * SolutionDTO from their service contracts.
 */
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Contracts.ApplicationService;
using Mimedor.BralaVo.Agent.Contracts.SolutionService;

namespace Mimedor.BralaVo.Agent.Contracts.UserSettingsService;

[DataContract]
public class CurrentContextDTO
{
    public CurrentContextDTO()
    {
        Application = null!;
        Solution = null!;
    }

    /// <summary>
    /// Create stores the references it is given without copying, so later changes to either object
    /// show through this context.
    /// </summary>
    public static CurrentContextDTO Create(ApplicationDTO application, SolutionDTO solution)
    {
        return new CurrentContextDTO
        {
            Application = application,
            Solution = solution
        };
    }

    [DataMember]
    public ApplicationDTO Application { get; set; }

    [DataMember]
    public SolutionDTO Solution { get; set; }
}
