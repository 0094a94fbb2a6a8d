/*
 * Holds a range of IP addresses that includes both ends. Membership is tested by comparing address
 * bytes, most significant first, against the start and then against the end. Start and End are set
 * once in the constructor. Equals and GetHashCode use both, so two ranges with equal bounds count
 * as equal.
 */
using System;
using System.Net;

namespace Welletec.Pilot.Common
{
    public class IpRange
    {
        public IpRange(IPAddress start, IPAddress end)
        {
            Start = start;
            End = end;
        }

        public IPAddress Start { get; }

        public IPAddress End { get; }

        public bool IsInRange(IPAddress address)
        {
            // Any loopback address is accepted when Start is loopback, whatever End is.
            if (IPAddress.IsLoopback(Start)
                && IPAddress.IsLoopback(address))
            {
                return true;
            }
            // If any of the three addresses is IPv6, all three are mapped to IPv6 so their byte
            // arrays have the same length of 16. Otherwise all three stay 4-byte IPv4.
            var startBytes = Start.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6
                             || End.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6
                             || address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6
                             ? Start.MapToIPv6().GetAddressBytes()
                             : Start.GetAddressBytes();
            var endBytes = Start.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6
                           || End.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6
                           || address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6
                           ? End.MapToIPv6().GetAddressBytes()
                           : End.GetAddressBytes();
            var addressBytes = Start.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6
                               || End.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6
                               || address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6
                               ? address.MapToIPv6().GetAddressBytes()
                               : address.GetAddressBytes();
            for (int i = 0; i < startBytes.Length; i++)
            {
                if (startBytes[i] == addressBytes[i])
                    continue;
                if (startBytes[i] < addressBytes[i])
                    break;
                return false;
            }
            for (int i = 0; i < endBytes.Length; i++)
            {
                if (endBytes[i] == addressBytes[i])
                    continue;
                if (endBytes[i] > addressBytes[i])
                    break;
                return false;
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            var other = obj as IpRange;
            if (other == null)
                return false;
            return Start.Equals(other.Start) &&
                   End.Equals(other.End);
        }

        public override int GetHashCode()
        {
            var hashCode = 397 ^ Start.GetHashCode();
            hashCode = hashCode * 397 ^ End.GetHashCode();
            return hashCode;
        }
    }
}
