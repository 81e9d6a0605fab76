/*
 * Options for committing changes; updating previous output stays on unless set to false.
 */
namespace Mimedor.SoftwareFactory.Engine.ChangeManagement;

public class CommitChangesOptions
{
    public bool UpdatePreviousOutput { get; set; } = true;
}
