/*
 * Serializable settings for opening code in an IDE: a preferred IdeType, a custom executable with
 * its arguments, and paths for Rider and IntelliJ.
 */
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Settings;

namespace Mimedor.BralaVo.Agent.Contracts.UserSettingsService;

[DataContract]
public class OpenInIdeSettingsDto
{
    /// <summary>
    /// The four strings start as null here until Create or an initializer sets them.
    /// </summary>
    public OpenInIdeSettingsDto()
    {
        OtherIdeExecutable = null!;
        OtherIdeArguments = null!;
        RiderPath = null!;
        IntelliJPath = null!;
    }
    
    public static OpenInIdeSettingsDto Create(IdeType preferredIde, string otherIdeExecutable, string otherIdeArguments, string riderPath, string intelliJPath)
    {
        return new OpenInIdeSettingsDto
        {
            PreferredIde = preferredIde,
            OtherIdeExecutable = otherIdeExecutable,
            OtherIdeArguments = otherIdeArguments,
            RiderPath = riderPath,
            IntelliJPath = intelliJPath
        };
    }

    /// <summary>
    /// PreferredIde uses the IdeType enum from the persistence model, so changes to that enum's
    /// members change what this contract can carry.
    /// </summary>
    [DataMember]
    public IdeType PreferredIde { get; set; }
    
    [DataMember]
    public string OtherIdeExecutable { get; set; }
    
    [DataMember]
    public string OtherIdeArguments { get; set; }
    
    [DataMember]
    public string RiderPath { get; set; }
    
    [DataMember]
    public string IntelliJPath { get; set; }
}
