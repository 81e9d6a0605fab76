/*
 * Lists the three kinds of module item: templates, decorators and factory extensions.
 */
namespace Mimedor.BralaVo.Agent.Persistence.Model.Module
{
    public enum ModuleItemType
    {
        Template,
        Decorator,
        FactoryExtension
    }
}
