/*
 * Runtime view of an output target, combining project and target and comparable for equality with
 * either interface. It exposes the application name and config, accepts template instance
 * registrations and finds roles by name.
 */
using System;
using EditorConfig.Core;
using Mimedor.Configuration;
using Mimedor.Engine;
using Mimedor.Templates;

namespace Mimedor.SoftwareFactory.Engine.Runtime
{
    public interface IOutputTargetManager : IProject, IOutputTarget, IEquatable<IOutputTarget>, IEquatable<IOutputTargetManager>
    {
        string ApplicationName { get; }
        IOutputTargetConfig Config { get; }

        void RegisterTemplateInstance(ITemplate templateInstance);
        IOutputTargetRole GetRole(string role);
    }
}
