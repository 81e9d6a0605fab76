/*
 * Adds to the output target manager the ids of the output targets that a container references,
 * read from its container configuration.
 */
using System.Collections.Generic;
using Mimedor.Configuration;

namespace Mimedor.SoftwareFactory.Engine.Runtime
{
    public class OutputTargetContainerManager : OutputTargetManager, IOutputTargetContainerManager
    {
        public OutputTargetContainerManager(
            IOutputTargetContainerConfig config,
            IApplicationManager application) : base(config, application)
        {
        }

        /// <summary>
        /// The cast holds because the constructor accepts only a container config, which the base
        /// constructor stores as Config.
        /// </summary>
        public new IOutputTargetContainerConfig Config => (IOutputTargetContainerConfig)base.Config;

        public IEnumerable<string> ReferencedOutputTargetIds => Config.ReferencedOutputTargetIds;
    }
}
