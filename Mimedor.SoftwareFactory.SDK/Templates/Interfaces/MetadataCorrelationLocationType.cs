namespace Mimedor.Templates.Interfaces
{
    /// <summary>
    /// How a metadata correlation's location value points into a generated file.
    /// </summary>
    public enum MetadataCorrelationLocationType
    {
        Line,
        LineAndColumn,
        TextMatch,
        History
    }
}
