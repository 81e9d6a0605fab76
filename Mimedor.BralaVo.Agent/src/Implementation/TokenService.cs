/*
 * Accepts a token and hands it, with the cancellation token, to the SetSCH handler resolved from
 * the dependency-injection container when Set is called. The service keeps no state beyond the
 * provider.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Implementation.TokenServiceHandlers;
using Microsoft.Extensions.DependencyInjection;
using Mimedor.BralaVo.Agent.Contracts;

namespace Mimedor.BralaVo.Agent.Implementation
{
    public class TokenService : ITokenService
    {
        private readonly IServiceProvider _serviceProvider;

        public TokenService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public async Task Set(string token, CancellationToken cancellationToken = default)
        {
            await _serviceProvider.GetRequiredService<SetSCH>().Handle(
                token: token,
                cancellationToken: cancellationToken);
        }
    }
}
