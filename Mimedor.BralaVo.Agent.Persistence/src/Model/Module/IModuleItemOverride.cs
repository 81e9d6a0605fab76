/*
 * Pairs an item Id with a mutable list of OverrideValue entries.
 */
using System.Collections.Generic;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module
{
    public interface IModuleItemOverride
    {
        string Id { get; }
        List<OverrideValue> Overrides { get; }
    }
}
