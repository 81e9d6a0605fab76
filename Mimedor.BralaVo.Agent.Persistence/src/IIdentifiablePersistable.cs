/*
 * Contract for persisted objects that expose a read-only string id.
 */
namespace Mimedor.BralaVo.Agent.Persistence
{
    public interface IIdentifiablePersistable
    {
        string Id { get; }
    }
}
