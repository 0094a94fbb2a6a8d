using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    /// <summary>
    /// Контекст обхода изменений
    /// </summary>
    public class ModifierChangesDetectorContext : ChangesDetectorContextBase
    {
        private readonly IModifierBase _modifier;

        public ModifierChangesDetectorContext(IModifierBase modifier, IObjectLoader objectLoader, INMetadata metadata, IObjectSecurity objectSecurity, INPerson person) 
            : base(objectLoader, metadata, objectSecurity, person)
        {
            _modifier = modifier;
        }

        /// <summary>
        /// Reads pending changes straight from the modifier instead of a local map.
        /// </summary>
        protected override bool TryGetChange(Guid id, out INChange change)
        {
            return _modifier.Changes.TryGetValue(id, out change);
        }

        /// <summary>
        /// Создает запрос на изменение объекта.
        /// После вызова этого метода изменения будут отображены в результат <see cref="ChangesDetector.GetDependentChangesAsync"/>
        /// </summary>
        /// <param name="obj">Изменяемый объект</param>
        /// <returns>DTO объекта с возможностью изменения свойств</returns>
        public override DObject RequestChanging(INObject obj)
        {
            var builder = _modifier.EditObject(obj);
            // Marks the object dirty so it is saved even if its fields end up unchanged.
            builder.ForceIsDirty();

            return builder.Change.New.Dto;
        }
    }
}
