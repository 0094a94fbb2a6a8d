/*
 * Turns a list of allowed addresses into IpRange objects and checks an address against them.
 * Entries are split on commas or semicolons. An entry is read as a start-end range if it contains
 * a hyphen, else as address/prefix if it contains a slash, else as one address. Blank entries are
 * skipped. Unparsable entries are dropped silently unless validateInput is true; then
 * ArgumentException is thrown with the entry as its parameter name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;

namespace Welletec.Pilot.Common
{
    public class IpRangeParser
    {
        public IList<IpRange> ParseAllowedIp(string ipAllowed, bool validateInput = false)
        {
            var retVal = new List<IpRange>();
            var allows = ipAllowed.Split(new[] {',', ';'});
            foreach (var allowStr in allows)
            {
                if (string.IsNullOrWhiteSpace(allowStr))
                {
                    continue;
                }
                int index;
                if ((index = allowStr.IndexOf("-", StringComparison.InvariantCulture)) != -1)
                {
                    // Both sides are trimmed; the two addresses are neither compared nor
                    // reordered.
                    if (IPAddress.TryParse(allowStr.Substring(0, index).Trim(), out var startIpAllowed)
                        && IPAddress.TryParse(allowStr.Substring(index + 1).Trim(), out var endIpAllowed))
                    {
                        retVal.Add(new IpRange(startIpAllowed, endIpAllowed));
                    }
                    else
                    {
                        if (validateInput)
                            throw new ArgumentException("Unable to recognize ip string", allowStr);
                    }
                    continue;
                }
                if ((index = allowStr.IndexOf("/", StringComparison.InvariantCulture)) != -1)
                {
                    // Here the parts are not trimmed, so a space around the "/" makes the entry
                    // invalid. Negative masks fail the bound check.
                    if (IPAddress.TryParse(allowStr.Substring(0, index), out var startIpAllowed)
                        && int.TryParse(allowStr.Substring(index + 1), NumberStyles.Integer, CultureInfo.InvariantCulture,
                            out var bitMaskIpAllowed)
                        && bitMaskIpAllowed >= 0
                        && bitMaskIpAllowed <= startIpAllowed.GetAddressBytes().Length * 8)
                    {
                        var addressBytes = startIpAllowed.GetAddressBytes();
                        var endAddressBytes = new byte[addressBytes.Length];
                        var startAddressBytes = new byte[addressBytes.Length];
                        // i is the index of the byte where the prefix ends. Bytes before it are
                        // copied, and bytes after it become 0 in the start and 255 in the end.
                        var i = bitMaskIpAllowed / 8;
                        for (var j = 0; j < addressBytes.Length; j++)
                        {
                            if (j < i)
                            {
                                startAddressBytes[j] = addressBytes[j];
                                endAddressBytes[j] = addressBytes[j];
                            }
                            // With /24 the shift is 8 and the whole boundary byte is cleared or
                            // set. With IPv4 /32, i is 4, so there is no boundary byte and the
                            // range is the single address.
                            if (j == i)
                            {
                                var shift = 8 - bitMaskIpAllowed % 8;
                                startAddressBytes[j] = Convert.ToByte((addressBytes[j] >> shift) << shift);
                                endAddressBytes[j] = Convert.ToByte(addressBytes[j] | (byte)~(255 << shift));
                            }
                            if (j > i)
                            {
                                startAddressBytes[j] = 0;
                                endAddressBytes[j] = 255;
                            }
                        }
                        retVal.Add(new IpRange(new IPAddress(startAddressBytes), new IPAddress(endAddressBytes)));
                    }
                    else
                    {
                        if (validateInput)
                            throw new ArgumentException("Unable to recognize ip string", allowStr);
                    }
                    continue;
                }
                if (IPAddress.TryParse(allowStr.Trim(), out var ip))
                {
                    retVal.Add(new IpRange(ip, ip));
                }
                else
                {
                    if (validateInput)
                        throw new ArgumentException("Unable to recognize ip string", allowStr);
                }
            }
            return retVal;
        }

        public bool ValidateIpAddress(IPAddress ipAddress, string ipAllowed)
        {
            // An empty or whitespace list allows every address. Otherwise the list is parsed
            // leniently, and the address passes if any range contains it.
            if (string.IsNullOrWhiteSpace(ipAllowed))
                return true;
            var allowedIpList = ParseAllowedIp(ipAllowed, false);
            return allowedIpList.Any(r => r.IsInRange(ipAddress));
        }
    }
}
