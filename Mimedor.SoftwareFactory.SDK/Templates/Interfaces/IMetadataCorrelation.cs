namespace Mimedor.Templates.Interfaces
{
    /// <summary>
    /// One model a generated file correlates with, and where in the file it shows.
    /// </summary>
    public interface IMetadataCorrelation
    {
        string Id { get; }
        MetadataCorrelationLocationType? LocationType { get; }
        string LocationValue { get; }
    }
}
