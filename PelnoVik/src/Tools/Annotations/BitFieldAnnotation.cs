/*
 * Attribute placed on a field, once per named bit since AllowMultiple permits several, recording
 * each bit's name, integer value and description exactly as passed to its constructor.
 */
using System;

namespace PelnoVik.Tools.Annotations
{
    /// <summary>
    /// One named bit of a BitField config option.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class BitFieldAnnotation : Attribute
    {
        public string name;
        public int value;
        public string description;

        public BitFieldAnnotation(string name, int value, string description)
        {
            this.name = name;
            this.value = value;
            this.description = description;
        }
    }
}
