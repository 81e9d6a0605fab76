namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// What a context menu option does; it follows from the option's class and is not stored.
/// </summary>
public enum ContextMenuOptionType
{
    Default,
    ElementCreation,
    AssociationCreation,
    StereotypeCreation,
    Mapping,
    RunScript
}
