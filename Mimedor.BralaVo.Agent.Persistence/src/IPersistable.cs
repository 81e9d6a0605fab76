/*
 * Contract for persisted objects with a settable absolute path, a load step and a hook called
 * after deserialization.
 */
namespace Mimedor.BralaVo.Agent.Persistence
{
    public interface IPersistable
    {
        string AbsolutePath { get; set; }
        void Load();

        void OnAfterDeserialization();
    }
}
