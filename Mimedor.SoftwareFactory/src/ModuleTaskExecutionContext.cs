/*
 * Holds the inputs for one module task run: target application, solution file, module ids,
 * debugger flag and client version, plus license details.
 */
namespace Mimedor.SoftwareFactory;

public class ModuleTaskExecutionContext
{
    public ModuleTaskExecutionContext(
        string applicationId,
        string mimedorSolutionFilePath,
        string[] moduleIds,
        bool attachDebugger,
        string? accessToken,
        string clientVersion)
    {
        ApplicationId = applicationId;
        MimedorSolutionFilePath = mimedorSolutionFilePath;
        ModuleIds = moduleIds;
        AttachDebugger = attachDebugger;
        ClientVersion = clientVersion;
        // License details exist only when an access token is given; a null token leaves them null,
        // and the setter allows replacing them later.
        LicenseDetails = accessToken != null ? LicenseDetailsProvider.GetLicenseDetailsFromToken(accessToken) : null;
    }

    public string ApplicationId { get; }
    public string MimedorSolutionFilePath { get; }
    public string[] ModuleIds { get; }
    public bool AttachDebugger { get; }
    public string ClientVersion { get; }
    public LicenseDetails? LicenseDetails { get; set; }

}
