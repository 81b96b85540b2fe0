using Domino.CommonResource.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Domino.Utility.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// ویژگی منبع (نام فارسی، گروه، نوع داده) یک عضو شمارشی
        /// </summary>
        public static ResourceEnumField GetResourceField(this Enum value)
        {
            return value?.GetField()?.GetCustomAttribute<ResourceEnumField>(false);
        }

        /// <summary>
        /// متن توضیح یک عضو شمارشی؛ در نبود توضیح، نام عضو
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            if (value == null)
                return string.Empty;

            var attribute = value.GetField()?.GetCustomAttribute<DescriptionAttribute>(false);
            return attribute?.Description ?? value.GetField()?.Name ?? value.ToString();
        }

        /// <summary>
        /// متن توضیح فیلد ثابتی از نوع T که نامش برابر کد داده شده است (مانند کدهای خطا)
        /// </summary>
        public static string GetDescription<T>(this string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName))
                return string.Empty;

            var field = typeof(T).GetField(fieldName, BindingFlags.Public | BindingFlags.Static);
            var attribute = field?.GetCustomAttribute<DescriptionAttribute>(false);
            return attribute?.Description ?? string.Empty;
        }

        public static T ParseEnum<T>(this string value) where T : struct
        {
            return value.ParseEnum(default(T));
        }

        public static T ParseEnum<T>(this string value, T defaultValue) where T : struct
        {
            if (string.IsNullOrWhiteSpace(value))
                return defaultValue;

            return Enum.TryParse(value.Trim(), true, out T result) && Enum.IsDefined(typeof(T), result)
                ? result
                : defaultValue;
        }

        public static List<T> GetValues<T>() where T : struct
        {
            return Enum.GetValues(typeof(T)).Cast<T>().ToList();
        }

        public static List<FieldInfo> GetFieldsByAttribute<TEnum, TAttribute>() where TEnum : struct where TAttribute : Attribute
        {
            return typeof(TEnum).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(field => field.IsDefined(typeof(TAttribute), false))
                .ToList();
        }

        // عضو یک مقدار: نام‌های دیگر همان مقدار (نام مستعار) پس از عضو و بدون ویژگی تعریف شده‌اند
        private static FieldInfo GetField(this Enum value)
        {
            return value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(field => Equals(field.GetValue(null), value));
        }
    }
}
