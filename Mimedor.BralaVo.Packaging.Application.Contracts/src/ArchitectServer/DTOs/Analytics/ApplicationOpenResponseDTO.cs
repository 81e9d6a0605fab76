/*
 * Result returned by the analytics open-application call: whether access is granted and an
 * optional limit.
 */
namespace Mimedor.BralaVo.Packaging.Application.Contracts.ArchitectServer.DTOs.Analytics;

public class ApplicationOpenResponseDto
{
    public ApplicationOpenResponseDto()
    {
    }

    public bool HasAccess { get; set; }
    /// <summary>
    /// A null limit means no value was supplied, which is distinct from a limit of zero.
    /// </summary>
    public int? LocLimit { get; set; }

    public static ApplicationOpenResponseDto Create(
        bool hasAccess,
        int? locLimit)
    {
        return new ApplicationOpenResponseDto
        {
            HasAccess = hasAccess,
            LocLimit = locLimit
        };
    }
}
