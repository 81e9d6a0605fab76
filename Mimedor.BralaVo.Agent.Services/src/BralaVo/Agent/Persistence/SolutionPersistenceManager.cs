/*
 * Loads a SolutionPersistable from an XML file and writes it back to its own AbsolutePath through
 * SaveIfChanged. CreateNew and Save do the same thing, and the base class is given a null path.
 */
using Mimedor.BralaVo.Agent.Persistence.Api;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence;

public class SolutionPersistenceManager : BasePersistenceManager, ISolutionPersistenceManager
{
    public SolutionPersistenceManager()
        : base(null)
    {
    }

    public SolutionPersistable Load(string path)
    {
        return XmlSerializationHelper.LoadFromFile<SolutionPersistable>(path, false);
    }

    public void Save(SolutionPersistable solution)
    {
        SaveIfChanged(solution.AbsolutePath, solution);
    }

    public void CreateNew(SolutionPersistable solution)
    {
        SaveIfChanged(solution.AbsolutePath, solution);
    }
}
