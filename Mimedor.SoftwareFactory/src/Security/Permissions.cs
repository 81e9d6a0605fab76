/*
 * Names the permission strings used by the factory, with All listing each of the four.
 */
using System.Collections.Generic;

namespace Mimedor.SoftwareFactory.Security
{
    public static class Permissions
    {
        public const string CanApplySoftwareFactoryChanges = "canApplySoftwareFactoryChanges";
        public const string CanRunSoftwareFactory = "canRunSoftwareFactory";
        public const string CanSaveInDesigners = "canSaveInDesigners";
        public const string CanUseSupport = "canUseSupport";

        /// <summary>
        /// A new constant must also be added here to appear in All.
        /// </summary>
        public static IReadOnlyCollection<string> All = new[]
        {
            CanApplySoftwareFactoryChanges,
            CanRunSoftwareFactory,
            CanSaveInDesigners,
            CanUseSupport,
        };
    }
}
