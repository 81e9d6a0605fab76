/*
 * BinaryChange is the byte-based variant of Change. It keeps raw file bytes alongside the text
 * members of the base class, caches the previous file's bytes on first read, and sets its size
 * statistics from the byte count instead of a text diff.
 */
using Mimedor.Engine;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.CrossPlatform.IO;
using FileSystem = Mimedor.BralaVo.Agent.Persistence.FileSystem;

#nullable enable

namespace Mimedor.SoftwareFactory.Engine.ChangeManagement;

internal partial class BinaryChange : Change
{
    private byte[]? _previousFilePathContent;

    public byte[] BinaryContent { get; private set; } = default!;
    public byte[] BinaryTemplateOutput { get; private set; } = default!;

    internal byte[]? GetPreviousFilePathBinaryContent()
    {
        if (!PreviousFilePathExists())
        {
            return null;
        }

        // The bytes are read only once and cached without a lock, so later edits to the previous
        // file are not seen.
        return _previousFilePathContent ??= FileSystem.ReadAllBytes(PreviousFilePath);
    }

    public void ChangeContent(byte[] binaryContent, byte[] binaryTemplateOutput)
    {
        BinaryContent = binaryContent;
        BinaryTemplateOutput = binaryTemplateOutput;
    }

    /// <summary>
    /// BinaryContent starts as a null-forgiven default, so ChangeContent must have set it before
    /// this runs.
    /// </summary>
    public override void TryUpdateStats()
    {
        Deletions = 0;
        TotalLines = 0;
        TotalCharacters = BinaryContent.Length;
    }
}
