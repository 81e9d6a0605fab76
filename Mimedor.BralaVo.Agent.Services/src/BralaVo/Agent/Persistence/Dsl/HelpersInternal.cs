/*
 * Wraps each persisted stereotype in a metadata Stereotype tied to the given owner and data
 * provider, keeping input order; an empty input gives an empty list.
 */
using System.Collections.Generic;
using Mimedor.BralaVo.Agent.Persistence.Dsl.Modeler;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.Metadata.Models;

namespace Mimedor.BralaVo.Agent.Persistence.Dsl
{
    public static class HelpersInternal
    {
        public static List<IStereotype> Adapt(this IEnumerable<StereotypePersistable> stereotypeModelsToAdapt, ICanBeReferencedType owner, ICommonPersistenceDataProvider dataProvider, string referencedByErrorContext)
        {
            // A new list per call, so callers may change it freely.
            var result = new List<IStereotype>();
            foreach (var stereotypeModel in stereotypeModelsToAdapt)
            {
                result.Add(new Mimedor.Metadata.Models.Stereotype(stereotypeModel, owner, dataProvider));
            }

            return result;
        }
    }
}
