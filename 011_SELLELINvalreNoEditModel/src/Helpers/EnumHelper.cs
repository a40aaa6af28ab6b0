/*
 * Maps enum values to and from the text of their DescriptionAttribute, falling back to the member
 * name where a member has none. It also lists every value of an enum type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.Remoting.Messaging;

namespace Helpers
{
    public static class EnumHelper
    {
        #region enum幫助擴展方法
        /// <summary>
        /// Looks up the field named by eVal.ToString(), so eVal must be a single named member; a
        /// combined or undefined value has no such field. Only the first DescriptionAttribute found
        /// is used.
        /// </summary>
        public static string GetDescription<T>(T eVal, bool useToStringIfNoDescription = true) where T : struct, IConvertible
        {
            var attributes = (DescriptionAttribute[])eVal.GetType().GetField(eVal.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes == null || attributes.Length < 1)
            {
                // nothing, we have to returns something
                if (useToStringIfNoDescription)
                    return eVal.ToString();
                else
                    return null;
            }

            return attributes[0].Description;
        }

        /// <summary>
        /// Linear scan in Enum.GetValues order, compared against GetDescription with its name
        /// fallback, so an undescribed member also matches by name. The first match wins;
        /// defIfNotFound comes back when nothing matches, including when desc is null.
        /// </summary>
        public static T FromDescription<T>(string desc, T defIfNotFound) where T : struct, IConvertible
        {
            foreach (var val in GetArrayOfAllValues<T>())
            {
                if (GetDescription<T>(val) == desc) return val;
            }

            return defIfNotFound;
        }

        /// <summary>
        /// 枚举适用于数组
        /// IConvertible： 可被转化的类型 ChangeType 对object进行 类型转化，具有转化功能，被转化的类型都实现了IConvertible接口。 
        /// </summary>
        /// <typeparam name="T"></typeparam> 
        /// <returns></returns>
        public static List<T> GetArrayOfAllValues<T>() where T : struct, IConvertible
        {
            // The struct and IConvertible constraints still allow non-enum types such as int,
            // hence this runtime check.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("Type must be an enumeration");
            }
            List<T> values = new List<T>();
            var valuesInEnum = Enum.GetValues(typeof(T));
            for (int i = 0; i < valuesInEnum.Length; i++)
            {
                values.Add((T)Convert.ChangeType(valuesInEnum.GetValue(i), typeof(T)));
            }
            return values;
        }




        #endregion

        /// <typeparam name="T"></typeparam> 
        /// <param name="description"></param> 
        /// <returns></returns>
        public static T GetValueFromDescription<T>(string description) where T : Enum
        {
            // Unlike FromDescription, a member that has a DescriptionAttribute matches only by its
            // description, not by its name; members without one match by name. When nothing
            // matches it throws instead of returning a default.
            foreach (FieldInfo field in typeof(T).GetFields())
            {
                if (Attribute.GetCustomAttribute(field,
                typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
                {
                    if (attribute.Description == description)
                        return (T)field.GetValue(null);
                }
                else
                {
                    // 未保存属性的情况 
                    if (field.Name == description)
                        return (T)field.GetValue(null);
                }
            }

            throw new ArgumentException("Not found.", nameof(description));
        }
    }
}
