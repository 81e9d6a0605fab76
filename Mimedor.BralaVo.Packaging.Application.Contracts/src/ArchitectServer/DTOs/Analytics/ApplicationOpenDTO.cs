/*
 * Payload for the analytics open-application call, holding the same identifier and name pair as
 * the create payload.
 */
using System;

namespace Mimedor.BralaVo.Packaging.Application.Contracts.ArchitectServer.DTOs.Analytics;

public class ApplicationOpenDto
{
    public ApplicationOpenDto()
    {
        // Name stays null after this constructor until a caller or Create assigns it.
        Name = null!;
    }

    public Guid ApplicationId { get; set; }
    public string Name { get; set; }

    public static ApplicationOpenDto Create(
        Guid applicationId,
        string name)
    {
        return new ApplicationOpenDto
        {
            ApplicationId = applicationId,
            Name = name
        };
    }
}
