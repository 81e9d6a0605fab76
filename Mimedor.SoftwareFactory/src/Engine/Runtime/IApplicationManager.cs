/*
 * Merges the application, execution context, configuration provider and template, decorator and
 * output target registries into one runtime interface. It adds generation of all template outputs,
 * a call made once output target registration is complete, and an output target event emitter.
 */
using System.Collections.Generic;
using Mimedor.Engine;
using Mimedor.Registrations;

namespace Mimedor.SoftwareFactory.Engine.Runtime
{
    public interface IApplicationManager : IApplication,
        ISoftwareFactoryExecutionContext,
        IApplicationConfigurationProvider,
        ITemplateInstanceRegistry,
        IDecoratorRegistry,
        IApplicationTemplateInstanceRegistry,
        IOutputTargetRegistry
    {
        IEnumerable<ITemplateOutput> GenerateTemplateOutputs();
        void OnOutputTargetRegistrationComplete();
        IOutputTargetEventEmitter OutputTargetEventEmitter { get; }
    }
}
