/*
 * Declares an asynchronous check of whether an application may be opened, answered with an
 * ApplicationOpenResponseDto.
 */
using System.Threading.Tasks;
using Mimedor.BralaVo.Packaging.Application.Contracts.ArchitectServer.DTOs.Analytics;

namespace Mimedor.BralaVo.Agent.Services.Api;

public interface IUserAccessManager
{
    public Task<ApplicationOpenResponseDto> HasAccessToApplication(string applicationId);
}
