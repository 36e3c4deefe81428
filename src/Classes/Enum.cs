/*
 * Returns the Description attribute text of an enum value of type T, or the value's name when the
 * member carries none.
 */
using System;
using System.ComponentModel;

namespace Classes
{
    public static class Enum<T>
    {
        public static string Description(T value)
        {
            DescriptionAttribute[] attributes = (DescriptionAttribute[])typeof(T)
                .GetField(value.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }
    }
}
