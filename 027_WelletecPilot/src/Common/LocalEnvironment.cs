/*
 * Builds a plain-text diagnostic report about the running product, the operating system and the
 * active network interfaces. Each section method fills its own StringBuilder inside a try block.
 * On any exception it appends the exception text and returns what was written so far, so a failing
 * probe never throws to the caller. GetInfo joins the three sections between separator lines. No
 * state is kept, so the methods can be called in any order and from any thread.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Microsoft.Win32;

namespace Welletec.Pilot.Common
{
    public static class LocalEnvironment
    {
        /// <summary>
        /// Reports the title and file version attributes of the entry assembly, the path of the
        /// host executable, and the assembly's location, name and version.
        /// </summary>
        public static string GetProductInfo()
        {
            var sb = new StringBuilder();
            try
            {
                sb.AppendLine("Product Information");
                sb.AppendLine("-------------------");
                // GetEntryAssembly returns null when the process was started from unmanaged code,
                // so the assembly that called this method is used instead.
                var ass = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
                var titleAttributes = ass.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                // A missing attribute yields an empty string rather than an exception, and only
                // the first attribute found is used.
                var title = titleAttributes.Length == 0 ? string.Empty : ((AssemblyTitleAttribute)titleAttributes[0]).Title;
                var versionAttributes = ass.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                // The file version comes from its own attribute, so it can differ from the
                // assembly version written further down.
                var version = versionAttributes.Length == 0 ? string.Empty : ((AssemblyFileVersionAttribute)versionAttributes[0]).Version;
                sb.AppendLine("Product name: {0}", title);
                sb.AppendLine("Product version: {0}", version);
                sb.AppendLine("Executing assembly full path name:");
                // The Process object is disposed after use. MainModule gives the host executable,
                // which can differ from the assembly location when a separate host runs the code.
                using (var process = Process.GetCurrentProcess())
                {
                    sb.AppendLine(process.MainModule.FileName);
                }
                sb.AppendLine();
                sb.AppendLine("Assembly location: {0}", ass.Location);
                sb.AppendLine("Assembly name: {0}", ass.GetName().Name);
                sb.AppendLine("Assembly version: {0}", ass.GetName().Version);
            }
            catch (Exception e)
            {
                sb.AppendLine(e.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Collects the OS version, platform and architecture, system folders, encoding and
        /// culture, the machine and user identity, and the local time.
        /// </summary>
        public static string GetOperatingSystemInfo()
        {
            var sb = new StringBuilder();
            try
            {
                sb.AppendLine("Operating System Information");
                sb.AppendLine("----------------------------");
                sb.AppendLine("OS version: {0}", Environment.OSVersion.Version);
                sb.AppendLine("OS platform: {0}", Environment.OSVersion.Platform);
                sb.AppendLine("OS service pack version: {0}", Environment.OSVersion.ServicePack);
                sb.AppendLine("OS version String: {0}", Environment.OSVersion.VersionString);
                sb.AppendLine("OS architecture: {0}", Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit");
                sb.AppendLine();
                // When windir is not set, the null value is formatted as an empty string.
                sb.AppendLine("Windows directory: {0}", Environment.GetEnvironmentVariable("windir"));
                sb.AppendLine("System directory: {0}", Environment.GetFolderPath(Environment.SpecialFolder.System));
                sb.AppendLine();
                sb.AppendLine();
                sb.AppendLine("Default codeset: {0}", Encoding.Default.EncodingName);
                // InstalledUICulture is the culture installed with the operating system, not the
                // calling thread's UI culture.
                sb.AppendLine("Current UI culture: {0}", CultureInfo.InstalledUICulture);
                sb.AppendLine();
                sb.AppendLine("Computer name: {0}", Environment.MachineName);
                sb.AppendLine("User name: {0}", Environment.UserName);
                sb.AppendLine("Domain name: {0}", Environment.UserDomainName);
                sb.AppendLine();
                // The invariant culture makes the timestamp use the MM/dd/yyyy HH:mm:ss pattern
                // whatever the machine locale is.
                sb.AppendLine("DateTime now: {0}", DateTime.Now.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception e)
            {
                sb.AppendLine(e.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Lists the DNS servers, addresses and DNS suffix of each interface that is up and is not
        /// loopback.
        /// </summary>
        public static string ShowNetworkInterfaces()
        {
            var sb = new StringBuilder();
            try
            {
                var properties = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();
                var nics = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
                // The count includes interfaces that are down or loopback, even though the loop
                // below skips them.
                sb.AppendLine("Number of interface information for {0}.{1}: {2}", properties.HostName, properties.DomainName, nics.Length.ToString(CultureInfo.InvariantCulture));
                // With no interfaces at all, only the header and this note are returned.
                if (nics.Length < 1)
                {
                    sb.AppendLine("  No network interfaces found.");
                    return sb.ToString();
                }
                sb.AppendLine();
                foreach (var adapter in nics)
                {
                    if (adapter.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Down
                       || adapter.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                    {
                        continue;
                    }
                    var properties2 = adapter.GetIPProperties();
                    sb.AppendLine(adapter.Description);
                    sb.AppendLine("  Interface type: {0}", adapter.NetworkInterfaceType);
                    var dnsCollection = properties2.DnsAddresses;
                    if (dnsCollection != null)
                    {
                        // String.Join calls ToString on each IPAddress, so two servers come out as
                        // "first; second".
                        sb.AppendLine("  DNS Servers: {0}", string.Join("; ", dnsCollection));
                    }
                    var addressList = properties2.UnicastAddresses;
                    if (addressList != null)
                    {
                        // The entries are appended without a line break, so the DNS suffix text or
                        // the blank line at the end of the adapter closes this line.
                        sb.Append("  IP Address: ");
                        foreach (var address in addressList)
                        {
                            if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                // IPv4 entries are written as address/mask. Other families, such
                                // as IPv6, carry no IPv4 mask and are written as the address
                                // alone.
                                sb.AppendFormat("{0}/{1}; ", address.Address, address.IPv4Mask);
                            }
                            else
                            {
                                sb.AppendFormat("{0}; ", address.Address);
                            }
                        }
                    }
                    if (properties2.IsDnsEnabled)
                    {
                        sb.AppendLine("  DNS suffix: {0}", properties2.DnsSuffix);
                    }
                    sb.AppendLine();
                }
            }
            catch (Exception e)
            {
                sb.AppendLine(e.ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// No try block is needed here, because each section catches its own exceptions. Each
        /// section already ends with a newline, so AppendLine leaves a blank line between sections.
        /// </summary>
        public static string GetInfo()
        {
            var sb = new StringBuilder();
            sb.AppendLine();
            sb.AppendLine("==========================================================================");
            sb.AppendLine(GetProductInfo());
            sb.AppendLine(GetOperatingSystemInfo());
            sb.AppendLine(ShowNetworkInterfaces());
            sb.AppendLine("--------------------------------------------------------------------------");
            return sb.ToString();
        }
    }
}
