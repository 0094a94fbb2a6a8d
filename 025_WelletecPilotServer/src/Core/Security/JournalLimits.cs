/*
 * Bounds journal events before they are stored. User and admin actions are rebuilt with their text
 * fields truncated, and their protobuf detail payloads are decoded, shrunk and re-encoded under
 * configurable limits. Shrink walks an object graph by reflection over ProtoMember properties and
 * charges a shared Budget for every node, string and byte array, cutting strings, lists and depth
 * once the budget or limits are exhausted. When a payload can't be decoded or still exceeds the
 * byte cap, a per-type placeholder from Factories is serialized instead, and for user actions the
 * error string is prefixed with the Omitted marker. Limits are read from ServerInputLimits.Current
 * on each use.
 */
using System; using System.Collections; using System.Collections.Concurrent; using System.Collections.Generic; using System.IO; using System.Linq; using System.Reflection; using System.Text; using Welletec.Pilot.DataClasses; using Welletec.Pilot.Transport; using ProtoBuf;
 namespace Welletec.Pilot.Server.Core.Security
 {
 	public static class JournalLimits
 	{
 		/// <summary>
 		/// Written into placeholder objects and prefixed to error strings whenever details are
 		/// dropped.
 		/// </summary>
 		public const string Omitted = "[journal details omitted: input limit or invalid data]";
 		public static int MaxTitleLength { get { return ServerInputLimits.Current.MaxJournalTitleLength; } }
 		public static int MaxAdditionalBytes { get { return ServerInputLimits.Current.MaxJournalAdditionalBytes; } }
 		public static int MaxEventBytes { get { return ServerInputLimits.Current.MaxJournalEventBytes; } }
 		static int MaxDetailText { get { return ServerInputLimits.Current.MaxJournalDetailTextLength; } }
 		/// <summary>
 		/// One factory per supported details type. SerializeDetails rejects any type that is
 		/// missing here, and NormalizeDetails indexes this table with every type that DetailsType
 		/// and the admin Normalize return. Placeholders put Omitted into a string field wherever
 		/// the type has one.
 		/// </summary>
 		static readonly Dictionary<Type, Func<object>> Factories = new Dictionary<Type, Func<object>>
 		{
 			[typeof(DAttributeChangingAdditional)] = () => new DAttributeChangingAdditional { AttributesChangeData = new[] { new AttributeChangeData { Name = Omitted } } },
 			[typeof(DConsumedLicenseActionAdditional)] = () => new DConsumedLicenseActionAdditional(),
 			[typeof(DAuthenticationErrorAdditional)] = () => new DAuthenticationErrorAdditional { Login = Omitted },
 			[typeof(DTaskStatusChangingAdditional)] = () => new DTaskStatusChangingAdditional(),
 			[typeof(DPositionChangeAdditional)] = () => new DPositionChangeAdditional { AdminLogin = Omitted },
 			[typeof(DAccessChangingActionAdditional)] = () => new DAccessChangingActionAdditional(),
 			[typeof(DSecretStatusChangingAdditional)] = () => new DSecretStatusChangingAdditional(),
 			[typeof(DSnapshotsDeletionAdditional)] = () => new DSnapshotsDeletionAdditional(),
 			[typeof(DFileReadAdditional)] = () => new DFileReadAdditional(),
 			[typeof(DMetadataChangedAdditional)] = () => new DMetadataChangedAdditional { AdminLogin = Omitted },
 			[typeof(DPersonChangedAdditional)] = () => new DPersonChangedAdditional { ChangedBy = Omitted },
 			[typeof(DFailedAdminActionAdditional)] = () => new DFailedAdminActionAdditional { ExceptionMessage = Omitted },
 			[typeof(DAdminChangedAdditional)] = () => new DAdminChangedAdditional { UserName = Omitted, DisplayName = Omitted, OldUserName = Omitted, OldDisplayName = Omitted },
 		};
 		/// <summary>
 		/// Caches the ProtoMember properties of each type, in a concurrent dictionary so it can be
 		/// filled from several threads.
 		/// </summary>
 		static readonly ConcurrentDictionary<Type, PropertyInfo[]> Contracts = new ConcurrentDictionary<Type, PropertyInfo[]>();
 		/// <summary>
 		/// An approximate byte cost, accumulated over one shrink pass; every top-level call starts
 		/// a new Budget, so separate passes don't share spending.
 		/// </summary>
 		sealed class Budget
 		{
 			public int Bytes;
 			/// <summary>
 			/// Clamped at zero once overspent; for example, a limit of 1000 with Bytes at 1040
 			/// gives 0.
 			/// </summary>
 			public int Remaining { get { return Math.Max(0, ServerInputLimits.Current.MaxJournalDetailBudgetBytes - Bytes); } }
 		}
 		public static void SetAdditionalDataBounded<T>(this DUserAction action, T value)
 		{
 			bool omitted;
 			action.AdditionalInfo = SerializeDetails(value, out omitted);
 			if (omitted) action.ErrorString = Mark(action.ErrorString);
 		}
 		public static byte[] SerializeAdminDetails<T>(T value)
 		{
 			bool omitted;
 			return SerializeDetails(value, out omitted);
 		}
 		static byte[] SerializeDetails<T>(T value, out bool omitted)
 		{
 			var type = typeof(T);
 			if (!Factories.ContainsKey(type)) throw new ArgumentException("Unsupported journal details contract.");
 			// A null value still produces bytes (the placeholder) and reports omitted.
 			if (value == null) { omitted = true; return Serialize(Factories[type]()); }
 			omitted = false;
 			// After shrinking, the encoded size can still exceed MaxAdditionalBytes, and
 			// SerializeShrunk handles that case.
 			return SerializeShrunk(Shrink(value, 0, new Budget()), type, ref omitted);
 		}
 		static byte[] SerializeShrunk(object value, Type type, ref bool omitted)
 		{
 			try { return Serialize(value); }
 			catch (InvalidDataException) { omitted = true; return Serialize(Factories[type]()); }
 		}
 		static byte[] Serialize(object value)
 		{
 			using (var stream = new MemoryStream())
 			{
 				Serializer.NonGeneric.Serialize(stream, value);
 				// SerializeShrunk and NormalizeDetails catch this exception and fall back to the
 				// placeholder.
 				if (stream.Length > MaxAdditionalBytes) throw new InvalidDataException("Journal details budget invariant.");
 				return stream.ToArray();
 			}
 		}
 		static object Shrink(object value, int depth, Budget budget)
 		{
 			if (value == null) return null;
 			// Every non-null node costs 16 bytes, even one that is then pruned for depth, so wide
 			// or deep graphs use up the budget.
 			budget.Bytes += 16;
 			// Past the maximum depth, the whole subtree is replaced by null.
 			if (depth > ServerInputLimits.Current.MaxJournalDetailDepth) return null;
 			var text = value as string;
 			if (text != null) return ShrinkText(text, budget);
 			var bytes = value as byte[];
 			if (bytes != null)
 			{
 				// Byte arrays are all or nothing: one that doesn't fit becomes empty rather than
 				// truncated.
 				if (bytes.Length > budget.Remaining) return new byte[0];
 				budget.Bytes += bytes.Length;
 				return bytes;
 			}
 			var type = value.GetType();
 			// Simple values are kept as they are, costing only the 16 bytes charged above.
 			if (type.IsPrimitive || type.IsEnum || value is Guid || value is DateTime || value is decimal) return value;
 			var enumerable = value as IEnumerable;
 			// Strings and byte arrays have already been handled, so any other enumerable is
 			// treated as a list.
 			if (enumerable != null) return ShrinkList(enumerable, type, depth, budget);
 			return ShrinkContract(value, type, depth, budget);
 		}
 		static string ShrinkText(string text, Budget budget)
 		{
 			// Charges 3 bytes per UTF-16 unit as the UTF-8 worst case. For example, with Remaining
 			// 300 and MaxDetailText 1000 the limit is 100, so a 250-char string becomes a preview
 			// of at most 100 chars, charging at most 300.
 			var limit = Math.Min(MaxDetailText, budget.Remaining / 3);
 			if (text.Length <= limit) { budget.Bytes += 3 * text.Length; return text; }
 			// Once the budget is spent, any further strings become empty.
 			if (limit < 1) return string.Empty;
 			var preview = JournalText.Preview(text, limit);
 			budget.Bytes += 3 * preview.Length;
 			return preview;
 		}
 		static object ShrinkList(IEnumerable items, Type type, int depth, Budget budget)
 		{
 			// A non-generic enumerable gets a null item type, and Materialize then returns null,
 			// dropping the value.
 			var itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments().FirstOrDefault();
 			var kept = new List<object>();
 			var changed = false; var count = 0;
 			foreach (var item in items)
 			{
 				// Stops at the item-count limit or when the budget runs out; with a limit of 100,
 				// the first 100 items are kept and the 101st sets changed.
 				if (++count > ServerInputLimits.Current.MaxJournalDetailItemCount || budget.Remaining <= 0) { changed = true; break; }
 				kept.Add(Shrink(item, depth + 1, budget));
 			}
 			if (changed && itemType != null)
 			{
 				// One extra item is appended to show the list was cut, if the item type can carry
 				// the marker text.
 				var marker = Marker(itemType);
 				if (marker != null) kept.Add(marker);
 			}
 			return Materialize(kept, type, itemType);
 		}
 		static object Marker(Type itemType)
 		{
 			// A marker needs a parameterless constructor and a writable string ProtoMember
 			// property; the first such property receives Omitted.
 			if (itemType.IsPrimitive || itemType.IsEnum || itemType == typeof(string) || itemType.GetConstructor(Type.EmptyTypes) == null) return null;
 			var item = Activator.CreateInstance(itemType);
 			var property = ProtoProperties(itemType).FirstOrDefault(p => p.PropertyType == typeof(string) && p.CanWrite);
 			if (property == null) return null;
 			property.SetValue(item, Omitted);
 			return item;
 		}
 		static object Materialize(List<object> kept, Type type, Type itemType)
 		{
 			// Arrays are rebuilt as arrays of the element type, and every other enumerable becomes
 			// a List of the item type.
 			if (itemType == null) return null;
 			if (type.IsArray)
 			{
 				var array = Array.CreateInstance(itemType, kept.Count);
 				for (var i = 0; i < kept.Count; i++) array.SetValue(kept[i], i);
 				return array;
 			}
 			var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
 			foreach (var item in kept) list.Add(item);
 			return list;
 		}
 		static object ShrinkContract(object value, Type type, int depth, Budget budget)
 		{
 			// A type without a parameterless constructor is returned unchanged, and its members
 			// are neither shrunk nor charged.
 			if (type.GetConstructor(Type.EmptyTypes) == null) return value;
 			var result = Activator.CreateInstance(type);
 			// Only ProtoMember properties are copied, so all others keep the values the
 			// constructor set.
 			foreach (var property in ProtoProperties(type))
 			{
 				var propertyValue = property.GetValue(value);
 				if (propertyValue == null) continue;
 				var reduced = Shrink(propertyValue, depth + 1, budget);
 				// A read-only collection property is filled by adding items into the instance that
 				// the constructor created.
 				if (property.CanWrite) property.SetValue(result, reduced);
 				else
 				{
 					var target = property.GetValue(result) as IList;
 					var source = reduced as IEnumerable;
 					if (target != null && source != null) foreach (var item in source) target.Add(item);
 				}
 			}
 			return result;
 		}
 		static PropertyInfo[] ProtoProperties(Type type)
 		{
 			return Contracts.GetOrAdd(type, t => t.GetProperties().Where(p => p.IsDefined(typeof(ProtoMemberAttribute), true)).ToArray());
 		}
 		static Type DetailsType(EventKind kind)
 		{
 			// Maps each user event kind to its details contract; any other kind gets null, and
 			// NormalizeDetails then drops its payload.
 			switch (kind)
 			{
 				case EventKind.AttributeChanging: return typeof(DAttributeChangingAdditional);
 				case EventKind.AccessChanging:
 					return typeof(DAccessChangingActionAdditional);
 				case EventKind.LicenseConsuming:
 				case EventKind.LicenseReleasing: return typeof(DConsumedLicenseActionAdditional);
 				case EventKind.AuthenticationError: return typeof(DAuthenticationErrorAdditional);
 				case EventKind.TaskStatusChanging: return typeof(DTaskStatusChangingAdditional);
 				case EventKind.PositionChanged: return typeof(DPositionChangeAdditional);
 				case EventKind.SecretStatusChanging: return typeof(DSecretStatusChangingAdditional);
 				case EventKind.SnapshotsDeletion: return typeof(DSnapshotsDeletionAdditional);
 				case EventKind.FileRead: return typeof(DFileReadAdditional);
 				case EventKind.MetadataChanged: return typeof(DMetadataChangedAdditional);
 				case EventKind.PersonChanged: return typeof(DPersonChangedAdditional);
 				default: return null;
 			}
 		}
 		static byte[] NormalizeDetails(byte[] data, Type type, out bool omitted)
 		{
 			omitted = false;
 			// With no contract, a non-empty payload is dropped and flagged; a null or empty one
 			// returns null without a flag.
 			if (type == null) { omitted = data != null && data.Length != 0; return null; }
 			try
 			{
 				// Null or oversized data for a kind that has a contract goes to the placeholder
 				// through the catch below.
 				if (data == null || data.Length > MaxAdditionalBytes) throw new InvalidDataException();
 				// Decoding is bounded by both the byte limit and the depth limit.
 				var decoded = BoundedProtoInput.Deserialize(data, type, MaxAdditionalBytes, ServerInputLimits.Current.MaxJournalDetailDepth);
 				var value = Shrink(decoded, 0, new Budget());
 				var attributes = value as DAttributeChangingAdditional;
 				// Attribute details without a change list are replaced by the placeholder.
 				if (attributes != null && attributes.AttributesChangeData == null) throw new InvalidDataException();
 				return SerializeShrunk(value, type, ref omitted);
 			}
 			catch (Exception exc) when (exc is InvalidDataException || exc is ProtoException || exc is EndOfStreamException || exc is ArgumentException || exc is OverflowException || exc is InputLimitExceededException)
 			{
 				omitted = true;
 				return Serialize(Factories[type]());
 			}
 		}
 		static string Mark(string error)
 		{
 			// Leaves room for the 54-char marker and a space. A null error gives the marker
 			// followed by a trailing space, and a MaxErrorLength of 55 or less makes Preview
 			// throw.
 			return Omitted + " " + JournalText.Preview(error, JournalText.MaxErrorLength - Omitted.Length - 1);
 		}
 		public static DUserAction Normalize(DUserAction value)
 		{
 			if (value == null) throw new ArgumentNullException("value");
 			bool omitted;
 			var details = NormalizeDetails(value.AdditionalInfo, DetailsType(value.EventKind), out omitted);
 			// A new object is built that carries only the listed fields, with each text field cut
 			// to its own limit.
 			var result = new DUserAction
 			{
 				Id = value.Id,
 				PersonId = value.PersonId,
 				ServerDateTime = value.ServerDateTime,
 				EventKind = value.EventKind,
 				ObjectId = value.ObjectId,
 				ObjectTypeId = value.ObjectTypeId,
 				ChangesetId = value.ChangesetId,
 				AdditionalInfo = details,
 				Ip = JournalText.Preview(value.Ip, JournalText.MaxAddressLength),
 				ObjectTitle = JournalText.Preview(value.ObjectTitle, MaxTitleLength)
 			};
 			result.ErrorString = omitted ? Mark(value.ErrorString) : JournalText.Preview(value.ErrorString, JournalText.MaxErrorLength);
 			result.PluginAdditional = JournalText.Preview(value.PluginAdditional, JournalText.MaxPluginLength);
 			// If the rebuilt event still exceeds the event limit, this throws instead of returning
 			// it.
 			if (EventBytes(result) > MaxEventBytes) throw new InvalidDataException("Journal event budget invariant.");
 			return result;
 		}
 		public static long EventBytes(DUserAction value)
 		{
 			// A fixed overhead of 256 plus the payload length and the text cost reported by
 			// InputBudget.TextBytes.
 			return 256L + (value.AdditionalInfo == null ? 0 : value.AdditionalInfo.Length)
 				+ InputBudget.TextBytes(value.Ip) + InputBudget.TextBytes(value.ObjectTitle)
 				+ InputBudget.TextBytes(value.ErrorString) + InputBudget.TextBytes(value.PluginAdditional);
 		}
 		public static DAdminAction Normalize(DAdminAction value)
 		{
 			if (value == null) throw new ArgumentNullException("value");
 			Type type = null;
 			// Only FailedLogin and the admin added, removed and changed kinds carry details; for
 			// other kinds the type stays null, so any payload is dropped.
 			if (value.EventKind == AdminEventKind.FailedLogin) type = typeof(DFailedAdminActionAdditional);
 			if (value.EventKind == AdminEventKind.AdminAdded || value.EventKind == AdminEventKind.AdminRemoved || value.EventKind == AdminEventKind.AdminChanged) type = typeof(DAdminChangedAdditional);
 			bool omitted;
 			var result = new DAdminAction { Id = value.Id, EventKind = value.EventKind, ServerDateTime = value.ServerDateTime, UserName = JournalText.Preview(value.UserName, JournalText.MaxLoginLength), Ip = JournalText.Preview(value.Ip, JournalText.MaxAddressLength), AdditionalInfo = NormalizeDetails(value.AdditionalInfo, type, out omitted) };
 			if (EventBytes(result) > MaxEventBytes) throw new InvalidDataException("Journal event budget invariant.");
 			return result;
 		}
 		public static long EventBytes(DAdminAction value)
 		{
 			return 256L + (value.AdditionalInfo == null ? 0 : value.AdditionalInfo.Length) + InputBudget.TextBytes(value.UserName) + InputBudget.TextBytes(value.Ip);
 		}
 	}
 }
