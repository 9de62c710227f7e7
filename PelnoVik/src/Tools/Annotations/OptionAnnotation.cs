/*
 * Field attribute holding a single name, which ToString returns. AllowMultiple lets one field
 * carry several, one for each listed value.
 */
using System;

namespace PelnoVik.Tools.Annotations
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class OptionAnnotation : System.Attribute
    {
        public string name = "";

        public OptionAnnotation(string name)
        {
            this.name = name;
        }

        public override string ToString()
        {
            return name;
        }

    }
}
