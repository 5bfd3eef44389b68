/*
 * Converts enum values to and from display text held in application resources. EnumExTypeConvert
 * finds the StringEnumDesc attribute on an enum field and returns that resource string, falling
 * back to the member name. When parsing, it accepts either the name or that text.
 * EnumExValueSerializer reads and writes plain member names, so XAML output does not depend on
 * resource text.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;

namespace RenlaNor.Objects
{
	/// <summary>
	/// 枚举值的显示文本：Resource 为应用程序资源中字符串的键。
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class StringEnumDescAttribute : Attribute
	{
		public string Resource { get; set; }
	}

	/// <summary>
	/// 枚举值显示为其 StringEnumDesc 指定的资源文本；从字符串转换时接受名称或该文本。
	/// </summary>
	public class EnumExTypeConvert<T> : TypeConverter where T : struct
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			var text = value as string;
			if (text == null)
				return base.ConvertFrom(context, culture, value);
			T result;
			// Names are tried first; Enum.TryParse also accepts numeric strings such as "2".
			if (Enum.TryParse(text, out result))
				return result;
			// Otherwise each value's display text is compared exactly, and no match throws
			// FormatException.
			foreach (T item in Enum.GetValues(typeof(T)))
				if (GetText(item) == text)
					return item;
			throw new FormatException(text);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is T)
				return GetText((T)value);
			return base.ConvertTo(context, culture, value, destinationType);
		}

		/// <summary>资源文本；没有资源时为名称。</summary>
		private static string GetText(T value)
		{
			string name = value.ToString();
			var field = typeof(T).GetField(name);
			var desc = field == null ? null : (StringEnumDescAttribute)Attribute.GetCustomAttribute(field, typeof(StringEnumDescAttribute));
			// Without a running Application, the name is returned.
			if (desc == null || Application.Current == null)
				return name;
			// A missing or non-string resource also falls back to the name.
			return Application.Current.TryFindResource(desc.Resource) as string ?? name;
		}
	}

	/// <summary>
	/// 枚举值以名称写入 XAML（不用 EnumExTypeConvert 的显示文本）。
	/// </summary>
	public class EnumExValueSerializer<T> : ValueSerializer where T : struct
	{
		public override bool CanConvertFromString(string value, IValueSerializerContext context)
		{
			// Every string is claimed convertible, but Enum.Parse throws on a name it does not
			// know.
			return true;
		}

		public override bool CanConvertToString(object value, IValueSerializerContext context)
		{
			return value is T;
		}

		public override object ConvertFromString(string value, IValueSerializerContext context)
		{
			return Enum.Parse(typeof(T), value);
		}

		public override string ConvertToString(object value, IValueSerializerContext context)
		{
			return value.ToString();
		}
	}
}
