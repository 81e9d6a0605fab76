/*
 * Contract for package items that have an id and an enabled flag, and that return their
 * configurable values as a list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module
{
    public interface IConfigurablePackageItem
    {
        string Id { get;  }
        bool Enabled { get;  }
        List<ConfigurableValue> GetConfigurableValues();
    }
}
