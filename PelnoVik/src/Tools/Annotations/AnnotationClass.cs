using System;

namespace PelnoVik.Tools.Annotations
{
    /// <summary>
    /// Names and describes a class of config options for a config editor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AnnotationClass : Attribute
    {
        public string name;
        public string description;
        /// <summary>
        /// When true the options of the base class are shown with this class's own.
        /// </summary>
        public bool inherited = false;

        public AnnotationClass(string name, string description)
        {
            this.name = name;
            this.description = description;
        }

        public AnnotationClass(string name, string description, bool inherited)
        {
            this.name = name;
            this.description = description;
            this.inherited = inherited;
        }
    }
}
