/*
 * Kinds of template. The values start at 1, so a default 0 matches no member.
 */
namespace Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Domain;

public enum TemplateType
{
    ApplicationTemplate = 1,
    ModuleBuilding = 2,
    SampleSolution = 3
}
