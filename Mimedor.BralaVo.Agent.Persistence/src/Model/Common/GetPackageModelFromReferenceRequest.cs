/*
 * An immutable request, typed to return a PackageModelPersistable, that identifies a package by
 * module and package id, optionally scoped to an application id.
 */
using Mimedor.BralaVo.Common.Publishing;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    public class GetPackageModelFromReferenceRequest : IDomainRequest<PackageModelPersistable>
    {
        public string ApplicationId { get; }
        public string Module { get; }
        public string PackageId { get; }

        /// <summary>
        /// Module and PackageId are read from the reference once, when the request is built.
        /// </summary>
        public GetPackageModelFromReferenceRequest(string applicationId, PackageReferenceModel reference)
        {
            ApplicationId = applicationId;
            Module = reference.Module;
            PackageId = reference.PackageId;
        }

        /// <summary>
        /// This overload leaves ApplicationId null.
        /// </summary>
        public GetPackageModelFromReferenceRequest(string module, string packageId)
        {
            Module = module;
            PackageId = packageId;
        }
    }
}
