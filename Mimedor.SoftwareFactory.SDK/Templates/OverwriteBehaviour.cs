namespace Mimedor.Templates;

/// <summary>
/// When a generated file may be written over.
/// </summary>
public enum OverwriteBehaviour
{
    Always,
    OnceOff,
    OverwriteDisabled
}
