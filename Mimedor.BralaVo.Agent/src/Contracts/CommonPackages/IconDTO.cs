/*
 * Describes an icon as an IconType value plus a Source string, both serialized as data members,
 * and Create assigns them without checking Source against the type.
 */
namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages;

using System.Runtime.Serialization;
using Mimedor.BralaVo.Common.Types;

[DataContract]
public class IconDTO
{
    public static IconDTO Create(IconType type, string source)
    {
        return new IconDTO
        {
            Type = type,
            Source = source
        };
    }

    [DataMember]
    public IconType Type { get; set; }

    [DataMember]
    public string Source { get; set; }
}
