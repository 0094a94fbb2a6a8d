/*
 * Helpers for building object changes: adding access records to a DObject and keeping a document
 * version's annotation and markup attributes up to date. The annotation and markup writers read
 * the previous object's attribute, merge in the entry for the given version and write the whole
 * collection back. They then record the version's ticks in the markups_version list, so every
 * stored version stays listed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Welletec.Pilot.Common.Annotations;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Markups;

namespace Welletec.Pilot.DataModifier
{
    public static class ObjectChangeBuilderExtensions
    {
        /// <summary>
        /// The older callers' form (038 Tasks/): grants the level to the org unit, with no expiry.
        /// </summary>
        public static IObjectChangeBuilder ImproveAccessRights(this IObjectChangeBuilder changeBuilder, int orgUnitId, AccessLevel accessLevel)
        {
            return changeBuilder.AddAccessRecord(orgUnitId, accessLevel, DateTime.MaxValue);
        }

        public static void AddAccessRecord(this DObject obj, int orgUnitId, AccessLevel accessLevel, DateTime validThough,
            int recordOwnerPosition,
            AccessInheritance inheritance = AccessInheritance.None, AccessType type = AccessType.Allow,
            int[] typeIds = null)
        {
            // The record is tied to this object's Id and carries the given owner position
            // alongside the granted unit.
            obj.Access.AddDistinct(
                new AccessRecord(orgUnitId, recordOwnerPosition, obj.Id, new Access(accessLevel, validThough, inheritance, type, typeIds)));
        }

        public static void AddCreatorAccess(this DObject obj, int orgUnitId)
        {
            // The org unit is both grantee and owner of the creator record, whose level comes from
            // AccessCalculator.GetCreatorAccess.
            obj.Access.AddDistinct(new AccessRecord(orgUnitId, orgUnitId, obj.Id, AccessCalculator.GetCreatorAccess()));
        }

        /// <summary>
        /// Добавить аннотацию или обновить аннотацию указанной версии
        /// </summary>
        /// <param name="versionUtc">Версия аннотации</param>
        /// <param name="container">Аннотация</param>
        /// <param name="prevValue">Предыдущее значение объекта без изменений. Если не указано, будет создана новая коллекция аннотаций.</param>
        /// <param name="updatePosition">Обновить атрибут аннотаций в соответствии с версией аннотации</param>
        public static IObjectChangeBuilder SetRemarkAnnotationAttribute(this IObjectChangeBuilder changeBuilder, DateTime versionUtc,
            AnnotationContainer container, INObject prevValue = null, bool updatePosition = true)
        {
            // With updatePosition false or no container, the annotation list is left alone and
            // only the version markers below are written.
            if (updatePosition && container != null)
            {
                List<AnnotationContainer> annotations;
                if (prevValue != null && prevValue.Attributes.TryGetValue("annotation", out var attribute))
                {
                    using (var sr = new StringReader((string)attribute))
                        annotations = (List<AnnotationContainer>)AnnotationSerializers.AnnotationSerializer.Deserialize(sr);
                }
                else
                {
                    annotations = new List<AnnotationContainer>();
                }

                // This stamps the caller's container object itself, so the container is changed
                // even if the method returns early.
                container.Version = versionUtc;

                var exist = annotations.FindIndex(c => c.Version == versionUtc);
                if (exist != -1)
                {
                    var prevContainer = annotations[exist];

                    // An identical container for this version means there is nothing to change, so
                    // the builder is returned without touching any attribute, including the
                    // version markers.
                    if (prevContainer.Equals(container))
                        return changeBuilder;

                    annotations[exist] = container;
                }
                else
                    annotations.Add(container);

                // The whole list, not only the changed entry, is written back as the new
                // annotation value.
                var annotationString = AnnotationSerializers.SerializeToString(annotations);
                changeBuilder.SetAttribute("annotation", annotationString);
            }

            // Markup containers, or no container, are recorded in markups_version. Other kinds get
            // a flag attribute named after the ticks; for example, ticks 500 gives annotation500
            // set to 1.
            if (container == null || container.Kind == "Markup")
                SetMarkupsVersionAttribute(changeBuilder, versionUtc.Ticks, prevValue);
            else
                changeBuilder.SetAttribute("annotation" + versionUtc.Ticks, DValue.GetDValue(1));

            return changeBuilder;
        }

        public static IObjectChangeBuilder SetMarkupAttribute(this IObjectChangeBuilder changeBuilder,
            DateTime versionUtc,
            IEnumerable<Markup> markups,
            INObject prevValue = null,
            bool updatePosition = true)
        {
            MarkupCollection collection;

            // The stored markups are kept and the given version is added to them or replaced; with
            // no stored markups the collection starts empty.
            if (prevValue != null && prevValue.Attributes.TryGetValue("markups", out var attribute))
            {
                collection = MarkupSerializer.Deserialize(attribute.ArrayByteValue);
            }
            else
            {
                collection = new MarkupCollection(null);
            }


            var ticks = versionUtc.Ticks;
            // Versions are keyed by the tick count of versionUtc: a new version is added, and an
            // existing one has its markups replaced in place.
            var version = collection.GetVersion(ticks);
            // ReSharper disable once ConvertIfStatementToNullCoalescingExpression
            if (version == null)
            {
                version = new MarkupVersion(ticks, markups);
                collection.AddOrReplace(version);
            }
            else
            {
                version.SetMarkups(markups);
            }

            // The whole collection is serialized to bytes and stored, and then the version's ticks
            // are listed in markups_version.
            var bytes = MarkupSerializer.Serialize(collection);
            changeBuilder.SetAttribute("markups", bytes);
            SetMarkupsVersionAttribute(changeBuilder, ticks, prevValue);
            return changeBuilder;
        }

        public static IObjectChangeBuilder SetRemarksVersionAttribute(this IObjectChangeBuilder changeBuilder, DateTime versionUtc)
        {
            // The version is stored converted to local time, not as the UTC value given.
            changeBuilder.SetAttribute("annotation_version", versionUtc.ToLocalTime());
            return changeBuilder;
        }

        private static void SetMarkupsVersionAttribute(IObjectChangeBuilder changeBuilder, long versionTicks, INObject prevValue)
        {
            var current = new List<string>();
            // The previous list is copied only when the attribute exists and holds an array;
            // otherwise the list starts empty.
            if (prevValue != null && prevValue.Attributes.TryGetValue("markups_version", out var attribute)
                                  && attribute.ArrayValue != null)
            {
                current.AddRange(attribute.ArrayValue);
            }

            var version = versionTicks.ToString();
            // Existing order is kept and a repeated version is not added twice: ["100"] with ticks
            // 200 gives ["100","200"], and with ticks 100 it stays ["100"].
            if (!current.Contains(version))
                current.Add(version);

            changeBuilder.SetAttribute("markups_version", DValue.GetDValue(current.ToArray()));
        }
    }
}
