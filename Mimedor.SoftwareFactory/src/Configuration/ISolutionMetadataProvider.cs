/*
 * Supplies metadata providers for the whole solution and per application id; only the
 * per-application result is nullable.
 */
using Mimedor.Metadata;
using System.Collections.Generic;

namespace Mimedor.SoftwareFactory.Configuration;

public interface ISolutionMetadataProvider
{
    IReadOnlyList<IMetadataProvider>? GetApplicationMetadataProviders(string applicationId);
    IReadOnlyList<IMetadataProvider> GetSolutionMetadataProviders();
}
