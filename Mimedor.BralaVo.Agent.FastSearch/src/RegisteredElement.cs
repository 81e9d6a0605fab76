/*
 * A positional record for one searchable element: where it lives (application, designer, package,
 * location), its name and display text, its specialization type, the types it references and its
 * icons.
 */
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.BralaVo.Agent.FastSearch;

public record RegisteredElement(
    string ApplicationId,
    string ApplicationName,
    string DesignerId, 
    string DesignerName, 
    string PackageId, 
    string Location,
    string ElementId,
    string ElementName,
    string ElementDisplay,
    string SpecializationTypeId,
    string SpecializationType,
    string[] TypesReferenced,
    IconModelPersistable Icon,
    IconModelPersistable DesignerIcon
);
