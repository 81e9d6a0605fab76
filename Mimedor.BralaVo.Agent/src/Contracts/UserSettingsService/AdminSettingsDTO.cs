/*
 * Serializable admin settings holding only an optional organization Guid; Create wraps it, and
 * null stays a valid value.
 */
using System;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.UserSettingsService;

[DataContract]
public class AdminSettingsDTO
{
    [DataMember]
    public Guid? OrganizationId { get; set; }
    
    public static AdminSettingsDTO Create(Guid? organizationId)
    {
        return new AdminSettingsDTO
        {
            OrganizationId = organizationId
        };
    }
}
