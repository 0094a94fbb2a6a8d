/*
 * Collects diagnostic text about the running product, the operating system, the user and the
 * active network interfaces, and joins the three reports into one block between separator lines.
 * Each report method catches its own exceptions and appends the exception text, so a partial
 * report is returned rather than an error. The StringBuilderEx helpers let those methods write a
 * formatted line in one call.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Net.Sockets;
using System.Reflection;
using System.Text;

namespace Welletec.Pilot.Common
{
    public static class LocalEnvironment
    {
        public static string GetProductInfo()
        {
            var builder = new StringBuilder();
            try
            {
                builder.AppendLine("Product Information");
                builder.AppendLine("-------------------");

                // GetEntryAssembly can return null, so the assembly that called this method is
                // used instead.
                var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
                var customAttributes = assembly.GetCustomAttributes(typeof (AssemblyTitleAttribute), false);
                // Without an AssemblyTitleAttribute the name stays empty; with one, only the first
                // one found is read.
                var productName = customAttributes.Length == 0
                    ? string.Empty
                    : ((AssemblyTitleAttribute) customAttributes[0]).Title;
                customAttributes = assembly.GetCustomAttributes(typeof (AssemblyFileVersionAttribute), false);
                var productVersion = customAttributes.Length == 0
                    ? string.Empty
                    : ((AssemblyFileVersionAttribute) customAttributes[0]).Version;
                // These two-argument calls bind to the StringBuilderEx extensions, which format
                // the text and then end the line.
                builder.AppendLine("Product name: {0}", productName);
                builder.AppendLine("Product version: {0}", productVersion);
                builder.AppendLine("Executing assembly full path name:");
                // The process object is disposed right after its main module path is read.
                using (var p = Process.GetCurrentProcess())
                    builder.AppendLine(p.MainModule.FileName);
                builder.AppendLine();
                builder.AppendLine("Assembly location: {0}", assembly.Location);
                builder.AppendLine("Assembly name: {0}", assembly.GetName().Name);
                builder.AppendLine("Assembly version: {0}", assembly.GetName().Version);
            }
            catch (Exception ex)
            {
                // Anything already appended stays in the report, followed by the exception text.
                builder.AppendLine(ex.ToString());
            }
            return builder.ToString();
        }

        public static string GetOperatingSystemInfo()
        {
            var builder = new StringBuilder();
            try
            {
                builder.AppendLine("Operating System Information");
                builder.AppendLine("----------------------------");
                builder.AppendLine("OS version: {0}", Environment.OSVersion.Version);
                builder.AppendLine("OS platform: {0}", Environment.OSVersion.Platform);
                builder.AppendLine("OS service pack version: {0}", Environment.OSVersion.ServicePack);
                builder.AppendLine("OS version String: {0}", Environment.OSVersion.VersionString);
                builder.AppendLine("OS architecture: {0}", Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit");
                builder.AppendLine();
                // Read from the windir environment variable, so the value is empty when that
                // variable is not set.
                builder.AppendLine("Windows directory: {0}", Environment.GetEnvironmentVariable("windir"));
                builder.AppendLine("System directory: {0}",
                    Environment.GetFolderPath(Environment.SpecialFolder.System));
                builder.AppendLine();
                builder.AppendLine();
                builder.AppendLine("Default codeset: {0}", Encoding.Default.EncodingName);
                // This is the system's installed UI culture, not the current thread's UI culture.
                builder.AppendLine("Current UI culture: {0}", CultureInfo.InstalledUICulture);
                builder.AppendLine();
                builder.AppendLine("Computer name: {0}", Environment.MachineName);
                builder.AppendLine("User name: {0}", Environment.UserName);
                builder.AppendLine("Domain name: {0}", Environment.UserDomainName);
                builder.AppendLine();
                // The invariant culture keeps the timestamp format independent of the machine's
                // regional settings.
                builder.AppendLine("DateTime now: {0}", DateTime.Now.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception ex)
            {
                builder.AppendLine(ex.ToString());
            }
            return builder.ToString();
        }

        public static string ShowNetworkInterfaces()
        {
            var builder = new StringBuilder();
            try
            {
                var ipProps = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();
                var nis = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
                // The count covers every interface found, including the down and loopback ones
                // skipped below, so it can exceed the number of blocks written.
                builder.AppendLine("Number of interface information for {0}.{1}: {2}", ipProps.HostName,
                    ipProps.DomainName, nis.Length.ToString(CultureInfo.InvariantCulture));
                // With no interfaces at all, only the header and one note are returned.
                if (nis.Length < 1)
                {
                    builder.AppendLine("  No network interfaces found.");
                    return builder.ToString();
                }
                builder.AppendLine();
                foreach (var nic in nis)
                {
                    if (nic.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Down)
                        continue;
                    if (nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                        continue;
                    var props = nic.GetIPProperties();
                    builder.AppendLine(nic.Description);
                    builder.AppendLine("  Interface type: {0}", nic.NetworkInterfaceType);
                    var dns = props.DnsAddresses;
                    if (dns != null)
                        builder.AppendLine("  DNS Servers: {0}", string.Join("; ", dns));
                    var uai = props.UnicastAddresses;
                    if (uai != null)
                    {
                        // Append, not AppendLine: all addresses share one line, which stays open
                        // until the DNS suffix line or the blank line below ends it.
                        builder.Append("  IP Address: ");
                        foreach (var ai in uai)
                        {
                            // IPv4 entries carry their mask after a slash; IPv6 and other families
                            // print only the address, and each entry ends with a semicolon and a
                            // space.
                            if (ai.Address.AddressFamily == AddressFamily.InterNetwork)
                                builder.AppendFormat("{0}/{1}; ", ai.Address, ai.IPv4Mask);
                            else
                                builder.AppendFormat("{0}; ", ai.Address);
                        }
                    }
                    if (props.IsDnsEnabled)
                        builder.AppendLine("  DNS suffix: {0}", props.DnsSuffix);
                    builder.AppendLine();
                }
            }
            catch (Exception ex)
            {
                // Interfaces already written stay in the output before the exception text.
                builder.AppendLine(ex.ToString());
            }
            return builder.ToString();
        }

        /// <summary>
        /// Concatenates the three reports between separators; each report already ends with a
        /// newline, so AppendLine adds a blank line after each one.
        /// </summary>
        public static string GetInfo()
        {
            var builder = new StringBuilder();
            builder.AppendLine();
            builder.AppendLine("==========================================================================");
            builder.AppendLine(GetProductInfo());
            builder.AppendLine(GetOperatingSystemInfo());
            builder.AppendLine(ShowNetworkInterfaces());
            builder.AppendLine("--------------------------------------------------------------------------");
            return builder.ToString();
        }
    }

    /// <summary>
    /// Two overloads let a format string and its arguments be appended as one finished line; the
    /// single-object overload is chosen for one argument, the params overload for several.
    /// </summary>
    static class StringBuilderEx
    {
        public static StringBuilder AppendLine(this StringBuilder builder, string format, params object[] args)
        {
            // AppendFormat writes the formatted text, then AppendLine adds the environment's
            // newline.
            builder.AppendFormat(format, args).AppendLine();
            return builder;
        }

        public static StringBuilder AppendLine(this StringBuilder builder, string format, object arg0)
        {
            builder.AppendFormat(format, arg0).AppendLine();
            return builder;
        }
    }
}
