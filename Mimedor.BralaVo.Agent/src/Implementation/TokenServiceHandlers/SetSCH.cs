/*
 * Handle completes immediately and reads neither the supplied token nor the cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimedor.BralaVo.Agent.Implementation.TokenServiceHandlers
{
    public class SetSCH
    {
        public SetSCH()
        {
        }

        public async Task Handle(string token, CancellationToken cancellationToken = default)
        {
        }
    }
}
