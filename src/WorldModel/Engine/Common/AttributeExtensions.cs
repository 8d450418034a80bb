/*
 * Reads custom attributes by reflection from an enum value's member or from a type, returning the
 * first of the requested kind or null.
 */
using System;
using System.Linq;

namespace WorldModel.Engine.Common
{
    public static class AttributeExtensions
    {
        public static TAttribute GetAttribute<TAttribute>(this Enum enumValue)
        where TAttribute : System.Attribute
        {
            // A value with no named member, such as an undefined number cast to the enum, finds
            // nothing here and throws.
            var memberInfo = enumValue.GetType().GetMember(enumValue.ToString()).FirstOrDefault();
            if (memberInfo == null) 
                throw new Exception("Enum value " + enumValue.ToString() + " not found in enum ??");

            return memberInfo.GetCustomAttributes(typeof(TAttribute), true).Cast<TAttribute>().FirstOrDefault();
        }

        public static TAttribute GetAttribute<TAttribute>(this Type type)
        where TAttribute : System.Attribute
        {
            return type.GetCustomAttributes(typeof(TAttribute), false).Cast<TAttribute>().FirstOrDefault();
        }
    }
}
