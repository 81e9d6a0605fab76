using System;
using System.IO;

namespace Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Modules;

/// <summary>
/// Upload request for a module package. Stream starts null, and this type does not own, rewind or
/// dispose the stream it carries.
/// </summary>
public class UploadModuleCommand
{
    public UploadModuleCommand()
    {
        Stream = null!;
    }
    /// <summary>
    /// Unlike Stream, ApiKey is not initialised in the constructor, so it can stay null if only the
    /// setters are used.
    /// </summary>
    public string ApiKey { get; set; }
    public bool Force { get; set; }
    /// <summary>
    /// A null OrganizationId is a valid value and differs from Guid.Empty.
    /// </summary>
    public Guid? OrganizationId { get; set; }
    public bool Unlisted { get; set; }
    public Stream Stream { get; set; }

    public static UploadModuleCommand Create(
        string apiKey,
        bool force,
        Guid? organizationId,
        bool unlisted,
        Stream stream)
    {
        return new UploadModuleCommand
        {
            ApiKey = apiKey,
            Force = force,
            OrganizationId = organizationId,
            Unlisted = unlisted,
            Stream = stream
        };
    }
}
