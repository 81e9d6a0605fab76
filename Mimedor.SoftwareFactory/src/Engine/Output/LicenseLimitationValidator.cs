/*
 * Decides whether a Software Factory run may go ahead under the account license. Callers report
 * each output file through NotifyOfOutput, which adds to a running byte total. IsValid then checks
 * two required permissions and compares that total against the license's output byte limit.
 * Problems come back as messages that IsValid logs as failures, while the limit figures are logged
 * as info or returned along with the failure.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mimedor.Engine;
using Mimedor.Utils.Logging;

#nullable enable
namespace Mimedor.SoftwareFactory.Engine.Output
{
    /// <summary>
    /// The byte total is never reset, so it sums every output reported to this instance.
    /// </summary>
    internal class LicenseLimitationValidator
    {
        /// <summary>
        /// Percent of the output byte limit above which a warning is logged; with a limit of
        /// 1,000,000 bytes the threshold is 800,000.
        /// </summary>
        private const int WarningPercentage = 80;
        private const string LogPrefix = "Licensing :";
        private readonly LicenseDetails _licenseDetails;
        private long _outputBytes;

        public LicenseLimitationValidator(LicenseDetails licenseDetails)
        {
            _licenseDetails = licenseDetails;
        }

        /// <summary>
        /// Adds the file's ContentLength to the total; output reported after IsValid is called is
        /// not counted in that call's result.
        /// </summary>
        public void NotifyOfOutput(IOutputFile output)
        {
            _outputBytes += output.ContentLength;
        }

        /// <summary>
        /// Returns true only when neither validator yields a message; any message makes the run
        /// invalid.
        /// </summary>
        public bool IsValid()
        {
            Log.Info($"{LogPrefix} License type: {_licenseDetails.Description}");
            // ToArray enumerates both lazy iterators here, so the permission checks run first and
            // ValidateOutputAmount writes its info and warning logs at this point. Permission
            // messages also come first in the array.
            var messages = Array.Empty<string>()
                .Concat(ValidatePermissions())
                .Concat(ValidateOutputAmount())
                .ToArray();

            if (!messages.Any())
            {
                return true;
            }

            foreach (var message in messages)
            {
                Log.Failure(message);
            }

            return false;
        }

        /// <summary>
        /// Yields one message for each of the two permission strings missing from the license, so
        /// zero, one or two messages.
        /// </summary>
        private IEnumerable<string> ValidatePermissions()
        {
            if (!_licenseDetails.Permissions.Contains("canRunSoftwareFactory"))
            {
                yield return $"{LogPrefix} Running of the Software Factory is not available for the currently logged in account, please upgrade the account license or login with a different account and try again.";
            }

            if (!_licenseDetails.Permissions.Contains("canApplySoftwareFactoryChanges"))
            {
                yield return $"{LogPrefix} Applying Software Factory changes is not available for the currently logged in account, please upgrade the account license or login with a different account and try again.";
            }
        }

        private IEnumerable<string> ValidateOutputAmount()
        {
            // Computed before the limit's sign is checked, but only used when isUnlimited is true;
            // a limit of 2,500,000 gives 2,000,000.
            var warningSizeLimit = (int)((WarningPercentage / 100d) * _licenseDetails.OutputByteLimit);
            // True when the limit is zero or greater; a negative limit is shown as "None
            // (unlimited)" and never produces a message.
            var isUnlimited = _licenseDetails.OutputByteLimit >= 0;
            var formattedOutputByteLimit = isUnlimited ? FormatBytes(_licenseDetails.OutputByteLimit) : "None (unlimited)";
            // The cast truncates toward zero: 999,999 of 1,000,000 bytes gives " (99%)".
            var percentageOfQuota = isUnlimited ? $" ({(int)((_outputBytes / (decimal)_licenseDetails.OutputByteLimit) * 100)}%)" : string.Empty;
            var formattedWarningThreshold = isUnlimited ? $"{FormatBytes(warningSizeLimit)} ({WarningPercentage}%)" : "N/A";
            
            string[] licensingLogMessages = 
                [
                    $"{LogPrefix} Managed output amount limitation: {formattedOutputByteLimit}", 
                    $"{LogPrefix} Managed output amount for this run: {FormatBytes(_outputBytes)}{percentageOfQuota}", 
                    $"{LogPrefix} Warning threshold: {formattedWarningThreshold}"
                ];

            // Negative limit: only logs the three detail lines and yields nothing, so the run
            // stays valid whatever the total.
            if (!isUnlimited)
            {
                foreach (var logMessage in licensingLogMessages)
                {
                    Log.Info(logMessage);
                }
                yield break;
            }

            // Over the limit: the failure message and the three detail lines are all yielded, so
            // IsValid logs them as failures instead of info. A total equal to the limit still
            // passes.
            if (_outputBytes > _licenseDetails.OutputByteLimit)
            {
                yield return $"{LogPrefix} Managed output amount limitation exceeded. Please contact support@vendor.example for licensing options.";
                foreach (var logMessage in licensingLogMessages)
                {
                    yield return logMessage;
                }
                yield break;
            }

            // Between threshold and limit: only a warning is logged and nothing is yielded, so the
            // run stays valid; for example 900,000 of 1,000,000.
            if (_outputBytes > warningSizeLimit)
            {
                Log.Warning($"{LogPrefix} Managed output amount limitation may soon be exceeded. Please contact support@vendor.example for licensing options.");
                foreach (var logMessage in licensingLogMessages)
                {
                    Log.Info(logMessage);
                }
                yield break;
            }

            foreach (var logMessage in licensingLogMessages)
            {
                Log.Info(logMessage);
            }
        }

        /// <summary>
        /// Scales by decimal powers of 1000, picks the largest unit the value reaches and prints at
        /// most two decimals in invariant culture; 1,500,000 gives "1.5 MB" and 2,000 gives "2 KB".
        /// </summary>
        private static string FormatBytes(long bytes)
        {
            var gb = Math.Pow(1000, 3);
            if (bytes >= gb)
            {
                var value = Decimal.Divide(bytes, (decimal)gb);
                return value.ToString("#.##", CultureInfo.InvariantCulture) + " GB";
            }

            var mb = Math.Pow(1000, 2);
            if (bytes >= mb)
            {
                var value = decimal.Divide(bytes, (decimal)mb);
                return value.ToString("#.##", CultureInfo.InvariantCulture) + " MB";
            }

            var kb = Math.Pow(1000, 1);
            if (bytes >= kb)
            {
                var value = Decimal.Divide(bytes, (decimal)kb);
                return value.ToString("#.##", CultureInfo.InvariantCulture) + " KB";
            }

            return bytes.ToString("#.##", CultureInfo.InvariantCulture) + " Bytes";
        }
    }
}
