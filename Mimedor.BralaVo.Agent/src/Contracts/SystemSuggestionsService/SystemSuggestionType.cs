/*
 * Kinds of system-setting suggestion; lists of these choose which suggestions ApplySuggestions
 * applies.
 */
namespace Mimedor.BralaVo.Agent.Contracts.SystemSuggestionsService;

public enum SystemSuggestionType
{
    WindowsLongPaths,
    GitLongPaths,
    LinuxLowInotifyInstanceLimit
}
