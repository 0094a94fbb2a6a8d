/*
 * Reads an object's annotation_version attribute as a UTC date, returning null when the attribute
 * or its date value is missing.
 */
using System;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Xps.Annotations
{
    internal static class AnnotationsExtensions
    {
        public static DateTime? GetRemarksVersionAttributeUtc(this IObject obj)
        {
            return obj.Attributes.TryGetValue("annotation_version", out var value) && value != null ? value.DateValue?.ToUniversalDateTime() : null;
        }
    }
}
