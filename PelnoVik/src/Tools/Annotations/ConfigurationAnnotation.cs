/*
 * Declares an attribute that carries a configuration entry's type, name, description, default
 * value, and whether it may hold several values. The two constructors differ only in setting
 * multiple, which otherwise stays false.
 */
using System;

namespace PelnoVik.Tools.Annotations
{
	public class ConfigurationAnnotation : Attribute
    {
        /// <summary>
        /// Members are numbered from 1 to 8, so the default value 0 matches no member.
        /// </summary>
        public enum ConfigType
        {
            Directory = 1,
            Number = 2,
            String = 3,
            Option = 4,
            BitField = 5,
            URL = 6,
            Boolean = 7,
            ProgramDomain = 8
        }

        public ConfigType type;
        public string name;
        public string description;
        public Object defaultValue;
        public bool multiple = false;

        public ConfigurationAnnotation(ConfigType type, object defaultValue, string name, string description)
        {
            this.name = name;
            this.description = description;
            this.type = type;
            this.defaultValue = defaultValue;
        }

        public ConfigurationAnnotation(ConfigType type, object defaultValue, bool multiple, string name, string description)
        {
            this.name = name;
            this.description = description;
            this.type = type;
            this.multiple = multiple;
            this.defaultValue = defaultValue;
        }
    }
}
