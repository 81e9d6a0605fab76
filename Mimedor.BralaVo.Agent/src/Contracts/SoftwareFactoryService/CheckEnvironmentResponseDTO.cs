/*
 * Serializable answer to an environment check, carrying an application name and a flag for
 * unassigned roles.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.SoftwareFactoryService;

[DataContract]
public class CheckEnvironmentResponseDTO
{
    public CheckEnvironmentResponseDTO()
    {
        // Only the string needs an assignment here; HasUnassignedRoles already defaults to false.
        ApplicationName = null!;
    }
    
    public static CheckEnvironmentResponseDTO Create(string applicationName, bool hasUnassignedRoles)
    {
        return new CheckEnvironmentResponseDTO
        {
            ApplicationName = applicationName,
            HasUnassignedRoles = hasUnassignedRoles
        };
    }

    [DataMember]
    public string ApplicationName { get; set; }

    [DataMember]
    public bool HasUnassignedRoles { get; set; }
}
