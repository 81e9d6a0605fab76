/*
 * Per-application results of one indexing run: element, association and package counts plus the
 * elapsed milliseconds.
 */
namespace Mimedor.BralaVo.Agent.FastSearch;

public class ApplicationMetadataIndexingStats
{
    public required string ApplicationId { get; set; }
    public required string ApplicationName { get; set; }
    public int NoOfElements { get; set; }
    public int NoOfAssociations { get; set; }
    public int NoOfPackages { get; set; }
    public long DurationMs { get; set; }
}
