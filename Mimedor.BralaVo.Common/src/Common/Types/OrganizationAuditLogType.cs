/*
 * Kinds of organization audit log entries, each carrying its display text in a Description
 * attribute.
 */
using System.ComponentModel;

namespace Mimedor.BralaVo.Common.Types;

public enum OrganizationAuditLogType
{
    /// <summary>
    /// Every member has an explicit number from 0 to 9, so reordering members leaves their numbers
    /// unchanged, and a new kind needs an unused number.
    /// </summary>
    [Description("Role Assigned")]
    RoleAssigned = 0,
    [Description("Role Removed")]
    RoleRemoved = 1,
    [Description("License Assigned")]
    LicenseAssigned = 2,
    [Description("License Revoked")]
    LicenseRevoked = 3,
    [Description("License Created")]
    LicenseCreated = 4,
    [Description("License Updated")]
    LicenseUpdated = 5,
    [Description("License Invite Sent")]
    LicenseInviteSent = 6,
    [Description("Invite Accepted")]
    LicenseInviteAccepted = 7,
    [Description("License Removed")]
    LicenseRemoved = 8,
    [Description("License Invite Deleted")]
    LicenseInviteDeleted = 9
}
