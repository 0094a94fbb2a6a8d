/*
 * Builds a display title for a signing certificate from the distinguished names of its subject and
 * issuer. The constructor loads an optional XML map from issuer CN to a title pattern.
 * GetCertificateTitle picks the pattern for the issuer, or the default pattern, and replaces each
 * {X} placeholder with the matching subject attribute. The T placeholder is resolved through the
 * supplied org-unit provider rather than copied from the subject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.Properties;

namespace Welletec.Pilot.XpsRender.Signatures
{
	public class SignatureTitleFormatter
	{
		/// <summary>
		/// Maps an issuer CN, with quotes stripped, to its title pattern.
		/// </summary>
		private readonly Dictionary<string, string> _certificateSettings = new Dictionary<string, string>();
		private string _defaultCertTitleSettings = "{CN} ({T})";

		public SignatureTitleFormatter(string xmlConfiguration)
		{
			ParseConfiguration(xmlConfiguration);
		}

		public string GetCertificateTitle(string certificateSubject, string certificateIssuer, ISignatureTitleOrgUnitProvider orgUnitProvider)
		{
			// A missing issuer CN becomes an empty string, which matches only a configured entry
			// whose IssuerCN is empty.
			if (!ParseCertificateSubject(certificateIssuer).TryGetValue(CertificateFielsds.CN, out var issuerCN))
				issuerCN = string.Empty;
			var normalized = NormalizeField(issuerCN);

			if(!_certificateSettings.TryGetValue(normalized, out var pattern))
				pattern = _defaultCertTitleSettings;

			var subject = ParseCertificateSubject(certificateSubject);
			var fields = GetFormatFields(pattern);
			var result = pattern;

			// Example: subject "CN=Name, T=7" with the default pattern gives "Name (", then the
			// provider's position for "7", then ")". Placeholders other than T that the subject
			// lacks stay in the title as literal {X}.
			foreach (var format in fields)
			{
				if (format == CertificateFielsds.T)
				{
					subject.TryGetValue(format, out var orgUnitId); 
					// orgUnitId is null when the subject has no T attribute, and the provider is
					// still called.
					var position = orgUnitProvider.GetPosition(orgUnitId);
					result = result.Replace("{" + format + "}", position);
				}
				else if(subject.TryGetValue(format, out var field))
					result = result.Replace("{" + format + "}", field);
			}

			return result;
		}

		private string GetByPattern(string certificateSubject, string pattern)
		{
			string result = "";
			var regex = new Regex(pattern);
			var match = regex.Match(certificateSubject);
			if (match.Success)
				result = match.Value;

			return result;
		}

		private string[] GetFormatFields(string format)
		{
			// Matches every run of ASCII letters, whether inside braces or not, so "{CN} ({T})"
			// yields CN and T.
			const string formatPattern = @"(?!\{)([A-Za-z])+(?<!\})";
			var matches = Regex.Matches(format, formatPattern);
			return matches.OfType<Match>().Select(m => m.Value).ToArray();
		}

		private void ParseConfiguration(string xmlConfiguration)
		{
			if (string.IsNullOrEmpty(xmlConfiguration))
				return;

			var serializer = new XmlSerializer(typeof(XmlCertificatesGroup));

			try
			{
				using (StringReader rdr = new StringReader(xmlConfiguration))
				{
					var result = (XmlCertificatesGroup)serializer.Deserialize(rdr);
					if (result == null || result.Certificates == null)
						return;

					foreach (var item in result.Certificates)
					{
						// A later entry with the same normalized issuer replaces an earlier one.
						var name = NormalizeField(item.IssuerCN);
						_certificateSettings[name] = item.Pattern;
					}
				}
			}
			catch (InvalidOperationException)
			{
				// XmlSerializer reports malformed XML as InvalidOperationException, which is
				// rethrown here as PilotException without the original as its inner exception.
				throw new PilotException(Resources.SignatureTitleSettingsParseError);
			}
		}

		private Dictionary<string, string> ParseCertificateSubject(string subject)
		{
			// Pairs that do not split into exactly a key and a value are dropped, for example a
			// value containing '=' or a quoted comma. For repeated keys the first one wins, so
			// "OU=A, OU=B" keeps A.
			var data = subject.Split(new[]{','},StringSplitOptions.RemoveEmptyEntries)
				.Select(x => x.Split(new[] {'='},StringSplitOptions.RemoveEmptyEntries)).ToList();
			var attributes = new Dictionary<string, string>();
			foreach (var key in data)
			{
				if (key.Length != 2)
					continue;

				var index = key[0].Trim();
				var attr = key[1].Trim();
				if (!attributes.ContainsKey(index))
					attributes.Add(index, attr);
			}

			return attributes;
		}

		private string NormalizeField(string text)
		{
			return text.Replace("\"", string.Empty).Replace("'", string.Empty);
		}
	}

	/// <summary>
	/// The configuration has a certificates root holding certificate elements, each with IssuerCN
	/// and Pattern attributes.
	/// </summary>
	[XmlRoot("certificates")]
	public class XmlCertificatesGroup
	{
		[XmlElement("certificate")]
		public XmlCertificateItem[] Certificates { get; set; }
	}

	[XmlRoot("certificate")]
	public class XmlCertificateItem
	{
		[XmlAttribute]
		public string IssuerCN { get; set; }

		[XmlAttribute]
		public string Pattern { get; set; }
	}

	/// <summary>
	/// Attribute keys usable as placeholders; All yields them in declaration order.
	/// </summary>
	class CertificateFielsds
	{
		public static string CN = "CN";
		public static string SN = "SN";
		public static string G = "G";
		public static string GN = "GN";
		public static string O = "O";
		public static string OU = "OU";
		public static string DC = "DC";
		public static string T = "T";
		public static string L = "L";
		public static string S = "S";
		public static string C = "C";
		public static string E = "E";
		public static string STREET = "STREET";

		public static IEnumerable<string> All()
		{
			yield return CN; 
			yield return SN; 
			yield return G; 
			yield return GN; 
			yield return O; 
			yield return OU; 
			yield return DC; 
			yield return T; 
			yield return L; 
			yield return S; 
			yield return C; 
			yield return E; 
			yield return STREET; 
		}
	}
}
