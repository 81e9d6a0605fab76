/*
 * Pairs a module id with a version as an immutable value compared by value.
 */
namespace Mimedor.BralaVo.Agent.Services.Api;

public readonly record struct ModuleIdentifier(
    string Id,
    string Version);
