/*
 * Enforces size limits on incoming data graphs by walking each root object with a per-call Budget.
 * The public Validate overloads and Changeset pass a root to Root, which creates a fresh Budget
 * and calls the matching private Visit overload. Each Visit charges its node, checks its strings,
 * byte arrays and collections, and then descends into child objects, entering and leaving a named
 * path segment around each. The Budget tracks path depth, node count and an estimated byte total.
 * Every breach goes through Fail, which throws a PilotServerException naming the field path, the
 * limit and the actual value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Utils;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Security
{
    internal static class PersistedInputValidator
    {
        /// <summary>
        /// Each limit is read from ServerInputLimits.Current on every access rather than cached, so
        /// a check uses whatever Current holds at that moment.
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
        /// Maps a text kind to its length limit in characters. Kind.Text and any unlisted value
        /// fall through to MaxTextLength. Login is the one limit taken from
        /// AuthenticationInputLimits instead of ServerInputLimits.Current.
        /// </summary>
        internal static int LimitOf(Kind kind)
        {
            switch (kind)
            {
                case Kind.Name:
                    return MaxNameLength;
                case Kind.Contact:
                    return ServerInputLimits.Current.MaxContactLength;
                case Kind.Comment:
                    return ServerInputLimits.Current.MaxCommentLength;
                case Kind.Login:
                    return AuthenticationInputLimits.MaxLoginLength;
                case Kind.Settings:
                    return MaxSettingsLength;
                case Kind.Configuration:
                    return ServerInputLimits.Current.MaxConfigurationLength;
                case Kind.MessageText:
                    return ServerInputLimits.Current.MaxMessageTextLength;
                default:
                    return MaxTextLength;
            }
        }


        /// <summary>
        /// Standalone check against a caller-supplied limit in UTF-16 chars. A null value passes,
        /// and so does a length equal to the limit. Example: with limit 10, "hello world" (11
        /// chars) fails with actual=11.
        /// </summary>
        public static void String(string value, int limit, string field)
        {
            if (value != null && value.Length > limit) Fail(field, limit, value.Length);
        }

        /// <summary>
        /// Same rule as String, applied to the array length in bytes; a null array passes.
        /// </summary>
        public static void Bytes(byte[] value, int limit, string field)
        {
            if (value != null && value.Length > limit) Fail(field, limit, value.Length);
        }

        /// <summary>
        /// Fails only when value is strictly greater than limit, so value == limit passes.
        /// </summary>
        public static void Count(int value, int limit, string field)
        {
            if (value > limit) Fail(field, limit, value);
        }

        /// <summary>
        /// Never returns, because it is a throw expression. Limit and actual are widened to long so
        /// that running byte totals fit in the message.
        /// </summary>
        private static void Fail(string field, long limit, long actual)
            => throw new PilotServerException($"InputLimitExceeded: field={field}; limit={limit}; actual={actual}.");

        /// <summary>
        /// Unlike the Validate overloads, which ignore null, this rejects a null root with
        /// ArgumentNullException.
        /// </summary>
        public static void Changeset(DChangesetData value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            // The change count is checked against MaxChangeCount before any walking. The walk then
            // checks the same list again against MaxCollectionCount under the path
            // "input.Changes.Count".
            if (value.Changes != null && value.Changes.Count > MaxChangeCount) Fail("Changes", MaxChangeCount, value.Changes.Count);
            Validate(value);
        }

		/// <summary>
		/// Each overload validates one kind of root with its own fresh Budget, so node, depth and
		/// byte limits apply per call rather than across calls, and a null root returns without
		/// error. The root adds no path segment, so its members appear directly after "input" in
		/// failure paths.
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
        /// Rules arrive as a plain sequence, so the count is tracked during enumeration. All items
        /// share one Budget, which makes the node and byte limits apply to the whole sequence. A
        /// null sequence passes.
        /// </summary>
        public static void Validate(IEnumerable<DRule> value)
        {
            if (value == null) return;
            var budget = new Budget();
            int count = 0;
            foreach (var item in value)
            {
                // Fails on item MaxCollectionCount + 1 before that item is visited. For example,
                // with a limit of 100, the 101st rule triggers Fail with actual=101.
                if (++count > MaxCollectionCount) Fail("input.Count", MaxCollectionCount, count);
                // "[]" equals Budget's item marker, so failure paths render as "input[]" with no
                // dot.
                budget.Enter("[]");
                Visit(item, budget);
                budget.Leave();
            }
        }

        /// <summary>
        /// The Budget is discarded after the walk, so a Fail thrown mid-walk that leaves path
        /// segments unpopped has no effect on later calls.
        /// </summary>
        private static void Root<T>(T value, Action<T, Budget> visit) where T : class
        {
            if (value == null) return;
            visit(value, new Budget());
        }
        /// <summary>
        /// Reason is checked before the Changes null test, so it is still measured when there are
        /// no changes. Each change is visited under the path "Changes[]".
        /// </summary>
        private static void Visit(DChangesetData value, Budget b)
        {
            if (value == null) return;
            b.Node();
            b.Text(value.Reason, Kind.Comment, nameof(value.Reason));
            if (value.Changes == null) return;
            b.Enter(nameof(value.Changes)); b.Items(value.Changes.Count);
            foreach (var item in value.Changes) { b.EnterItem(); Visit(item, b); b.Leave(); }
            b.Leave();
        }

        /// <summary>
        /// Old and New are each walked as complete objects, so both sides count toward the shared
        /// node and byte limits and each gets its own per-object byte check.
        /// </summary>
        private static void Visit(DChange value, Budget b)
        {
            if (value == null) return;
            b.Node();
            b.Enter(nameof(value.Old)); Visit(value.Old, b); b.Leave();
            b.Enter(nameof(value.New)); Visit(value.New, b); b.Leave();
        }

        /// <summary>
        /// Besides the shared batch budget, each object has its own byte limit. It is measured as
        /// the growth of b.Bytes across the whole visit, including nested snapshots, access
        /// records, children and relations.
        /// </summary>
        private static void Visit(DObject value, Budget b)
        {
            if (value == null) return;
            // Captured before Node, so the object's own 16-byte node charge counts toward its
            // total. Example: a start of 1000 and an end of 1900 means the object used 900 bytes
            // against MaxObjectBytes.
            long objectStart = b.Bytes;
            b.Node();
            if (value.Attributes != null)
            {
                // Attributes are key-value pairs with no item segment. A key failure reports
                // "...Attributes.key", and values are walked under "...Attributes.value".
                b.Enter(nameof(value.Attributes)); b.Items(value.Attributes.Count);
                foreach (var item in value.Attributes)
                {
                    b.Text(item.Key, Kind.Name, "key");
                    b.Enter("value"); Visit(item.Value, b); b.Leave();
                }
                b.Leave();
            }
            // Size turns a null list into 0, so the count check and the path segment still happen
            // when the list is absent, while the loop guard skips iteration.
            b.Enter(nameof(value.PreviousFileSnapshots)); b.Items(Size(value.PreviousFileSnapshots));
            if (value.PreviousFileSnapshots != null) foreach (var item in value.PreviousFileSnapshots) { b.EnterItem(); Visit(item, b); b.Leave(); }
            b.Leave();
            b.Enter(nameof(value.Access)); b.Items(Size(value.Access));
            if (value.Access != null) foreach (var item in value.Access) { b.EnterItem(); Visit(item, b); b.Leave(); }
            b.Leave();
            b.Enter(nameof(value.Children)); b.Items(Size(value.Children));
            if (value.Children != null) foreach (var item in value.Children) { b.EnterItem(); Visit(item, b); b.Leave(); }
            b.Leave();
            b.Enter(nameof(value.Relations)); b.Items(Size(value.Relations));
            if (value.Relations != null) foreach (var item in value.Relations) { b.EnterItem(); Visit(item, b); b.Leave(); }
            b.Leave();
            // Scalar lists are only counted and charged a flat size, not descended into.
            b.Scalars(value.Subscribers, nameof(value.Subscribers));
            b.Scalars(value.Context, nameof(value.Context));
            b.Scalars(value.HistoryItems, nameof(value.HistoryItems));
            b.Enter(nameof(value.ActualFileSnapshot)); Visit(value.ActualFileSnapshot, b); b.Leave();
            b.Enter(nameof(value.StateInfo)); Visit(value.StateInfo, b); b.Leave();
            b.Enter(nameof(value.SecretInfo)); Visit(value.SecretInfo, b); b.Leave();
            // Checked only after the whole object has been walked, so the batch, node or depth
            // limits can fail first inside nested content.
            int maxObjectBytes = ServerInputLimits.Current.MaxObjectBytes;
            if (b.Bytes - objectStart > maxObjectBytes) Fail("ObjectBytes", maxObjectBytes, b.Bytes - objectStart);
        }

        /// <summary>
        /// A value may carry several representations at once. Each non-null one is length-checked
        /// and charged, and null ones add nothing.
        /// </summary>
        private static void Visit(DValue value, Budget b)
        {
            if (value == null) return;
            b.Node();
            b.Text(value.StrValue, Kind.Text, nameof(value.StrValue));
            b.Texts(value.ArrayValue, Kind.Text, nameof(value.ArrayValue));
            b.Binary(value.ArrayByteValue, nameof(value.ArrayByteValue));
            b.Scalars(value.ArrayIntValue, nameof(value.ArrayIntValue));
        }

        /// <summary>
        /// As with changesets, Reason is measured before the Files null test.
        /// </summary>
        private static void Visit(DFilesSnapshot value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Text(value.Reason, Kind.Comment, nameof(value.Reason));
            if (value.Files == null) return;
            b.Enter(nameof(value.Files)); b.Items(value.Files.Count);
            foreach (var item in value.Files) { b.EnterItem(); Visit(item, b); b.Leave(); }
            b.Leave();
        }

        private static void Visit(DFile value, Budget b)
        {
            if (value == null) return;
            // The file name uses the Name limit. The body and each signature request are walked
            // beneath this file's path.
            b.Node(); b.Text(value.Name, Kind.Name, nameof(value.Name));
            b.Enter(nameof(value.Body)); Visit(value.Body, b); b.Leave();
            b.Scalars(value.InjectedFiles, nameof(value.InjectedFiles));
            b.Enter(nameof(value.SignatureRequests)); b.Items(Size(value.SignatureRequests));
            if (value.SignatureRequests != null) foreach (var item in value.SignatureRequests) { b.EnterItem(); Visit(item, b); b.Leave(); }
            b.Leave();
        }

        private static void Visit(DFileBody value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Text(value.Md5Old, Kind.Text, nameof(value.Md5Old));
            b.Enter(nameof(value.Md5)); Visit(value.Md5, b); b.Leave();
        }

        /// <summary>
        /// Counted as a node and charged 16 bytes; none of its contents are measured.
        /// </summary>
        private static void Visit(Md5 value, Budget b)
        {
            b.Node();
        }

        private static void Visit(DSignatureRequest value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Text(value.Role, Kind.Text, nameof(value.Role));
            b.Text(value.RequestedSigner, Kind.Text, nameof(value.RequestedSigner));
            b.Text(value.PublicKeyOid, Kind.Text, nameof(value.PublicKeyOid));
            b.Texts(value.Signs, Kind.Text, nameof(value.Signs));
        }

        /// <summary>
        /// The inner Access is walked under its own segment, so an entry in an object's Access list
        /// sits at depth Access, [], Access below the object.
        /// </summary>
        private static void Visit(AccessRecord value, Budget b)
        {
            b.Node(); b.Enter(nameof(value.Access)); Visit(value.Access, b); b.Leave();
        }

        private static void Visit(Access value, Budget b)
        {
            b.Node(); b.Scalars(value.TypeIds, nameof(value.TypeIds));
        }

        /// <summary>
        /// Leaf types like this one only add a node and 16 bytes; no fields are inspected.
        /// </summary>
        private static void Visit(DChild value, Budget b)
        {
            b.Node();
        }

        private static void Visit(DStateInfo value, Budget b)
        {
            if (value == null) return;
            b.Node();
        }

        private static void Visit(SecretInfo value, Budget b)
        {
            b.Node();
        }

        private static void Visit(DRelation value, Budget b)
        {
            b.Node(); b.Text(value.Name, Kind.Name, nameof(value.Name));
        }

        /// <summary>
        /// The cache and all four lists share the walk's single budget, so a large metadata set can
        /// exceed the node or batch limit even when every list is under MaxCollectionCount.
        /// </summary>
        private static void Visit(DMetadata value, Budget b)
        {
            if (value == null) return;
            b.Node();
            b.Enter(nameof(value.Cache)); Visit(value.Cache, b); b.Leave();
            b.Enter(nameof(value.Types)); b.Items(Size(value.Types));
            if (value.Types != null) foreach (var item in value.Types) { b.EnterItem(); Visit(item, b); b.Leave(); }
            b.Leave();
            b.Enter(nameof(value.UserStates)); b.Items(Size(value.UserStates));
            if (value.UserStates != null) foreach (var item in value.UserStates) { b.EnterItem(); Visit(item, b); b.Leave(); }
            b.Leave();
            b.Enter(nameof(value.StateMachines)); b.Items(Size(value.StateMachines));
            if (value.StateMachines != null) foreach (var item in value.StateMachines) { b.EnterItem(); Visit(item, b); b.Leave(); }
            b.Leave();
            b.Enter(nameof(value.AutomationConfig)); b.Items(Size(value.AutomationConfig));
            if (value.AutomationConfig != null) foreach (var item in value.AutomationConfig) { b.EnterItem(); Visit(item, b); b.Leave(); }
            b.Leave();
        }

        private static void Visit(DMetadataCache value, Budget b)
        {
            if (value == null) return;
            b.Node();
            // Each icon is checked separately against MaxBinaryBytes. A failure names the element
            // path, such as "input.Cache.Icons[]".
            b.Binaries(value.Icons, nameof(value.Icons));
            // Configuration strings use the Configuration limit instead of the general text limit.
            b.Texts(value.TypeConfigurations, Kind.Configuration, nameof(value.TypeConfigurations));
            b.Texts(value.AttributeConfigurations, Kind.Configuration, nameof(value.AttributeConfigurations));
            b.Enter(nameof(value.TypeIconUsages)); b.Items(Size(value.TypeIconUsages));
            if (value.TypeIconUsages != null) foreach (var item in value.TypeIconUsages) { b.EnterItem(); Visit(item, b); b.Leave(); }
            b.Leave();
            b.Enter(nameof(value.UserStateIconUsages)); b.Items(Size(value.UserStateIconUsages));
            if (value.UserStateIconUsages != null) foreach (var item in value.UserStateIconUsages) { b.EnterItem(); Visit(item, b); b.Leave(); }
            b.Leave();
            b.Enter(nameof(value.TypeConfigurationUsages)); b.Items(Size(value.TypeConfigurationUsages));
            if (value.TypeConfigurationUsages != null) foreach (var item in value.TypeConfigurationUsages) { b.EnterItem(); Visit(item, b); b.Leave(); }
            b.Leave();
            b.Enter(nameof(value.AttributeConfigurationUsages)); b.Items(Size(value.AttributeConfigurationUsages));
            if (value.AttributeConfigurationUsages != null) foreach (var item in value.AttributeConfigurationUsages) { b.EnterItem(); Visit(item, b); b.Leave(); }
            b.Leave();
        }

        private static void Visit(TypeIconUsage value, Budget b)
        {
            b.Node();
        }

        private static void Visit(UserStateIconUsage value, Budget b)
        {
            b.Node();
        }

        private static void Visit(TypeConfigurationUsage value, Budget b)
        {
            b.Node();
        }

        private static void Visit(AttributeConfigurationUsage value, Budget b)
        {
            b.Node();
        }

        /// <summary>
        /// Children is only counted as scalars, while Attributes are walked as full MAttribute
        /// nodes with their own strings.
        /// </summary>
        private static void Visit(MType value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Text(value.Name, Kind.Name, nameof(value.Name)); b.Text(value.Title, Kind.Name, nameof(value.Title));
            b.Text(value.Configuration, Kind.Configuration, nameof(value.Configuration));
            b.Binary(value.Icon, nameof(value.Icon));
            b.Scalars(value.Children, nameof(value.Children));
            b.Enter(nameof(value.Attributes)); b.Items(Size(value.Attributes));
            if (value.Attributes != null) foreach (var item in value.Attributes) { b.EnterItem(); Visit(item, b); b.Leave(); }
            b.Leave();
        }

        private static void Visit(MAttribute value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Text(value.Name, Kind.Name, nameof(value.Name)); b.Text(value.Title, Kind.Name, nameof(value.Title));
            b.Text(value.GroupTitle, Kind.Text, nameof(value.GroupTitle));
            b.Text(value.Configuration, Kind.Configuration, nameof(value.Configuration));
            b.Texts(value.EditableForPositionsSource, Kind.Text, nameof(value.EditableForPositionsSource));
        }

        private static void Visit(MUserState value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Text(value.Name, Kind.Name, nameof(value.Name)); b.Text(value.Title, Kind.Name, nameof(value.Title));
            b.Binary(value.Icon, nameof(value.Icon));
        }

        /// <summary>
        /// StateTransitions is keyed, and keys are not measured. Each entry's Value list gets its
        /// own count check under an item segment.
        /// </summary>
        private static void Visit(MUserStateMachine value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Text(value.Title, Kind.Name, nameof(value.Title));
            var collection = value.StateTransitions;
            if (collection == null) return;
            b.Enter(nameof(value.StateTransitions)); b.Items(collection.Count);
            foreach (var item in collection)
            {
                // Each entry adds one "[]" and each transition another, so a transition sits two
                // item segments below StateTransitions, which counts toward MaxGraphDepth.
                b.EnterItem(); b.Items(Size(item.Value));
                if (item.Value != null) foreach (var transition in item.Value) { b.EnterItem(); Visit(transition, b); b.Leave(); }
                b.Leave();
            }
            b.Leave();
        }

        private static void Visit(MTransition value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Text(value.DisplayName, Kind.Name, nameof(value.DisplayName));
            b.Texts(value.AvailableForPositionsSource, Kind.Text, nameof(value.AvailableForPositionsSource));
        }

        /// <summary>
        /// The script body uses the general text limit, the same as Triggers.
        /// </summary>
        private static void Visit(AutomationScript value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Text(value.Name, Kind.Name, nameof(value.Name));
            b.Text(value.Triggers, Kind.Text, nameof(value.Triggers));
            b.Text(value.CSharpCode, Kind.Text, nameof(value.CSharpCode));
        }

        private static void Visit(DPersonChangeset value, Budget b)
        {
            if (value == null) return;
            b.Node();
            if (value.Changes == null) return;
            b.Enter(nameof(value.Changes)); b.Items(value.Changes.Count);
            foreach (var item in value.Changes) { b.EnterItem(); Visit(item, b); b.Leave(); }
            b.Leave();
        }

        /// <summary>
        /// The encrypted password is length-checked and charged like any other text string. The Old
        /// and New persons are then walked in full.
        /// </summary>
        private static void Visit(DPersonChangeData value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Text(value.NewPasswordEncrypted, Kind.Text, nameof(value.NewPasswordEncrypted));
            b.Enter(nameof(value.Old)); Visit(value.Old, b); b.Leave();
            b.Enter(nameof(value.New)); Visit(value.New, b); b.Leave();
        }

        /// <summary>
        /// Login uses the login limit, and Email and Phone use the contact limit. The remaining
        /// identity strings use the general text limit.
        /// </summary>
        private static void Visit(DPerson value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Text(value.Login, Kind.Login, nameof(value.Login)); b.Text(value.DisplayName, Kind.Name, nameof(value.DisplayName));
            b.Text(value.FullNameOverride, Kind.Name, nameof(value.FullNameOverride)); b.Text(value.Email, Kind.Contact, nameof(value.Email)); b.Text(value.Phone, Kind.Contact, nameof(value.Phone));
            b.Text(value.Comment, Kind.Text, nameof(value.Comment)); b.Text(value.Sid, Kind.Text, nameof(value.Sid)); b.Text(value.UidDn, Kind.Text, nameof(value.UidDn));
            b.Text(value.AllowedIp, Kind.Text, nameof(value.AllowedIp)); b.Text(value.ServiceInfo, Kind.Text, nameof(value.ServiceInfo)); b.Text(value.TimeZone, Kind.Text, nameof(value.TimeZone));
            b.Text(value.IdpId, Kind.Text, nameof(value.IdpId));
            // These four id lists are only counted and charged 16 bytes per element.
            b.Scalars(value.Positions, nameof(value.Positions)); b.Scalars(value.BossOf, nameof(value.BossOf)); b.Scalars(value.AllOrgUnits, nameof(value.AllOrgUnits)); b.Scalars(value.Groups, nameof(value.Groups));
            b.Enter(nameof(value.OldPositions)); b.Items(Size(value.OldPositions));
            if (value.OldPositions != null) foreach (var item in value.OldPositions) { b.EnterItem(); Visit(item, b); b.Leave(); }
            b.Leave();
        }

        private static void Visit(MPosition value, Budget b)
        {
            b.Node();
        }

        private static void Visit(DOrganisationUnitUpdateInfo value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Scalars(value.VicePersons, nameof(value.VicePersons)); b.Scalars(value.PermanentVicePersons, nameof(value.PermanentVicePersons));
        }

        private static void Visit(DOrganisationUnitChangeset value, Budget b)
        {
            if (value == null) return;
            b.Node();
            if (value.Changes == null) return;
            b.Enter(nameof(value.Changes)); b.Items(value.Changes.Count);
            foreach (var item in value.Changes) { b.EnterItem(); Visit(item, b); b.Leave(); }
            b.Leave();
        }

        private static void Visit(DOrganisationUnitChangeData value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Enter(nameof(value.Old)); Visit(value.Old, b); b.Leave(); b.Enter(nameof(value.New)); Visit(value.New, b); b.Leave();
        }

        private static void Visit(DOrganisationUnit value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Text(value.Title, Kind.Name, nameof(value.Title)); b.Scalars(value.Children, nameof(value.Children)); b.Scalars(value.VicePersons, nameof(value.VicePersons));
            b.Scalars(value.GroupPersons, nameof(value.GroupPersons)); b.Scalars(value.PermanentVicePersons, nameof(value.PermanentVicePersons));
        }

        /// <summary>
        /// The request is the only content measured; the definition itself only adds a node.
        /// </summary>
        private static void Visit(DSearchDefinition value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Enter(nameof(value.Request)); Visit(value.Request, b); b.Leave();
        }

        private static void Visit(DSearchRequest value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Text(value.SearchString, Kind.Text, nameof(value.SearchString)); b.Text(value.TypeFilter, Kind.Text, nameof(value.TypeFilter));
            b.Texts(value.ContextSearchStrings, Kind.Text, nameof(value.ContextSearchStrings));
            b.Enter(nameof(value.SortDefinitions)); b.Items(Size(value.SortDefinitions));
            if (value.SortDefinitions != null) foreach (var item in value.SortDefinitions) { b.EnterItem(); Visit(item, b); b.Leave(); }
            b.Leave();
        }

        private static void Visit(DSortDefinition value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Text(value.FieldName, Kind.Name, nameof(value.FieldName));
        }

        /// <summary>
        /// The same field limits as DPerson apply to these editable fields.
        /// </summary>
        private static void Visit(DPersonUpdateInfo value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Text(value.Comment, Kind.Text, nameof(value.Comment)); b.Text(value.Email, Kind.Contact, nameof(value.Email));
            b.Text(value.Phone, Kind.Contact, nameof(value.Phone)); b.Text(value.TimeZone, Kind.Text, nameof(value.TimeZone));
        }

        private static void Visit(SelfIdentity value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Text(value.Id, Kind.Text, nameof(value.Id));
        }

        private static void Visit(DCounter value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Text(value.Name, Kind.Name, nameof(value.Name));
        }

        /// <summary>
        /// Only the file extension is measured, using the general text limit.
        /// </summary>
        private static void Visit(DRule value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Text(value.FileExtension, Kind.Text, nameof(value.FileExtension));
        }

        /// <summary>
        /// Task data is checked against MaxBinaryBytes and charged by its full length.
        /// </summary>
        private static void Visit(DExternalTask value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Text(value.Type, Kind.Text, nameof(value.Type)); b.Text(value.Handler, Kind.Text, nameof(value.Handler));
            b.Text(value.Progress, Kind.Text, nameof(value.Progress)); b.Text(value.Additional, Kind.Text, nameof(value.Additional));
            b.Binary(value.TaskData, nameof(value.TaskData));
        }

        /// <summary>
        /// Changed is enumerated with a running count, so the collection limit is checked before
        /// each item is visited rather than once up front. A failure reports "input.Changed.Count".
        /// </summary>
        private static void Visit(DNotificationChangeset value, Budget b)
        {
            if (value == null) return;
            b.Node();
            if (value.Changed == null) return;
            b.Enter(nameof(value.Changed));
            int count = 0;
            foreach (var item in value.Changed) { b.Items(++count); b.EnterItem(); Visit(item, b); b.Leave(); }
            b.Leave();
        }

        private static void Visit(DNotification value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Text(value.Title, Kind.Name, nameof(value.Title)); b.Text(value.NameOfChangedFile, Kind.Text, nameof(value.NameOfChangedFile));
            b.Text(value.Message, Kind.Text, nameof(value.Message)); b.Text(value.NotificationName, Kind.Text, nameof(value.NotificationName));
        }

        /// <summary>
        /// The key uses the Name limit and the value uses the Settings limit.
        /// </summary>
        private static void Visit(DSettingsChange value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Text(value.Key, Kind.Name, nameof(value.Key)); b.Text(value.Value, Kind.Settings, nameof(value.Value));
        }

        /// <summary>
        /// Related messages are visited recursively, each level adding two path segments, so a deep
        /// chain eventually hits MaxGraphDepth.
        /// </summary>
        private static void Visit(DMessage value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Binary(value.Data, nameof(value.Data));
            if (value.RelatedMessages == null) return;
            b.Enter(nameof(value.RelatedMessages)); b.Items(value.RelatedMessages.Count);
            foreach (var item in value.RelatedMessages) { b.EnterItem(); Visit(item, b); b.Leave(); }
            b.Leave();
        }

        private static void Visit(DTextMessageData value, Budget b)
        {
            if (value == null) return;
            // Message text has its own MessageText limit, separate from the general text limit
            // used for ThirdPartyInfo.
            b.Node(); b.Text(value.Text, Kind.MessageText, nameof(value.Text)); b.Text(value.ThirdPartyInfo, Kind.Text, nameof(value.ThirdPartyInfo));
            if (value.Attachments == null) return;
            b.Enter(nameof(value.Attachments)); b.Items(value.Attachments.Count);
            foreach (var item in value.Attachments) { b.EnterItem(); Visit(item, b); b.Leave(); }
            b.Leave();
        }

        private static void Visit(DChat value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Text(value.Name, Kind.Name, nameof(value.Name)); b.Text(value.Description, Kind.Comment, nameof(value.Description));
        }

        /// <summary>
        /// The nested chat is walked under a "Chat" segment.
        /// </summary>
        private static void Visit(DChatChange value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Text(value.ThridPartyInfo, Kind.Text, nameof(value.ThridPartyInfo));
            b.Enter(nameof(value.Chat)); Visit(value.Chat, b); b.Leave();
        }

        /// <summary>
        /// Each member change is counted as a node after the list's count check.
        /// </summary>
        private static void Visit(DChatMembersData value, Budget b)
        {
            if (value == null) return;
            b.Node(); b.Text(value.Title, Kind.Name, nameof(value.Title)); b.Text(value.ThridPartyInfo, Kind.Text, nameof(value.ThridPartyInfo));
            if (value.Changes == null) return;
            b.Enter(nameof(value.Changes)); b.Items(value.Changes.Count);
            foreach (var item in value.Changes) { b.EnterItem(); Visit(item, b); b.Leave(); }
            b.Leave();
        }

        private static void Visit(DMemberChange value, Budget b)
        {
            if (value == null) return;
            b.Node();
        }

        private static void Visit(DChatRelation value, Budget b)
        {
            if (value == null) return;
            b.Node();
        }
		
		/// <summary>
		/// Returns 0 for null, so callers can run the count check without a separate null test.
		/// </summary>
		private static int Size<T>(ICollection<T> value) => value == null ? 0 : value.Count;

        /// <summary>
        /// Selects which length limit LimitOf applies to a string. It does not change the byte
        /// charge.
        /// </summary>
        internal enum Kind { Text, Name, Contact, Comment, Login, Settings, Configuration, MessageText }

        /// <summary>
        /// Holds the mutable state for one walk: the current path, a running byte estimate and a
        /// node count. Every Enter or EnterItem must be paired with Leave so that Path reflects the
        /// current position when a failure is reported.
        /// </summary>
        private sealed class Budget
        {
            /// <summary>
            /// Stack of path segments. Its length is the depth checked against MaxGraphDepth.
            /// </summary>
            private readonly List<string> _path = new List<string>();
            /// <summary>
            /// An estimate, not a serialized size. It adds 16 per node, string, byte array or
            /// scalar element, plus the UTF-8 bytes of each string and the length of each array.
            /// </summary>
            private long _bytes;
            private int _nodes;
            /// <summary>
            /// Item segments render without a leading dot, so a path reads "input.Changes[].New".
            /// </summary>
            private const string Item = "[]";
            public long Bytes => _bytes;
            public void Enter(string member) => Push(member);
            public void EnterItem() => Push(Item);
            /// <summary>
            /// Depth is checked after the push, so the segment that crosses the limit is the one
            /// reported. With a max of 32, entering the 33rd segment fails with actual=33.
            /// </summary>
            private void Push(string segment)
            {
                _path.Add(segment);
                int max = ServerInputLimits.Current.MaxGraphDepth;
                if (_path.Count > max) Fail("depth", max, _path.Count);
            }
            /// <summary>
            /// Pops the most recent segment. Calls must mirror Enter and EnterItem in reverse
            /// order.
            /// </summary>
            public void Leave() => _path.RemoveAt(_path.Count - 1);
            /// <summary>
            /// Every visited object, leaf types included, counts once toward MaxGraphNodeCount for
            /// the whole walk and costs 16 bytes.
            /// </summary>
            public void Node()
            {
                int max = ServerInputLimits.Current.MaxGraphNodeCount;
                if (++_nodes > max) Fail("nodes", max, _nodes);
                Add(16);
            }
            public void Text(string value, Kind kind, string member) => Text(value, kind, member, false);
            public void Texts(ICollection<string> value, Kind kind, string member)
            {
                if (value == null) return;
                Enter(member); Items(value.Count);
                foreach (var item in value) { EnterItem(); Text(item, kind, null, true); Leave(); }
                Leave();
            }
            /// <summary>
            /// Only non-null strings are charged. An empty string costs 16 bytes and passes the
            /// length check.
            /// </summary>
            private void Text(string value, Kind kind, string member, bool element)
            {
                if (value == null) return;
                Add(16);
                // Length is compared in UTF-16 chars, while the budget is charged in UTF-8 bytes.
                // For example, 1000 Cyrillic letters pass a length limit of 1000 but add 16 + 2000
                // bytes.
                int max = LimitOf(kind);
                // For collection elements the path already ends in "[]" and member is null, so
                // Path() alone names the failing element.
                if (value.Length > max) Fail(element ? Path() : Path(member), max, value.Length);
                Add(Encoding.UTF8.GetByteCount(value));
            }
            public void Binaries(ICollection<byte[]> value, string member)
            {
                if (value == null) return;
                Enter(member); Items(value.Count);
                foreach (var item in value) { EnterItem(); Binary(item, null, true); Leave(); }
                Leave();
            }
            public void Binary(byte[] value, string member) => Binary(value, member, false);
            /// <summary>
            /// Follows the same pattern as Text: each non-null array costs 16 plus its length, and
            /// the per-array limit is MaxBinaryBytes.
            /// </summary>
            private void Binary(byte[] value, string member, bool element)
            {
                if (value == null) return;
                Add(16);
                int max = MaxBinaryBytes;
                if (value.Length > max) Fail(element ? Path() : Path(member), max, value.Length);
                Add(value.Length);
            }
            /// <summary>
            /// Elements are never inspected; each is charged a flat 16 bytes, so 50 ids add 800.
            /// Enter and Leave exist only so a count failure names "input.&lt;member&gt;.Count".
            /// </summary>
            public void Scalars<T>(ICollection<T> value, string member)
            {
                if (value == null) return;
                Enter(member); Items(value.Count); Add(16L * value.Count); Leave();
            }
            /// <summary>
            /// Called after entering the collection's segment, so the reported path names the
            /// collection followed by ".Count".
            /// </summary>
            public void Items(int count)
            {
                if (count > MaxCollectionCount) Fail(Path("Count"), MaxCollectionCount, count);
            }
            private string Path(string member) => Path() + "." + member;
            /// <summary>
            /// Rebuilt on each failure from "input" plus the segments. For example,
            /// ["Changes","[]","Old","Attributes"] becomes "input.Changes[].Old.Attributes".
            /// </summary>
            private string Path()
            {
                var result = new StringBuilder("input");
                foreach (var item in _path) { if (item != Item) result.Append('.'); result.Append(item); }
                return result.ToString();
            }
            /// <summary>
            /// The only place the running total grows. It fails as soon as the total exceeds
            /// MaxBatchBytes, so the rest of the graph is not examined.
            /// </summary>
            private void Add(long size)
            {
                _bytes += size;
                if (_bytes > MaxBatchBytes) Fail("BatchBytes", MaxBatchBytes, _bytes);
            }
        }
    }
}
