/*
 * Payload for the analytics create-application call, holding an application identifier and name,
 * built directly or through Create.
 */
using System;

namespace Mimedor.BralaVo.Packaging.Application.Contracts.ArchitectServer.DTOs.Analytics;

public class ApplicationCreateDto
{
    public ApplicationCreateDto()
    {
        // Name is null until assigned; null! only quiets the nullable check.
        Name = null!;
    }

    public Guid ApplicationId { get; set; }
    public string Name { get; set; }

    public static ApplicationCreateDto Create(
        Guid applicationId,
        string name)
    {
        return new ApplicationCreateDto
        {
            ApplicationId = applicationId,
            Name = name
        };
    }
}
