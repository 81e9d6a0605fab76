/*
 * Upload request for a template: a key, a force switch, an optional organization id and the
 * content stream passed to UploadApplicationTemplateAsync.
 */
using System;
using System.IO;

namespace Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.ApplicationTemplates;

public class UploadApplicationTemplateCommand
{
    public UploadApplicationTemplateCommand()
    {
        Stream = null!;
    }
    public string ApiKey { get; set; }
    public bool Force { get; set; }
    public Guid? OrganizationId { get; set; }
    /// <summary>
    /// The command stores the stream reference without opening, reading or disposing it.
    /// </summary>
    public Stream Stream { get; set; }

    public static UploadApplicationTemplateCommand Create(
        string apiKey,
        bool force,
        Guid? organizationId,
        Stream stream)
    {
        return new UploadApplicationTemplateCommand
        {
            ApiKey = apiKey,
            Force = force,
            OrganizationId = organizationId,
            Stream = stream
        };
    }
}
