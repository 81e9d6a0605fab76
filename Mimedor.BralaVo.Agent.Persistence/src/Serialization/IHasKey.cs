/*
 * Exposes a key. The out parameter makes it covariant, so IHasKey<string> converts to
 * IHasKey<object>.
 */
namespace Mimedor.BralaVo.Agent.Persistence.Serialization;

public interface IHasKey<out TKey>
{
    TKey Key { get; }
}
