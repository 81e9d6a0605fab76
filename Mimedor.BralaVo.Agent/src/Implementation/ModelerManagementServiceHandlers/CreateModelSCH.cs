/*
 * Builds a new designer model with a fresh id, a name taken from the file name and the given path,
 * then saves it.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.BralaVo.Agent.Implementation.ModelerManagementServiceHandlers;

/// <summary>
/// Creates an empty designer model file at the given path, named after the file.
/// </summary>
public class CreateModelSCH
{
    public async Task Handle(string modelPath, CancellationToken cancellationToken = default)
    {
        var name = Path.GetFileName(modelPath);
        // A dot is prefixed so the extension can be matched against the end of the file name.
        var extension = "." + ApplicationDesignerPersistable.FileExtension;
        // A name ending in the model extension, in any case, loses exactly that suffix; any other
        // name loses only its last dot-suffix.
        var model = new ApplicationDesignerPersistable
        {
            Id = Guid.NewGuid().ToString(),
            Name = name.EndsWith(extension, StringComparison.OrdinalIgnoreCase) ? name[..^extension.Length] : Path.GetFileNameWithoutExtension(name),
            AbsolutePath = modelPath
        };
        model.Save(publishChangedEvent: false);
    }
}
