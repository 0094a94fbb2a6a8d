/*
 * Enforces configurable size limits on client-supplied data graphs before the server stores them,
 * throwing PilotServerException at the first breach. Public Validate overloads hand a root object
 * to Root, which creates a fresh Budget and calls the matching Visit overload. Each Visit counts
 * its node, checks its strings, byte arrays and collection sizes through the Budget, and recurses
 * into child objects between Enter and Leave calls, so a failure can report a dotted path such as
 * input.Changes[].New.Attributes.value.StrValue. The Budget holds the state for one walk: a path
 * stack that bounds depth, a node count, and a running byte estimate capped by MaxBatchBytes.
 * Every limit is read from ServerInputLimits.Current at the moment of each check.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Utils;
using Welletec.Pilot.Server.Core;
using System;
using System.Collections.Generic;
using System.Text;
namespace Welletec.Pilot.Server.Security {
	internal static class PersistedInputValidator {
		/// <summary>
		/// Each limit is re-read from ServerInputLimits.Current on every access, so a change to the
		/// current limits applies from the next check onward.
		/// </summary>
		public static int MaxTextLength => ServerInputLimits.Current.MaxTextLength;
		public static int MaxNameLength => ServerInputLimits.Current.MaxNameLength;
		public static int MaxCommandNameLength => ServerInputLimits.Current.MaxCommandNameLength;
		public static int MaxSettingsLength => ServerInputLimits.Current.MaxSettingsLength;
		public static int MaxBinaryBytes => ServerInputLimits.Current.MaxBinaryBytes;
		public static int MaxBatchBytes => ServerInputLimits.Current.MaxBatchBytes;
		public static int MaxCollectionCount => ServerInputLimits.Current.MaxCollectionCount;
		public static int MaxChangeCount => ServerInputLimits.Current.MaxChangeCount;
		/// <summary>
		/// Maps a text category to its maximum length, measured by string.Length in UTF-16 chars.
		/// Kind.Text and any unmapped value fall back to MaxTextLength. Login is the one limit
		/// taken from AuthenticationInputLimits instead of ServerInputLimits.
		/// </summary>
		internal static int LimitOf(Kind kind) {
			switch (kind) {
			case Kind.Name: return MaxNameLength;
			case Kind.Contact: return ServerInputLimits.Current.MaxContactLength;
			case Kind.Comment: return ServerInputLimits.Current.MaxCommentLength;
			case Kind.Login: return AuthenticationInputLimits.MaxLoginLength;
			case Kind.Settings: return MaxSettingsLength;
			case Kind.Configuration: return ServerInputLimits.Current.MaxConfigurationLength;
			case Kind.MessageText: return ServerInputLimits.Current.MaxMessageTextLength;
			default: return MaxTextLength;
			}
		}
		/// <summary>
		/// These single-value checks create no Budget. Null passes, and only a length strictly
		/// greater than the limit fails, so a value exactly at the limit is accepted.
		/// </summary>
		public static void String(string value, int limit, string field) {
			if (value != null && value.Length > limit) Fail(field, limit, value.Length);
		}
		public static void Bytes(byte[] value, int limit, string field) {
			if (value != null && value.Length > limit) Fail(field, limit, value.Length);
		}
		public static void Count(int value, int limit, string field) {
			if (value > limit) Fail(field, limit, value);
		}
		/// <summary>
		/// Every limit breach is thrown from here. The message carries the field or path, the limit
		/// and the observed value. The long parameters let byte totals beyond int range be
		/// reported.
		/// </summary>
		private static void Fail(string field, long limit, long actual) => throw new PilotServerException($"InputLimitExceeded: field={field}; limit={limit}; actual={actual}.");
		/// <summary>
		/// Unlike Validate, which accepts null silently, this rejects a null changeset. It checks
		/// the top-level change count against MaxChangeCount first, then runs the full graph walk,
		/// where Changes is checked again against MaxCollectionCount.
		/// </summary>
		public static void Changeset(DChangesetData value) { if (value == null) throw new ArgumentNullException(nameof(value)); if (value.Changes != null && value.Changes.Count > MaxChangeCount) Fail("Changes", MaxChangeCount, value.Changes.Count); Validate(value); }
		/// <summary>
		/// Each overload validates one root type. Root ignores null and gives the walk its own
		/// Budget, so the depth, node and byte limits apply per call and do not accumulate across
		/// calls.
		/// </summary>
		public static void Validate(DChangesetData value) => Root(value, Visit);
		public static void Validate(DObject value) => Root(value, Visit);
		public static void Validate(DMetadata value) => Root(value, Visit);
		public static void Validate(MType value) => Root(value, Visit);
		public static void Validate(DSettingsChange value) => Root(value, Visit);
		public static void Validate(DSearchDefinition value) => Root(value, Visit);
		public static void Validate(DPersonUpdateInfo value) => Root(value, Visit);
		public static void Validate(SelfIdentity value) => Root(value, Visit);
		public static void Validate(DCounter value) => Root(value, Visit);
		public static void Validate(DOrganisationUnitChangeset value) => Root(value, Visit);
		public static void Validate(DOrganisationUnitUpdateInfo value) => Root(value, Visit);
		public static void Validate(DPersonChangeset value) => Root(value, Visit);
		public static void Validate(DExternalTask value) => Root(value, Visit);
		public static void Validate(DNotificationChangeset value) => Root(value, Visit);
		public static void Validate(DMessage value) => Root(value, Visit);
		public static void Validate(DTextMessageData value) => Root(value, Visit);
		public static void Validate(DChat value) => Root(value, Visit);
		public static void Validate(DChatChange value) => Root(value, Visit);
		public static void Validate(DChatMembersData value) => Root(value, Visit);
		public static void Validate(DChatRelation value) => Root(value, Visit);
		/// <summary>
		/// Validates a sequence of rules under one shared Budget, so node and byte totals
		/// accumulate across all the rules. A null sequence is accepted.
		/// </summary>
		public static void Validate(IEnumerable<DRule> value) {
			if (value == null) return;
			var budget = new Budget(); var n = 0;
			// Items are counted while the sequence is enumerated, so a lazy sequence needs no
			// Count. With MaxCollectionCount 100, the 101st rule fails with actual 101 before it
			// is visited. Each rule is visited under a [] segment, so errors read like
			// input[].FileExtension.
			foreach (var rule in value) { if (++n > MaxCollectionCount) Fail("input.Count", MaxCollectionCount, n); budget.Enter("[]"); Visit(rule, budget); budget.Leave(); }
		}
		/// <summary>
		/// Holds the mutable state of one walk. Every Enter or EnterItem must be matched by a Leave
		/// so the reported path stays accurate.
		/// </summary>
		sealed class Budget {
			readonly List<string> _path = new List<string>();
			/// <summary>
			/// _bytes is an estimate, not a serialized size. It adds 16 per node, string, byte
			/// array or scalar element, plus the UTF-8 length of each string and the raw length of
			/// each byte array. Item marks collection elements in the path.
			/// </summary>
			private long _bytes; private int _nodes; private const string Item = "[]";
			public long Bytes => _bytes;
			public void Enter(string member) => Push(member); public void EnterItem() => Push(Item);
			/// <summary>
			/// Depth counts path segments, not objects, so an element inside a collection costs two
			/// levels: the member name plus []. With MaxGraphDepth 3, the path A, [], B passes, but
			/// pushing a fourth segment fails with actual 4.
			/// </summary>
			private void Push(string segment) { _path.Add(segment); var max = ServerInputLimits.Current.MaxGraphDepth; if (_path.Count > max) Fail("depth", max, _path.Count); }
			/// <summary>
			/// Visit methods return early only before entering a segment, so on success every push
			/// is popped. On failure the exception ends the walk and the Budget is dropped.
			/// </summary>
			public void Leave() => _path.RemoveAt(_path.Count - 1);
			/// <summary>
			/// Counts one object and charges 16 bytes for it. The node limit is checked before the
			/// byte charge, so a node-count breach is reported as nodes rather than BatchBytes.
			/// </summary>
			public void Node() { var max = ServerInputLimits.Current.MaxGraphNodeCount; if (++_nodes > max) Fail("nodes", max, _nodes); Add(16); }
			public void Text(string value, Kind kind, string member) => Text(value, kind, member, false);
			/// <summary>
			/// Enters the member and checks the element count before visiting any element. An
			/// oversized element is reported at the element path, such as input.ArrayValue[] for a
			/// DValue root.
			/// </summary>
			public void Texts(ICollection<string> value, Kind kind, string member) { if (value == null) return; Enter(member); Items(value.Count); foreach (var item in value) { EnterItem(); Text(item, kind, null, true); Leave(); } Leave(); }
			/// <summary>
			/// Null strings cost nothing. The 16-byte overhead is charged before the length check,
			/// and the limit applies to UTF-16 chars. Only after that are UTF-8 bytes added. For
			/// example, a 10-char string of 3-byte characters passes a 10-char limit but adds 16 +
			/// 30 bytes to the batch.
			/// </summary>
			private void Text(string value, Kind kind, string member, bool element) { if (value == null) return; Add(16); var limit = LimitOf(kind); if (value.Length > limit) Fail(element ? Path() : Path(member), limit, value.Length); Add(Encoding.UTF8.GetByteCount(value)); }
			public void Binaries(ICollection<byte[]> value, string member) { if (value == null) return; Enter(member); Items(value.Count); foreach (var item in value) { EnterItem(); Binary(item, null, true); Leave(); } Leave(); }
			public void Binary(byte[] value, string member) => Binary(value, member, false);
			/// <summary>
			/// All byte arrays share one limit, MaxBinaryBytes, whatever the member. An accepted
			/// array adds its full length plus 16 to the batch total.
			/// </summary>
			private void Binary(byte[] value, string member, bool element) { if (value == null) return; Add(16); var limit = MaxBinaryBytes; if (value.Length > limit) Fail(element ? Path() : Path(member), limit, value.Length); Add(value.Length); }
			/// <summary>
			/// Scalar collections are only counted: each element costs a flat 16 bytes and is not
			/// inspected, so 50 ids add 800 bytes. The member is entered only so that a count
			/// failure reports input.&lt;member&gt;.Count.
			/// </summary>
			public void Scalars<T>(ICollection<T> value, string member) { if (value == null) return; Enter(member); Items(value.Count); Add(16L * value.Count); Leave(); }
			/// <summary>
			/// Fails with the current path plus .Count. Callers invoke it after entering the
			/// collection member, so the path names that member.
			/// </summary>
			public void Items(int count) { if (count > MaxCollectionCount) Fail(Path("Count"), MaxCollectionCount, count); }
			private string Path(string member) => Path() + "." + member;
			/// <summary>
			/// Builds the report path from the stack. Member segments get a leading dot and []
			/// segments attach directly, so the stack Changes, [], Old gives input.Changes[].Old.
			/// </summary>
			private string Path() { var sb = new StringBuilder("input"); foreach (var s in _path) { if (s != Item) sb.Append('.'); sb.Append(s); } return sb.ToString(); }
			/// <summary>
			/// The running total is checked after every addition, so the walk stops at the first
			/// charge that crosses MaxBatchBytes rather than after the whole graph.
			/// </summary>
			private void Add(long size) { _bytes += size; if (_bytes > MaxBatchBytes) Fail("BatchBytes", MaxBatchBytes, _bytes); }
		}
		/// <summary>
		/// Categories of text that select a length limit in LimitOf. Text is the general fallback.
		/// </summary>
		internal enum Kind { Text, Name, Contact, Comment, Login, Settings, Configuration, MessageText }
		/// <summary>
		/// A null root passes without creating a Budget; otherwise the visitor receives a fresh
		/// one.
		/// </summary>
		static void Root<T>(T value, Action<T, Budget> visit) where T : class { if (value != null) visit(value, new Budget()); }
		/// <summary>
		/// The reason uses the comment limit. The Changes count is checked before any change is
		/// visited, and with no Changes list the walk ends here.
		/// </summary>
		static void Visit(DChangesetData value, Budget b) { if (value == null) return; b.Node(); b.Text(value.Reason, Kind.Comment, nameof(value.Reason)); if (value.Changes == null) return; b.Enter(nameof(value.Changes)); b.Items(value.Changes.Count); foreach (var item in value.Changes) { b.EnterItem(); Visit(item, b); b.Leave(); } b.Leave(); }
		/// <summary>
		/// Old and New each get their own path segment, so a failure reports which side broke the
		/// limit.
		/// </summary>
		static void Visit(DChange value, Budget b) { if (value == null) return; b.Node(); b.Enter("Old"); Visit(value.Old, b); b.Leave(); b.Enter("New"); Visit(value.New, b); b.Leave(); }
		/// <summary>
		/// The byte total is recorded before this object's node is charged. After all its
		/// attributes, snapshots, access records, children, relations, scalar lists and nested
		/// infos are charged, the difference is this object's own cost. That difference is checked
		/// against MaxObjectBytes only at the end, whereas the batch cap is checked along the way.
		/// Attribute keys use the name limit and are reported under Attributes.key without an
		/// element marker; values sit under Attributes.value.
		/// </summary>
		static void Visit(DObject value, Budget b) { if (value == null) return; var start = b.Bytes; b.Node(); if (value.Attributes != null) { b.Enter("Attributes"); b.Items(value.Attributes.Count); foreach (var item in value.Attributes) { b.Text(item.Key, Kind.Name, "key"); b.Enter("value"); Visit(item.Value, b); b.Leave(); } b.Leave(); } b.Enter(nameof(value.PreviousFileSnapshots)); b.Items(Size(value.PreviousFileSnapshots)); if (value.PreviousFileSnapshots != null) foreach (var item in value.PreviousFileSnapshots) { b.EnterItem(); Visit(item, b); b.Leave(); } b.Leave(); b.Enter(nameof(value.Access)); b.Items(Size(value.Access)); if (value.Access != null) foreach (var item in value.Access) { b.EnterItem(); Visit(item, b); b.Leave(); } b.Leave(); b.Enter(nameof(value.Children)); b.Items(Size(value.Children)); if (value.Children != null) foreach (var item in value.Children) { b.EnterItem(); Visit(item, b); b.Leave(); } b.Leave(); b.Enter(nameof(value.Relations)); b.Items(Size(value.Relations)); if (value.Relations != null) foreach (var item in value.Relations) { b.EnterItem(); Visit(item, b); b.Leave(); } b.Leave(); b.Scalars(value.Subscribers, nameof(value.Subscribers)); b.Scalars(value.Context, nameof(value.Context)); b.Scalars(value.HistoryItems, nameof(value.HistoryItems)); b.Enter(nameof(value.ActualFileSnapshot)); Visit(value.ActualFileSnapshot, b); b.Leave(); b.Enter(nameof(value.StateInfo)); Visit(value.StateInfo, b); b.Leave(); b.Enter(nameof(value.SecretInfo)); Visit(value.SecretInfo, b); b.Leave(); var max = ServerInputLimits.Current.MaxObjectBytes; if (b.Bytes - start > max) Fail("ObjectBytes", max, b.Bytes - start); }
		/// <summary>
		/// A value can carry several payloads at once, and each present one is checked and charged
		/// independently.
		/// </summary>
		static void Visit(DValue value, Budget b) { if (value == null)return; b.Node(); b.Text(value.StrValue, Kind.Text, nameof(value.StrValue)); b.Texts(value.ArrayValue, Kind.Text, nameof(value.ArrayValue)); b.Binary(value.ArrayByteValue, nameof(value.ArrayByteValue)); b.Scalars(value.ArrayIntValue, nameof(value.ArrayIntValue)); }
		/// <summary>
		/// The reason uses the comment limit. With no Files list, nothing more is walked.
		/// </summary>
		static void Visit(DFilesSnapshot value, Budget b) { if (value == null) return; b.Node(); b.Text(value.Reason, Kind.Comment, nameof(value.Reason)); if (value.Files == null) return; b.Enter("Files"); b.Items(value.Files.Count); foreach (var item in value.Files) { b.EnterItem(); Visit(item, b); b.Leave(); } b.Leave(); }
		/// <summary>
		/// InjectedFiles are counted as scalars, while signature requests are walked one by one
		/// with their texts and signs checked.
		/// </summary>
		static void Visit(DFile value, Budget b) { if (value == null) return; b.Node(); b.Text(value.Name, Kind.Name, nameof(value.Name)); b.Enter(nameof(value.Body)); Visit(value.Body, b); b.Leave(); b.Scalars(value.InjectedFiles, nameof(value.InjectedFiles)); b.Enter(nameof(value.SignatureRequests)); b.Items(Size(value.SignatureRequests)); if (value.SignatureRequests != null) foreach (var item in value.SignatureRequests) { b.EnterItem(); Visit(item, b); b.Leave(); } b.Leave(); }
		/// <summary>
		/// Md5Old is a general text field. Md5 is charged as one node under its own path segment.
		/// </summary>
		static void Visit(DFileBody value, Budget b) { if (value == null) return; b.Node(); b.Text(value.Md5Old, Kind.Text, nameof(value.Md5Old)); b.Enter(nameof(value.Md5)); Visit(value.Md5, b); b.Leave(); }
		/// <summary>
		/// Adds only a node; the contents are neither inspected nor charged.
		/// </summary>
		static void Visit(Md5 value, Budget b) { b.Node(); }
		static void Visit(DSignatureRequest value, Budget b) { if (value == null) return; b.Node(); b.Text(value.Role, Kind.Text, nameof(value.Role)); b.Text(value.RequestedSigner, Kind.Text, nameof(value.RequestedSigner)); b.Text(value.PublicKeyOid, Kind.Text, nameof(value.PublicKeyOid)); b.Texts(value.Signs, Kind.Text, nameof(value.Signs)); }
		/// <summary>
		/// Each access record costs two nodes, one for the record and one for its Access, plus 16
		/// bytes per type id.
		/// </summary>
		static void Visit(AccessRecord value, Budget b) { b.Node(); b.Enter(nameof(value.Access)); Visit(value.Access, b); b.Leave(); }
		static void Visit(Access value, Budget b) { b.Node(); b.Scalars(value.TypeIds, nameof(value.TypeIds)); }
		/// <summary>
		/// Children, state info and secret info are each charged as a single node without
		/// inspecting their fields.
		/// </summary>
		static void Visit(DChild value, Budget b) { b.Node(); }
		static void Visit(DStateInfo value, Budget b) { if (value == null) return; b.Node(); }
		static void Visit(SecretInfo value, Budget b) { b.Node(); }
		static void Visit(DRelation value, Budget b) { b.Node(); b.Text(value.Name, Kind.Name, nameof(value.Name)); }
		/// <summary>
		/// Walks the cache and the four metadata lists. Each list's count is checked before its
		/// elements are visited, with Size treating null as 0.
		/// </summary>
		static void Visit(DMetadata value, Budget b) { if (value == null) return; b.Node(); b.Enter(nameof(value.Cache)); Visit(value.Cache, b); b.Leave(); b.Enter(nameof(value.Types)); b.Items(Size(value.Types)); if (value.Types != null) foreach (var item in value.Types) { b.EnterItem(); Visit(item, b); b.Leave(); } b.Leave(); b.Enter(nameof(value.UserStates)); b.Items(Size(value.UserStates)); if (value.UserStates != null) foreach (var item in value.UserStates) { b.EnterItem(); Visit(item, b); b.Leave(); } b.Leave(); b.Enter(nameof(value.StateMachines)); b.Items(Size(value.StateMachines)); if (value.StateMachines != null) foreach (var item in value.StateMachines) { b.EnterItem(); Visit(item, b); b.Leave(); } b.Leave(); b.Enter(nameof(value.AutomationConfig)); b.Items(Size(value.AutomationConfig)); if (value.AutomationConfig != null) foreach (var item in value.AutomationConfig) { b.EnterItem(); Visit(item, b); b.Leave(); } b.Leave(); }
		/// <summary>
		/// Icons are checked against MaxBinaryBytes and configuration strings against the
		/// configuration limit. The four usage lists are counted and charged one node per entry.
		/// </summary>
		static void Visit(DMetadataCache value, Budget b) { if (value == null) return; b.Node(); b.Binaries(value.Icons, nameof(value.Icons)); b.Texts(value.TypeConfigurations, Kind.Configuration, nameof(value.TypeConfigurations)); b.Texts(value.AttributeConfigurations, Kind.Configuration, nameof(value.AttributeConfigurations)); b.Enter(nameof(value.TypeIconUsages)); b.Items(Size(value.TypeIconUsages)); if (value.TypeIconUsages != null) foreach (var item in value.TypeIconUsages) { b.EnterItem(); Visit(item, b); b.Leave(); } b.Leave(); b.Enter(nameof(value.UserStateIconUsages)); b.Items(Size(value.UserStateIconUsages)); if (value.UserStateIconUsages != null) foreach (var item in value.UserStateIconUsages) { b.EnterItem(); Visit(item, b); b.Leave(); } b.Leave(); b.Enter(nameof(value.TypeConfigurationUsages)); b.Items(Size(value.TypeConfigurationUsages)); if (value.TypeConfigurationUsages != null) foreach (var item in value.TypeConfigurationUsages) { b.EnterItem(); Visit(item, b); b.Leave(); } b.Leave(); b.Enter(nameof(value.AttributeConfigurationUsages)); b.Items(Size(value.AttributeConfigurationUsages)); if (value.AttributeConfigurationUsages != null) foreach (var item in value.AttributeConfigurationUsages) { b.EnterItem(); Visit(item, b); b.Leave(); } b.Leave(); }
		static void Visit(TypeIconUsage value, Budget b) => b.Node();
		static void Visit(UserStateIconUsage value, Budget b) => b.Node();
		static void Visit(TypeConfigurationUsage value, Budget b) => b.Node();
		static void Visit(AttributeConfigurationUsage value, Budget b) => b.Node();
		/// <summary>
		/// The type name and title both use the name limit, and the configuration uses the
		/// configuration limit. Child type references are counted as scalars.
		/// </summary>
		static void Visit(MType value, Budget b) { if (value == null) return; b.Node(); b.Text(value.Name, Kind.Name, nameof(value.Name)); b.Text(value.Title, Kind.Name, nameof(value.Title)); b.Text(value.Configuration, Kind.Configuration, nameof(value.Configuration)); b.Binary(value.Icon, nameof(value.Icon)); b.Scalars(value.Children, nameof(value.Children)); b.Enter(nameof(value.Attributes)); b.Items(Size(value.Attributes)); if (value.Attributes != null) foreach (var item in value.Attributes) { b.EnterItem(); Visit(item, b); b.Leave(); } b.Leave(); }
		/// <summary>
		/// GroupTitle falls under the general text limit, while Name and Title use the name limit.
		/// </summary>
		static void Visit(MAttribute value, Budget b) { if (value == null) return; b.Node(); b.Text(value.Name, Kind.Name, nameof(value.Name)); b.Text(value.Title, Kind.Name, nameof(value.Title)); b.Text(value.GroupTitle, Kind.Text, nameof(value.GroupTitle)); b.Text(value.Configuration, Kind.Configuration, nameof(value.Configuration)); b.Texts(value.EditableForPositionsSource, Kind.Text, nameof(value.EditableForPositionsSource)); }
		static void Visit(MUserState value, Budget b) { if (value == null) return; b.Node(); b.Text(value.Name, Kind.Name, nameof(value.Name)); b.Text(value.Title, Kind.Name, nameof(value.Title)); b.Binary(value.Icon, nameof(value.Icon)); }
		/// <summary>
		/// The transition map is counted by entries, and its keys are not inspected. Each entry
		/// adds a [] segment, and its list is checked after that segment is entered, so an
		/// oversized list fails at ...StateTransitions[].Count. Its items sit one [] deeper, two
		/// depth levels below StateTransitions.
		/// </summary>
		static void Visit(MUserStateMachine value, Budget b) { if (value == null) return; b.Node(); b.Text(value.Title, Kind.Name, nameof(value.Title)); var transitions = value.StateTransitions; if (transitions == null) return; b.Enter(nameof(value.StateTransitions)); b.Items(transitions.Count); foreach (var kvp in transitions) { b.EnterItem(); b.Items(Size(kvp.Value)); if (kvp.Value != null) foreach (var item in kvp.Value) { b.EnterItem(); Visit(item, b); b.Leave(); } b.Leave(); } b.Leave(); }
		static void Visit(MTransition value, Budget b) { if (value == null) return; b.Node(); b.Text(value.DisplayName, Kind.Name, nameof(value.DisplayName)); b.Texts(value.AvailableForPositionsSource, Kind.Text, nameof(value.AvailableForPositionsSource)); }
		/// <summary>
		/// Script source is checked against the general text limit, not a dedicated one.
		/// </summary>
		static void Visit(AutomationScript value, Budget b) { if (value == null) return; b.Node(); b.Text(value.Name, Kind.Name, nameof(value.Name)); b.Text(value.Triggers, Kind.Text, nameof(value.Triggers)); b.Text(value.CSharpCode, Kind.Text, nameof(value.CSharpCode)); }
		static void Visit(DPersonChangeset value, Budget b) { if (value == null) return; b.Node(); if (value.Changes == null) return; b.Enter("Changes"); b.Items(value.Changes.Count); foreach (var item in value.Changes) { b.EnterItem(); Visit(item, b); b.Leave(); } b.Leave(); }
		/// <summary>
		/// The encrypted password is charged as ordinary text before the Old and New sides are
		/// walked.
		/// </summary>
		static void Visit(DPersonChangeData value, Budget b) { if (value == null) return; b.Node(); b.Text(value.NewPasswordEncrypted, Kind.Text, nameof(value.NewPasswordEncrypted)); b.Enter("Old"); Visit(value.Old, b); b.Leave(); b.Enter("New"); Visit(value.New, b); b.Leave(); }
		/// <summary>
		/// Login, the two name fields and the two contact fields have their own limits; every other
		/// string uses the general text limit. Position, boss, unit and group references are
		/// counted as scalars, while old positions are walked as nodes.
		/// </summary>
		static void Visit(DPerson value, Budget b) { if (value == null) return; b.Node(); b.Text(value.Login, Kind.Login, nameof(value.Login)); b.Text(value.DisplayName, Kind.Name, nameof(value.DisplayName)); b.Text(value.FullNameOverride, Kind.Name, nameof(value.FullNameOverride)); b.Text(value.Email, Kind.Contact, nameof(value.Email)); b.Text(value.Phone, Kind.Contact, nameof(value.Phone)); b.Text(value.Comment, Kind.Text, nameof(value.Comment)); b.Text(value.Sid, Kind.Text, nameof(value.Sid)); b.Text(value.UidDn, Kind.Text, nameof(value.UidDn)); b.Text(value.AllowedIp, Kind.Text, nameof(value.AllowedIp)); b.Text(value.ServiceInfo, Kind.Text, nameof(value.ServiceInfo)); b.Text(value.TimeZone, Kind.Text, nameof(value.TimeZone)); b.Text(value.IdpId, Kind.Text, nameof(value.IdpId)); b.Scalars(value.Positions, nameof(value.Positions)); b.Scalars(value.BossOf, nameof(value.BossOf)); b.Scalars(value.AllOrgUnits, nameof(value.AllOrgUnits)); b.Scalars(value.Groups, nameof(value.Groups)); b.Enter(nameof(value.OldPositions)); b.Items(Size(value.OldPositions)); if (value.OldPositions != null) foreach (var item in value.OldPositions) { b.EnterItem(); Visit(item, b); b.Leave(); } b.Leave(); }
		static void Visit(MPosition value, Budget b) => b.Node();
		static void Visit(DOrganisationUnitUpdateInfo value, Budget b) { if (value == null) return; b.Node(); b.Scalars(value.VicePersons, nameof(value.VicePersons)); b.Scalars(value.PermanentVicePersons, nameof(value.PermanentVicePersons)); }
		static void Visit(DOrganisationUnitChangeset value, Budget b) { if (value == null) return; b.Node(); if (value.Changes == null) return; b.Enter(nameof(value.Changes)); b.Items(value.Changes.Count); foreach (var item in value.Changes) { b.EnterItem(); Visit(item, b); b.Leave(); } b.Leave(); }
		static void Visit(DOrganisationUnitChangeData value, Budget b) { if (value == null) return; b.Node(); b.Enter("Old"); Visit(value.Old, b); b.Leave(); b.Enter("New"); Visit(value.New, b); b.Leave(); }
		/// <summary>
		/// The title uses the name limit, and the four member lists are counted as scalars only.
		/// </summary>
		static void Visit(DOrganisationUnit value, Budget b) { if (value == null) return; b.Node(); b.Text(value.Title, Kind.Name, nameof(value.Title)); b.Scalars(value.Children, nameof(value.Children)); b.Scalars(value.VicePersons, nameof(value.VicePersons)); b.Scalars(value.GroupPersons, nameof(value.GroupPersons)); b.Scalars(value.PermanentVicePersons, nameof(value.PermanentVicePersons)); }
		static void Visit(DSearchDefinition value, Budget b) { if (value == null) return; b.Node(); b.Enter(nameof(value.Request)); Visit(value.Request, b); b.Leave(); }
		static void Visit(DSearchRequest value, Budget b) { if (value == null) return; b.Node(); b.Text(value.SearchString, Kind.Text, nameof(value.SearchString)); b.Text(value.TypeFilter, Kind.Text, nameof(value.TypeFilter)); b.Texts(value.ContextSearchStrings, Kind.Text, nameof(value.ContextSearchStrings)); b.Enter(nameof(value.SortDefinitions)); b.Items(Size(value.SortDefinitions)); if (value.SortDefinitions != null) foreach (var item in value.SortDefinitions) { b.EnterItem(); Visit(item, b); b.Leave(); } b.Leave(); }
		static void Visit(DSortDefinition value, Budget b) { if (value == null) return; b.Node(); b.Text(value.FieldName, Kind.Name, nameof(value.FieldName)); }
		static void Visit(DPersonUpdateInfo value, Budget b) { if (value == null) return; b.Node(); b.Text(value.Comment, Kind.Text, nameof(value.Comment)); b.Text(value.Email, Kind.Contact, nameof(value.Email)); b.Text(value.Phone, Kind.Contact, nameof(value.Phone)); b.Text(value.TimeZone, Kind.Text, nameof(value.TimeZone)); }
		static void Visit(SelfIdentity value, Budget b) { if (value == null)return; b.Node(); b.Text(value.Id, Kind.Text, nameof(value.Id)); }
		static void Visit(DCounter value, Budget b) { if (value == null) return; b.Node(); b.Text(value.Name, Kind.Name, nameof(value.Name)); }
		static void Visit(DRule value, Budget b) { if (value == null) return; b.Node(); b.Text(value.FileExtension, Kind.Text, nameof(value.FileExtension)); }
		static void Visit(DExternalTask value, Budget b) { if (value == null) return; b.Node(); b.Text(value.Type, Kind.Text, nameof(value.Type)); b.Text(value.Handler, Kind.Text, nameof(value.Handler)); b.Text(value.Progress, Kind.Text, nameof(value.Progress)); b.Text(value.Additional, Kind.Text, nameof(value.Additional)); b.Binary(value.TaskData, nameof(value.TaskData)); }
		/// <summary>
		/// Changed is walked without reading a count. Items receives the running index, so with
		/// MaxCollectionCount 100 the walk fails on the 101st notification, after the first 100
		/// have already been charged.
		/// </summary>
		static void Visit(DNotificationChangeset value, Budget b) { if (value == null) return; b.Node(); if (value.Changed == null) return; b.Enter(nameof(value.Changed)); int i = 0; foreach (var item in value.Changed) { b.Items(++i); b.EnterItem(); Visit(item, b); b.Leave(); } b.Leave(); }
		static void Visit(DNotification value, Budget b) { if (value == null) return; b.Node(); b.Text(value.Title, Kind.Name, nameof(value.Title)); b.Text(value.NameOfChangedFile, Kind.Text, nameof(value.NameOfChangedFile)); b.Text(value.Message, Kind.Text, nameof(value.Message)); b.Text(value.NotificationName, Kind.Text, nameof(value.NotificationName)); }
		/// <summary>
		/// The setting key uses the name limit, and its value uses the separate settings limit.
		/// </summary>
		static void Visit(DSettingsChange value, Budget b) { if (value == null) return; b.Node(); b.Text(value.Key, Kind.Name, nameof(value.Key)); b.Text(value.Value, Kind.Settings, nameof(value.Value)); }
		/// <summary>
		/// Related messages recurse into this same method. Each level adds two path segments,
		/// RelatedMessages and [], so MaxGraphDepth bounds how deep a chain of related messages can
		/// nest.
		/// </summary>
		static void Visit(DMessage value, Budget b) { if (value == null) return; b.Node(); b.Binary(value.Data, nameof(value.Data)); if (value.RelatedMessages == null) return; b.Enter(nameof(value.RelatedMessages)); b.Items(value.RelatedMessages.Count); foreach (var item in value.RelatedMessages) { b.EnterItem(); Visit(item, b); b.Leave(); } b.Leave(); }
		/// <summary>
		/// The message body uses the message-text limit, which is separate from the general text
		/// limit applied to ThirdPartyInfo.
		/// </summary>
		static void Visit(DTextMessageData value, Budget b) { if (value == null) return; b.Node(); b.Text(value.Text, Kind.MessageText, nameof(value.Text)); b.Text(value.ThirdPartyInfo, Kind.Text, nameof(value.ThirdPartyInfo)); if (value.Attachments == null) return; b.Enter(nameof(value.Attachments)); b.Items(value.Attachments.Count); foreach (var item in value.Attachments) { b.EnterItem(); Visit(item, b); b.Leave(); } b.Leave(); }
		static void Visit(DChat value, Budget b) { if (value == null) return; b.Node(); b.Text(value.Name, Kind.Name, nameof(value.Name)); b.Text(value.Description, Kind.Comment, nameof(value.Description)); }
		/// <summary>
		/// Charges this change's own node and text, then walks the nested chat under the Chat
		/// segment.
		/// </summary>
		static void Visit(DChatChange value, Budget b) { if (value == null) return; b.Node(); b.Text(value.ThridPartyInfo, Kind.Text, nameof(value.ThridPartyInfo)); b.Enter(nameof(value.Chat)); Visit(value.Chat, b); b.Leave(); }
		static void Visit(DChatMembersData value, Budget b) { if (value == null) return; b.Node(); b.Text(value.Title, Kind.Name, nameof(value.Title)); b.Text(value.ThridPartyInfo, Kind.Text, nameof(value.ThridPartyInfo)); if (value.Changes == null) return; b.Enter(nameof(value.Changes)); b.Items(value.Changes.Count); foreach (var item in value.Changes) { b.EnterItem(); Visit(item, b); b.Leave(); } b.Leave(); }
		static void Visit(DMemberChange value, Budget b) { if (value == null) return; b.Node(); }
		static void Visit(DChatRelation value, Budget b) { if (value == null) return; b.Node(); }
		/// <summary>
		/// A null collection counts as empty, so Items passes it and the callers' own null checks
		/// skip the loop.
		/// </summary>
		static int Size<T>(ICollection<T> value) => value == null ? 0 : value.Count;
	}
}
