/*
 * Full description of one template version, as returned by GetApplicationTemplateDetailsAsync:
 * identity, kind, images, long text, an embedded file as bytes and two optional flags. Create
 * copies every argument to its property by name.
 */
using System.Collections.Generic;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Domain;

namespace Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.ApplicationTemplates.GetApplicationTemplateDetails;

public class ApplicationTemplateDetailsDto
{
    public ApplicationTemplateDetailsDto()
    {
        Identifier = null!;
        Version = null!;
        DisplayName = null!;
        // AdditionalImageUrls starts null, not empty. The other strings and the byte array are
        // also null until set.
        AdditionalImageUrls = null!;
    }

    public TemplateType Type { get; set; }
    public string Identifier { get; set; }
    public string Version { get; set; }
    public string IconUrl { get; set; }
    public string DisplayName { get; set; }
    public string CoverImageUrl { get; set; }
    public List<string> AdditionalImageUrls { get; set; }
    public string LongDescription { get; set; }
    /// <summary>
    /// FullIatFile holds raw bytes in memory. Create stores the caller's array reference, so later
    /// edits to that array show here.
    /// </summary>
    public byte[] FullIatFile { get; set; }
    /// <summary>
    /// The two flags are nullable bools, so null, false and true are three distinct states.
    /// </summary>
    public bool? IncludesSourceCode { get; set; }
    public bool? AllowRenameApplication { get; set; }

    public static ApplicationTemplateDetailsDto Create(
        TemplateType type,
        string identifier,
        string version,
        string iconUrl,
        string displayName,
        string coverImageUrl,
        List<string> additionalImageUrls,
        string longDescription,
        byte[] fullIatFile,
        bool? includesSourceCode,
        bool? allowRenameApplication)
    {
        return new ApplicationTemplateDetailsDto
        {
            Type = type,
            Identifier = identifier,
            Version = version,
            IconUrl = iconUrl,
            DisplayName = displayName,
            CoverImageUrl = coverImageUrl,
            AdditionalImageUrls = additionalImageUrls,
            LongDescription = longDescription,
            FullIatFile = fullIatFile,
            IncludesSourceCode = includesSourceCode,
            AllowRenameApplication = allowRenameApplication
        };
    }
}
