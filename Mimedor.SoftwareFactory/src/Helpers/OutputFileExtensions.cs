/*
 * Builds the hashes for the deviations log from an output file's deviations, previous on-disk
 * content and current content, each combined with the template output hash.
 */
using Mimedor.Engine;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.CrossCutting;

namespace Mimedor.SoftwareFactory.Helpers;

internal static class OutputFileExtensions
{
    public static string? GetDeviationsHashCrLf(this IOutputFile outputFile)
    {
        // Unlike DeviationsHash, this joins deviations with CRLF, so ["a","b"] hashes "a\r\nb"
        // rather than "ab".
        return outputFile.Deviations is null ?
            null :
            HashingHelper.SecureHash(string.Join("\r\n", outputFile.Deviations), "\r\n");
    }

    public static string GetPreviousFileHashForDeviationsLog(this IOutputFile outputFile)
    {
        // A missing previous file gives null, which string concatenation treats as empty, so only
        // the template output hash is hashed.
        return HashingHelper.SecureHash((outputFile.GetPreviousFilePathContent()) + outputFile.TemplateOutputHash, "\n");
    }

    public static string GetFileHashForDeviationsLog(this IOutputFile outputFile)
    {
        return HashingHelper.SecureHash(outputFile.Content + outputFile.TemplateOutputHash, "\n");
    }
}
