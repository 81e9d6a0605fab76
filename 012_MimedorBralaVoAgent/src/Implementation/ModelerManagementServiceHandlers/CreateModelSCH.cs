namespace Mimedor.BralaVo.Agent.Implementation.ModelerManagementServiceHandlers;

/// <summary>
/// Has no members yet.
/// </summary>
public class CreateModelSCH
{
}
