/*
 * Produces bounded text for journal fields. Preview cuts a string to a maximum length and adds a
 * suffix that reports the cut, and Join concatenates plugin results up to the plugin length and
 * item-count limits. Both copy characters through SafeChar, which turns control characters and
 * line or paragraph separators into spaces and lone surrogates into U+FFFD, and both avoid
 * splitting a surrogate pair at the cut.
 */
using System; using System.Collections.Generic; using System.Text;
 namespace Welletec.Pilot.Server.Core.Security
 {
 	public static class JournalText
 	{
 		const string Truncated = " [truncated]";
 		public static int MaxLoginLength { get { return ServerInputLimits.Current.MaxLoginLength; } }
 		public static int MaxErrorLength { get { return ServerInputLimits.Current.MaxJournalErrorLength; } }
 		public static int MaxAddressLength { get { return ServerInputLimits.Current.MaxJournalAddressLength; } }
 		public static int MaxPluginLength { get { return ServerInputLimits.Current.MaxJournalPluginLength; } }
 		public static string Preview(string value, int maxLength)
 		{
 			if (value == null) return null;
 			// The suffix records the original length; a 5000-char value with max 100 gets the
 			// 25-char suffix " [truncated; length=5000]" and keeps 75 chars.
 			var suffix = value.Length > maxLength ? " [truncated; length=" + value.Length + "]" : string.Empty;
 			if (maxLength < 1) throw new ArgumentOutOfRangeException("maxLength");
 			// When the limit is too small for the suffix, a prefix of " [truncated]" is used
 			// instead; maxLength 5 gives " [tru" with no value characters.
 			if (suffix.Length > maxLength) suffix = Truncated.Substring(0, Math.Min(Truncated.Length, maxLength));
 			var count = Math.Min(value.Length, maxLength - suffix.Length);
 			// A high surrogate left at the cut is dropped so that no half pair remains.
 			if (count > 0 && count < value.Length && char.IsHighSurrogate(value[count - 1])) count--;
 			var result = new StringBuilder(count + suffix.Length);
 			for (var i = 0; i < count; i++) result.Append(SafeChar(value, i));
 			return result.Append(suffix).ToString();
 		}
 		public static string Join(IEnumerable<string> values)
 		{
 			var result = new StringBuilder();
 			var first = true; var count = 0;
 			foreach (var value in values)
 			{
 				// Past the item-count limit, the text built so far plus " [truncated]" is cut to
 				// the plugin length.
 				if (++count > ServerInputLimits.Current.MaxJournalPluginResultCount) return Preview(result.ToString() + Truncated, MaxPluginLength);
 				if (!first && !Append(result, Environment.NewLine)) return FinishTruncated(result);
 				first = false;
 				if (value != null && !Append(result, value)) return FinishTruncated(result);
 			}
 			// An empty sequence returns null, while a sequence of only null entries returns an
 			// empty string.
 			return first ? null : result.ToString();
 		}
 		static bool Append(StringBuilder result, string value)
 		{
 			for (var i = 0; i < value.Length; i++)
 			{
 				// The length is checked before each append, so the result never exceeds
 				// MaxPluginLength.
 				if (result.Length == MaxPluginLength) return false;
 				result.Append(SafeChar(value, i));
 			}
 			return true;
 		}
 		static string FinishTruncated(StringBuilder result)
 		{
 			// Shortens the text to make room for the marker, which requires MaxPluginLength to be
 			// above 12.
 			result.Length = MaxPluginLength - Truncated.Length;
 			if (char.IsHighSurrogate(result[result.Length - 1])) result.Length--;
 			return result.Append(Truncated).ToString();
 		}
 		static char SafeChar(string text, int index)
 		{
 			var current = text[index];
 			if (char.IsControl(current) || current == 0x2028 || current == 0x2029) return ' ';
 			// Unpaired surrogates become U+FFFD, so the output is always well-formed UTF-16.
 			if (char.IsHighSurrogate(current) && (index + 1 == text.Length || !char.IsLowSurrogate(text[index + 1])) || char.IsLowSurrogate(current) && (index == 0 || !char.IsHighSurrogate(text[index - 1]))) return '�';
 			return current;
 		}
 	}
 }
