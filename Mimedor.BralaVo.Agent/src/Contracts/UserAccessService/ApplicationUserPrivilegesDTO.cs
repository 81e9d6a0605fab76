/*
 * Serializable per-application access record: an application Id, whether access is granted and an
 * optional LocLimit.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.UserAccessService;

[DataContract]
public class ApplicationUserPrivilegesDTO
{
    public ApplicationUserPrivilegesDTO()
    {
        ApplicationId = null!;
    }
    
    public static ApplicationUserPrivilegesDTO Create(string applicationId, bool hasAccess, int? locLimit)
    {
        return new ApplicationUserPrivilegesDTO
        {
            ApplicationId = applicationId,
            HasAccess = hasAccess,
            LocLimit = locLimit
        };
    }

    [DataMember]
    public string ApplicationId { get; set; }

    [DataMember]
    public bool HasAccess { get; set; }

    /// <summary>
    /// LocLimit is nullable, so null is kept distinct from 0 and consumers must handle both.
    /// </summary>
    [DataMember]
    public int? LocLimit { get; set; }
}
