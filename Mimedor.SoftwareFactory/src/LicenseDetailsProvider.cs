/*
 * Turns a signed access token into a LicenseDetails. The token is first validated against a
 * certificate embedded in the code, checking signature and lifetime but not issuer or audience,
 * and any failure is rethrown as one wrapping exception. The validated token's claims are then
 * read by type: description and output byte limit are required, while email, name and API key may
 * be absent. Permissions are merged from two claim types.
 */
using System;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using Microsoft.IdentityModel.Tokens;

namespace Mimedor.SoftwareFactory
{
    internal class LicenseDetailsProvider
    {
        public static LicenseDetails GetLicenseDetailsFromToken(string accessToken)
        {
            var jsonToken = DecodeAndValidateToken(accessToken);

            // SingleOrDefault throws if the token carries the same claim type more than once, so a
            // duplicated email or name claim fails the whole read; a missing one simply yields
            // null.
            var email = jsonToken.Claims.SingleOrDefault(x => x.Type == "email")?.Value;
            var displayName = jsonToken.Claims.SingleOrDefault(x => x.Type == "name")?.Value;
            var licenseDescription = jsonToken.Claims.SingleOrDefault(x => x.Type == "licenseDescription")?.Value;
            if (licenseDescription == null)
            {
                throw new Exception("Could not read licenseDescription");
            }

            // A missing claim gives a null string, which TryParse rejects, so absence and bad
            // format end in the same exception. NumberStyles.Any with the invariant culture also
            // accepts forms such as "1,000" or " 500 ", giving 1000 and 500.
            if (!long.TryParse(
                    jsonToken.Claims.SingleOrDefault(x => x.Type == "licenseOutputByteLimit")?.Value,
                    NumberStyles.Any,
                    CultureInfo.InvariantCulture,
                    out var licenseOutputByteLimit))
            {
                throw new Exception("Could not read licenseOutputByteLimit");
            }

            // Both claim types feed one list and Distinct drops repeats, so a value present under
            // clientPermission and permissions appears once; no such claims give an empty array.
            var permissions = jsonToken.Claims
                .Where(x => x.Type is "clientPermission" or "permissions")
                .Select(x => x.Value)
                .Distinct()
                .ToArray();


            var mimedorOpenAiApiKey = jsonToken.Claims.SingleOrDefault(x => x.Type == "openAIApiKey")?.Value;

            return new LicenseDetails(
                userAccountName: email,
                userDisplayName: displayName,
                outputByteLimit: licenseOutputByteLimit,
                description: licenseDescription,
                permissions: permissions,
                mimedorOpenAiApiKey: mimedorOpenAiApiKey);
        }

        public static JwtSecurityToken DecodeAndValidateToken(string accessToken)
        {
            try
            {
                var handler = new JwtSecurityTokenHandler();

                // The PEM header and footer are removed before decoding; the leftover indentation
                // and line breaks are whitespace, which Convert.FromBase64String skips, so the
                // block decodes as written.
                var validationParameters =
                    new TokenValidationParameters()
                    {
                        ValidateIssuer = false,
                        ValidateAudience = false,
                        ValidateLifetime = true,
                        IssuerSigningKey = new X509SecurityKey(new System.Security.Cryptography.X509Certificates.X509Certificate2(Convert.FromBase64String(
                            @"
                        -----BEGIN CERTIFICATE-----
                        MIIC1jCCAb6gAwIBAgIQOlECUylRjqRAdvkxYCpEvjANBgkqhkiG9w0BAQsFADAU
                        MRIwEAYDVQQDEwlsb2NhbGhvc3QwHhcNMTYwNzA2MTIzNjIxWhcNMjEwNzA2MDAw
                        MDAwWjAUMRIwEAYDVQQDEwlsb2NhbGhvc3QwggEiMA0GCSqGSIb3DQEBAQUAA4IB
                        DwAwggEKAoIBAQDl5cauLlL/aXoSnFMJ9kTngc2PEx+riZlvbD/LTbvzN9fem7uB
                        okSSnNe7UP+CJfDZBZEFH7RrY6B7waKzIppWxWjjxntdbC3wUZwNTZspZGD4dENt
                        xOwbxkcmqMKGC5U/TEyWBexQCIGdRYVToyIUtfPWhgvDisrZx8trXYFbqsZwBOKi
                        rUHeIaEpTkRrk9u5gM2xglHojl00XuzMEKivM+/2cRwRbuZUmqD1VLucu6q0i7eK
                        TC2EwI0GQ4ritZ2AtFCbza2KLdZzGmW7jqTPEEjvycxjAQnEhBohjlMsDvuNCIW7
                        xeYfmHX+srD4SRS6jXjGlkYfwbJuP4s+z0xZAgMBAAGjJDAiMAsGA1UdDwQEAwIE
                        sDATBgNVHSUEDDAKBggrBgEFBQcDATANBgkqhkiG9w0BAQsFAAOCAQEAB6nYdhsN
                        RlW7WW5ZR0DXcPj6ZrIQzZZR9cFSBkCOn+EmwsJBjYMCei8NMy8CHcooBpwwpz2h
                        TcHDhEHuN2b1iqzTN9gtPaR6GxBnt7vjJyh+r01SeoWxCIhxtEyl7gMI3F2YZIO1
                        rBe1Kl1UtoZLtoB4yGw3DOKKq4N7J6kuwFrjpL1cz9nyNC4ynGREB8gTft5s+mN7
                        nGmlE17EgNX3bv6qsgzhgk3SZFJOmFSt87ToxasbLgC7rDkafmQDupEbk82npxVW
                        41qfvPzsKSySbrXyM9A+RGWFbAMSOJUWoDAZwSa1fNglnsXxOgHiC00JgEj60pKw
                        DU8TS1Yq0CRTkw==
                        -----END CERTIFICATE-----"
                                .Replace("-----BEGIN CERTIFICATE-----", string.Empty)
                                .Replace("-----END CERTIFICATE-----", string.Empty))))
                    };

                // ValidateToken throws on a bad signature or an expired token; the cast is needed
                // because the out value is typed only as SecurityToken.
                handler.ValidateToken(accessToken, validationParameters, out var validatedToken);

                return (JwtSecurityToken)validatedToken;
            }
            catch (Exception e)
            {
                // Every failure inside the try, including a malformed token string, surfaces as
                // this one message with the cause kept as the inner exception.
                throw new Exception("Could not validate license information.", e);
            }
        }
    }
}
