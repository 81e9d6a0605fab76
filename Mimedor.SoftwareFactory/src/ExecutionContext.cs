/*
 * Holds per-task settings for a run. Instances are built only through Create, which takes the
 * change manager as a generic argument constrained to IChangeManager and stores it as a Type.
 * License details are derived from the access token at construction. Afterwards TaskId and
 * LicenseDetails stay settable, while the other values are fixed.
 */
using System;
using Mimedor.SoftwareFactory.Engine.ChangeManagement;

namespace Mimedor.SoftwareFactory;

public class ExecutionContext
{
    private ExecutionContext(
        string taskId,
        string applicationId,
        string? mimedorSolutionFilePath,
        bool attachDebugger,
        string accessToken,
        string clientVersion,
        Type changeManagerType)
    {
        TaskId = taskId;
        ApplicationId = applicationId;
        MimedorSolutionFilePath = mimedorSolutionFilePath;
        AttachDebugger = attachDebugger;
        AccessToken = accessToken;
        ClientVersion = clientVersion;
        ChangeManagerType = changeManagerType;
        // AccessToken has no setter, so this is the only derivation; replacing LicenseDetails
        // later leaves it out of step with the token.
        LicenseDetails = LicenseDetailsProvider.GetLicenseDetailsFromToken(accessToken);
    }

    public string TaskId { get; set; }
    public string ApplicationId { get; }
    public string? MimedorSolutionFilePath { get; }
    public bool AttachDebugger { get; }
    public string AccessToken { get; }
    public string ClientVersion { get; }
    public Type ChangeManagerType { get; }
    public LicenseDetails LicenseDetails { get; set; }

    internal static ExecutionContext Create<TChangeManager>(
        string taskId,
        string applicationId,
        string? mimedorSolutionFilePath,
        bool attachDebugger,
        string accessToken,
        string clientVersion)
        where TChangeManager : IChangeManager
    {
        return new ExecutionContext(taskId, applicationId, mimedorSolutionFilePath, attachDebugger, accessToken, clientVersion, typeof(TChangeManager));
    }
}
