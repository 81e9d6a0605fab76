/*
 * Makes the string writer report UTF-8, so an XmlWriter over it declares utf-8 instead of utf-16.
 */
using System.IO;
using System.Text;

namespace Mimedor.BralaVo.Agent.Persistence.Serialization;

public class Utf8StringWriter : StringWriter
{
    public override Encoding Encoding => Encoding.UTF8;
}
