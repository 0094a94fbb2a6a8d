namespace Welletec.Pilot.DataModifier
{
    using System;
    using System.Collections.Generic;

    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.DataClasses.Markups;

    /// <summary>
    /// Creates and updates annotations on a document, either from a markup container or from a list
    /// of markups.
    /// </summary>
    public interface IAnnotationModifier : IModifier
    {
        /// <summary>
        /// Создает новую запись обсуждения
        /// </summary>
        /// <param name="remarkId">уникальный идентификатор обсуждения</param>
        /// <param name="document">документ к которому оставлена заметка</param>
        /// <param name="annotationContainer">информация разметки</param>
        /// <param name="typeId">тип</param>
        /// <param name="version">версия</param>
        IObjectChangeBuilder CreateAnnotation(Guid remarkId, INObject document, AnnotationContainer annotationContainer, int typeId, DateTime version);

        /// <summary>
        /// Создает новую запись обсуждения
        /// </summary>
        /// <param name="annotationId">уникальный идентификатор обсуждения</param>
        /// <param name="document">документ к которому оставлена заметка</param>
        /// <param name="markups">разметка</param>
        /// <param name="typeId">тип</param>
        /// <param name="version">версия</param>
        IObjectChangeBuilder CreateAnnotation(Guid annotationId, INObject document, IEnumerable<Markup> markups, int typeId, DateTime version);

        /// <summary>
        /// Обновляет запись обсуждения
        /// </summary>
        /// <param name="remarkId">уникальный идентификатор обсуждения</param>
        /// <param name="annotationContainer">информация разметки</param>
        /// <param name="version">версия</param>
        IObjectChangeBuilder UpdateAnnotation(Guid remarkId, AnnotationContainer annotationContainer, DateTime version);

        /// <summary>
        /// Обновляет запись обсуждения
        /// </summary>
        /// <param name="annotationId">уникальный идентификатор обсуждения</param>
        /// <param name="markups">разметка</param>
        /// <param name="version">версия</param>
        IObjectChangeBuilder UpdateAnnotation(Guid annotationId, IEnumerable<Markup> markups, DateTime version);
    }
}
