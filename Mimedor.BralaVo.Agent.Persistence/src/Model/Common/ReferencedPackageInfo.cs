/*
 * Immutable pair of a package id and name, compared by value so that a set of referenced packages
 * collapses duplicates.
 */
namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

public class ReferencedPackageInfo
{
    public ReferencedPackageInfo(string packageId, string packageName)
    {
        PackageId = packageId;
        PackageName = packageName;
    }

    public string PackageId { get; }

    public string PackageName { get; }

    protected bool Equals(ReferencedPackageInfo other)
    {
        return PackageId == other.PackageId && PackageName == other.PackageName;
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(null, obj)) return false;
        if (ReferenceEquals(this, obj)) return true;
        // This is an exact type check, so an instance of a subclass never equals a base instance.
        if (obj.GetType() != this.GetType()) return false;
        return Equals((ReferencedPackageInfo)obj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // Combines both hashes with the usual 397 multiplier. unchecked lets the product wrap
            // instead of throwing, and a null field contributes 0.
            return ((PackageId != null ? PackageId.GetHashCode() : 0) * 397) ^ (PackageName != null ? PackageName.GetHashCode() : 0);
        }
    }
}
