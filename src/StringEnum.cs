using System;
using System.Reflection;

namespace Dalsavex.WelmeTix.Diagramming
{
    /// <summary>
    /// The text that StringEnum.GetStringValue gives for an enum member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        private string _value;

        public string Value
        {
            get { return _value; }
        }

        public StringValueAttribute(string value)
        {
            _value = value;
        }
    }

    /// <summary>
    /// Summary description for StringEnum.
    /// </summary>
    public static class StringEnum
    {
        /// <summary>
        /// Returns the StringValue text of the member, or null when it has none. The text is
        /// interned, so a member gives the same string instance on every call: the container's
        /// event keys depend on that, because EventHandlerList compares keys by reference.
        /// </summary>
        public static string GetStringValue(Enum value)
        {
            FieldInfo fi = value.GetType().GetField(value.ToString());
            StringValueAttribute[] attrs = (StringValueAttribute[])fi.GetCustomAttributes(typeof(StringValueAttribute), false);

            if (attrs.Length > 0)
                return String.Intern(attrs[0].Value);

            return null;
        }

        /// <summary>
        /// Returns the member of T with that number.
        /// </summary>
        public static T NumToEnum<T>(int number)
        {
            return (T)Enum.ToObject(typeof(T), number);
        }
    }
}
