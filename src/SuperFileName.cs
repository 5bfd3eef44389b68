using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;

namespace RenlaNor
{
    /// <summary>
    /// A file name saved with a label. A file beside or below the label file is kept relative to it
    /// (".\sub\name"), so that the label and its files can be moved together; any other name is kept
    /// as it is. Label files hold it as its string.
    /// </summary>
    [TypeConverter(typeof(SuperFileNameConverter))]
    public class SuperFileName : IComparable<SuperFileName>
    {
        private static readonly string relativePrefix = "." + Path.DirectorySeparatorChar;

        private readonly string name;

        public static SuperFileName Empty
        {
            get { return new SuperFileName(null, null); }
        }

        public SuperFileName(string baseFile, string fileName)
        {
            name = fileName ?? string.Empty;
            string basePath = GetBasePath(baseFile);
            if (basePath != null && name.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                name = relativePrefix + name.Substring(basePath.Length);
        }

        public bool IsEmpty
        {
            get { return name.Length == 0; }
        }

        /// <summary>
        /// The folder of the label file with a trailing separator, or null when there is no label file.
        /// </summary>
        private static string GetBasePath(string baseFile)
        {
            if (string.IsNullOrEmpty(baseFile) || !Path.IsPathRooted(baseFile))
                return null;
            string path = Path.GetDirectoryName(baseFile);
            if (string.IsNullOrEmpty(path))
                return null;
            return path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// The name to open: a relative name is taken from the folder of the label file.
        /// </summary>
        public string GetActualName(string baseFile)
        {
            string basePath = GetBasePath(baseFile);
            if (basePath != null && name.StartsWith(relativePrefix))
                return basePath + name.Substring(relativePrefix.Length);
            return name;
        }

        public string GetShownName()
        {
            return name;
        }

        public static string GetShownName(string baseFile, string fileName)
        {
            return new SuperFileName(baseFile, fileName).GetShownName();
        }

        public int CompareTo(SuperFileName other)
        {
            if (other == null)
                return 1;
            return string.Compare(name, other.name, true);
        }

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Reads and writes the name as its string, as XamlWriter and XamlReader need.
        /// </summary>
        public class SuperFileNameConverter : TypeConverter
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
                if (value is string)
                    return new SuperFileName(null, (string)value);
                return base.ConvertFrom(context, culture, value);
            }

            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                if (destinationType == typeof(string) && value is SuperFileName)
                    return value.ToString();
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }
    }
}
