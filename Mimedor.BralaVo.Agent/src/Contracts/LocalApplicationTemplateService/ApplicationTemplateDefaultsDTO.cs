/*
 * Carries the default settings an application template offers for a new application: a name, an
 * output location given as a relative path, and four switches for file and folder layout. Only the
 * [DataMember] properties take part in DataContract serialization.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService;

[DataContract]
public class ApplicationTemplateDefaultsDTO
{
    /// <summary>
    /// DataContractSerializer creates instances without running constructors, so these assignments
    /// apply only to objects built with new or Create; the four switches start false either way.
    /// </summary>
    public ApplicationTemplateDefaultsDTO()
    {
        Name = null;
        RelativeOutputLocation = null;
    }
    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public string RelativeOutputLocation { get; set; }

    [DataMember]
    public bool PlaceInSameDirectory { get; set; }

    [DataMember]
    public bool SeparateMimedorFiles { get; set; }

    [DataMember]
    public bool SetGitIgnoreEntries { get; set; }

    [DataMember]
    public bool CreateFolderForSolution { get; set; }

    /// <summary>
    /// Each argument maps onto the property of the same name, and nothing is checked, so null
    /// strings stay null.
    /// </summary>
    public static ApplicationTemplateDefaultsDTO Create(string name, string relativeOutputLocation, bool placeInSameDirectory, bool separateMimedorFiles, bool setGitIgnoreEntries, bool createFolderForSolution)
    {
        return new ApplicationTemplateDefaultsDTO
               {
                       Name = name
                       , RelativeOutputLocation = relativeOutputLocation
                       , PlaceInSameDirectory = placeInSameDirectory
                       , SeparateMimedorFiles = separateMimedorFiles
                       , SetGitIgnoreEntries = setGitIgnoreEntries
                       , CreateFolderForSolution = createFolderForSolution
               };
    }
}
