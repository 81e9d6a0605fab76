/*
 * A schema migration step that returns nothing, so it must edit the given XDocument in place.
 */
using System.Xml.Linq;

namespace Mimedor.BralaVo.Agent.Persistence.Serialization;

public interface IXmlFileMigration
{
    void UpdateSchema(XDocument doc);
}
