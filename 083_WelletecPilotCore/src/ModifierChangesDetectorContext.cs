/*
 * Context that reads pending changes from a modifier and records edits through it rather than in
 * its own collection, so processor edits land in the same change set as the modifier's other
 * edits.
 */
namespace Welletec.Pilot.Core
{
    using System;

    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.DataModifier;

    public class ModifierChangesDetectorContext : ChangesDetectorContextBase
    {
        private readonly IModifierBase _modifier;

        public ModifierChangesDetectorContext(IModifierBase modifier, IObjectLoader objectLoader, INMetadata metadata, IObjectSecurity objectSecurity, INPerson person)
            :base(objectLoader, metadata, objectSecurity, person)
        {
            _modifier = modifier;
        }

        protected override bool TryGetChange(Guid id, out INChange change)
        {
            return _modifier.Changes.TryGetValue(id, out change);
        }

        /// <summary>
        /// The builder is marked dirty before its New DTO is returned for in-place mutation, so the
        /// object is treated as changed.
        /// </summary>
        public override DObject RequestChanging(INObject obj)
        {
            var builder = _modifier.EditObject(obj);
            builder.ForceIsDirty();
            return builder.Change.New.Dto;
        }
    }
}
