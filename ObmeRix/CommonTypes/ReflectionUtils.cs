using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace BelraVex.ObmeRix.CommonTypes
{
    public static class ReflectionUtils
    {
        /// <summary>
        /// Returns the list of attributes.
        /// </summary>
        /// <typeparam name="TAttribute">Attribute type.</typeparam>
        /// <typeparam name="TInstance">The type with member.</typeparam>
        /// <param name="memberName">Member name.</param>
        /// <param name="bindingFlags">Binding flags.</param>
        /// <param name="searchInheritance">By default is 'false'.</param>
        /// <returns>Collection of instances of an attribute type.</returns>
        public static IEnumerable<TAttribute> GetAttributes<TAttribute, TInstance>(string memberName,
            BindingFlags bindingFlags, bool searchInheritance = false)
            where TAttribute : Attribute
        {
            var type = typeof (TInstance);
            // Overloads sharing the name are all returned, so attributes from each are merged.
            var members = type.GetMember(memberName, bindingFlags).ToList();

            return members
                .SelectMany(memberInfo => memberInfo.GetCustomAttributes(typeof (TAttribute), searchInheritance))
                .Select(attribute => attribute as TAttribute)
                .Where(attribute => attribute != null)
                .ToList();
        }

        /// <summary>
        /// Returns the list of attributes.
        /// </summary>
        /// <typeparam name="TAttribute">Attribute type.</typeparam>
        /// <typeparam name="TInstance">The type with member.</typeparam>
        /// <param name="enumMember">Enum member name.</param>
        /// <returns>Collection of instances of an attribute type.</returns>
        public static IEnumerable<TAttribute> GetAttributes<TAttribute, TInstance>(this Enum enumMember)
            where TAttribute : Attribute
            where TInstance : struct, IConvertible
        {
            // Enum members are public static fields, so the member is looked up by its name with
            // these flags.
            return GetAttributes<TAttribute, TInstance>(enumMember.ToString(),
                BindingFlags.Static | BindingFlags.Public);
        }

        /// <summary>
        /// Matches a field by its Description attribute, or by its name when it has none; the first
        /// match wins.
        /// </summary>
        public static T GetValueFromDescription<T>(string description)
        {
            var type = typeof(T);

            if (!type.IsEnum)
            {
                throw new InvalidOperationException();
            }

            // GetFields also returns the instance field value__, which has no Description and is
            // matched by name.
            foreach (var field in type.GetFields())
            {
                if (Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
                {
                    if (attribute.Description == description)
                    {
                        return (T)field.GetValue(null);
                    }
                }
                else
                {
                    if (field.Name == description)
                    {
                        return (T)field.GetValue(null);
                    }
                }
            }

            // Thrown when no field matches, so callers must handle unknown descriptions.
            throw new ArgumentException("Not found.", nameof(description));
        }
    }
}
