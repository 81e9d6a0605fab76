using System;
using Mimedor.Engine;

#nullable enable

namespace Mimedor.SoftwareFactory.Engine.ChangeManagement;

internal partial class BinaryChange
{
    /// <summary>
    /// A binary change has no text: its content and template output are carried as bytes only.
    /// </summary>
    public BinaryChange(
        string correlationId,
        string filePath,
        string previousFilePath,
        byte[] binaryContent,
        byte[] binaryTemplateOutput,
        string context,
        string changeType,
        HasDestructiveChanges? hasDestructiveChanges,
        Action<Change>? updatePreviousMethod,
        Action<Change> performChangeMethod)
        : base(correlationId, filePath, previousFilePath, null!, null!, context, changeType, hasDestructiveChanges, updatePreviousMethod, performChangeMethod)
    {
        BinaryContent = binaryContent;
        BinaryTemplateOutput = binaryTemplateOutput;
    }
}
