/*
 * Declares how a card handler writes attribute values by name, with one overload per value kind:
 * text, numbers, dates, identifiers and arrays.
 */
using System;

namespace Welletec.Pilot.SDK.ObjectCard
{
    public interface IAttributeModifier
    {
        void SetValue(string name, string value);
        void SetValue(string name, long value);
        void SetValue(string name, double value);
        void SetValue(string name, DateTime value);
        void SetValue(string name, decimal value);
        void SetValue(string name, Guid value);
        void SetValue(string name, int[] value);
        void SetValue(string name, Guid[] value);
        void SetValue(string name, string[] value);
    }
}
