/*
 * Converts between enum values and their Description texts, falling back to member names when no
 * description exists.
 */
using System.ComponentModel;
using System;

namespace Classes
{
    public class EnumUtil
    {
        public static string stringValueOf(Enum value)
        {
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType()
               .GetField(value.ToString())
               .GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? attributes[0].Description : value.ToString();

        }

        /// <summary>
        /// Scans members in declaration order and returns the first whose description, or name,
        /// equals value exactly and case-sensitively. With no match, it throws ArgumentException.
        /// </summary>
        public static object enumValueOf(string value, Type enumType)
        {
            string[] names = Enum.GetNames(enumType);
            foreach (string name in names)
            {
                if (stringValueOf((Enum)Enum.Parse(enumType, name)).Equals(value))
                {
                    return Enum.Parse(enumType, name);
                }
            }

            throw new ArgumentException("A string não foi identificada como atributo de enumeração.");
        }
        
    }
}
