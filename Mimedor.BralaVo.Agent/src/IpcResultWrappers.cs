namespace Mimedor.BralaVo.Agent
{
    // The envelopes the *NodeIpcProxy classes wrap a result in before serializing it, so that even
    // a null or primitive result reaches the caller as a JSON object ({"result": ...} and so on).

    /// <summary>Envelope of ModelerManagementServiceNodeIpcProxy results: {"result": ...}.</summary>
    public record InvocationResult<T>(T Result);

    /// <summary>Envelope of SearchMetadataServiceNodeIpcProxy results: {"argument": ...}.</summary>
    public record ArgumentHolder<T>(T Argument);

    /// <summary>Envelope of SystemSuggestionsServiceNodeIpcProxy and TokenServiceNodeIpcProxy results: {"result": ...}.</summary>
    public record OperationResult<T>(T Result);

    /// <summary>Envelope of UserSettingsServiceNodeIpcProxy and UserAccessServiceNodeIpcProxy results: {"result": ...}.</summary>
    public record SerializableResult<T>(T Result);

    /// <summary>Envelope of LocalSamplesServiceNodeIpcProxy results: {"value": ...}.</summary>
    public record DTO<T>(T Value);

    /// <summary>Envelope of FileWatcherServiceNodeIpcProxy and DocumentationServiceNodeIpcProxy results: {"value": ...}.</summary>
    public record ValueObjectDTO<T>(T Value);

    /// <summary>Envelope of ModuleConfigurationServiceNodeIpcProxy and ModuleTaskServiceNodeIpcProxy results: {"returnValue": ...}.</summary>
    public record ReturnValueWrapper<T>(T ReturnValue);

    /// <summary>Envelope of SoftwareFactoryServiceNodeIpcProxy results: {"result": ...}.</summary>
    public record NodeIpcResult<T>(T Result);
}
