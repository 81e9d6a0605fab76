/*
 * Serializable system suggestion with an applied flag, name, description, optional manual command
 * and a SystemSuggestionType, all set at once by Create.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.SystemSuggestionsService;

[DataContract]
public class SystemSuggestionDto
{
    /// <summary>
    /// ManualCommand is declared nullable, so unlike Name and Description it is not assigned here
    /// and stays null until set.
    /// </summary>
    public SystemSuggestionDto()
    {
        Name = null!;
        Description = null!;
    }
    
    public static SystemSuggestionDto Create(bool applied, string name, string description, string manualCommand, SystemSuggestionType type)
    {
        return new SystemSuggestionDto
        {
            Applied = applied,
            Name = name,
            Description = description,
            ManualCommand = manualCommand,
            Type = type
        };
    }

    [DataMember]
    public bool Applied { get; set; }

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public string Description { get; set; }

    [DataMember]
    public string? ManualCommand { get; set; }
    
    [DataMember]
    public SystemSuggestionType Type { get; set; }
}
