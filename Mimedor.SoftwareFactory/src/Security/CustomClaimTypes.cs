using System.Security.Claims;

namespace Mimedor.SoftwareFactory.Security
{
    public static class CustomClaimTypes
    {
        /// <summary>
        /// Kept only so older tokens still read; new code reads Permissions.
        /// </summary>
        [System.Obsolete("Replaced with Permissions")]
        public const string ClientPermission = "clientPermission";

        /// <summary>
        /// A complex permission object with specific access levels. This replaces
        /// the simpler permissions model as defined in <see cref="Mimedor.SoftwareFactory.Security.PluginRolesClaimTypes.Permission"/>
        /// </summary>
        public const string Permissions = "permissions";
        /// <summary>
        /// Claim names read from sign-in tokens; their string values must match the issuer's.
        /// </summary>
        public const string EmailAddressIsConfirmed = "emailAddressIsConfirmed";
        public const string LicenseDescription = "licenseDescription";
        public const string LicenseOutputByteLimit = "licenseOutputByteLimit";
        public const string MinVersion = "minVersion";
        public const string OpenAIApiKey = "openAIApiKey";
    }
}
