using Mimedor.Engine;

namespace Mimedor.Plugins.FactoryExtensions;

/// <summary>
/// A factory extension called at each named step of the run ("Start", "BeforeTemplateExecution",
/// "AfterCommitChanges", ...).
/// </summary>
public interface IExecutionLifeCycle
{
    void OnStep(IApplication application, string step);
}
