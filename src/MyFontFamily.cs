/*
 * Wraps installed WPF font families for a font list: each entry keeps the family, a display name
 * chosen by language, a favorite rank and the styles it supports. NormalFontFamilies builds the
 * list once on first access, skipping families without names or typefaces, sorts it by rank and
 * then name, and fills a dictionary from every upper-cased family name to its entry.
 * GetMyFontFamily and Default both go through that property, so the dictionary and the default
 * exist only after the first call builds them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;

namespace RenlaNor
{
    /// <summary>本地字体源。</summary>
    public class MyFontFamily : IComparable<MyFontFamily>, IComparable
    {
        /// <summary>
        /// Both caches stay null until NormalFontFamilies first runs and are then filled together.
        /// </summary>
        protected static ArrayList normalFontFamilies = null;
        protected static Dictionary<string, MyFontFamily> dicMyFontFamilies = null;

        public FontFamily FontFamily { get; protected set; }
        public FamilyFavoriteType FavoriteType { get; protected set; }
        public string Source { get; protected set; }
        public FontStyle Style { get; protected set; }
        public SupportedStyle SupportedStyle { get; protected set; }

        /// <summary>常用本地字体。</summary>
        public static ArrayList NormalFontFamilies
        {
            get
            {
                if (normalFontFamilies == null)
                {
                    normalFontFamilies = new ArrayList();
                    dicMyFontFamilies = new Dictionary<string, MyFontFamily>();
                    // A family that throws while being read is skipped, so one unreadable font
                    // does not stop the rest from loading.
                    foreach (FontFamily ff in Fonts.SystemFontFamilies)
                    {
                        try
                        {
                            if (ff.FamilyNames == null)
                                continue;
                            if (ff.FamilyNames.Count <= 0)
                                continue;

                            FamilyTypeface tf = MyFontFamily.FirstTypeface(ff);
                            if (tf == null)
                                continue;

                            // The entry's style is the style of the typeface picked by
                            // FirstTypeface.
                            MyFontFamily myff = new MyFontFamily(ff, tf.Style);
                            normalFontFamilies.Add(myff);
                            // Every localized name maps to the same entry; when two families share
                            // a name, the one read later wins.
                            foreach (string name in ff.FamilyNames.Values)
                                dicMyFontFamilies[name.ToUpper()] = myff;
                        }
                        catch { }
                    }
                    // Sorting uses CompareTo, so favorite ranks group first and names within a
                    // rank are compared ignoring case.
                    normalFontFamilies.Sort();
                }
                return normalFontFamilies;
            }
        }

        protected static MyFontFamily defaultFontFamily = null;

        public static MyFontFamily Default
        {
            get
            {
                if (defaultFontFamily == null)
                {
                    // The first sorted entry becomes the cached default; with no usable fonts it
                    // stays null and is looked up again on the next call.
                    ArrayList list = NormalFontFamilies;
                    if (list != null && list.Count > 0)
                        defaultFontFamily = (list[0] as MyFontFamily);
                }
                return defaultFontFamily;
            }
        }


        public static XmlLanguage LanguageUS { get; protected set; }
        public static XmlLanguage LanguageCurr { get; protected set; }
        /// <summary>
        /// Resolves the two languages once: en-us and the installed UI culture, which GetBestSource
        /// tries first.
        /// </summary>
        static MyFontFamily()
        {
            LanguageUS = XmlLanguage.GetLanguage("en-us");
            LanguageCurr = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.InstalledUICulture.Name);
        }

        // 不判断字体是否合法
        public MyFontFamily(FontFamily ff)
        {
            FontFamily = ff;
            bool _isCurr = false;
            Source = GetBestSource(ff, out _isCurr);
            FavoriteType = GetFavoriteType(Source, _isCurr);
            SupportedStyle = GetSupportedStyle(ff);
            // The style falls to Normal, then Italic, then Oblique among the supported ones; a
            // family with none of these leaves Style unassigned.
            if ((SupportedStyle & SupportedStyle.Normal) != SupportedStyle.None)
                Style = FontStyles.Normal;
            else if ((SupportedStyle & SupportedStyle.Italic) != SupportedStyle.None)
                Style = FontStyles.Italic;
            else if ((SupportedStyle & SupportedStyle.Oblique) != SupportedStyle.None)
                Style = FontStyles.Oblique;
            else
                return;
        }
        /// <summary>
        /// Same setup, but the caller's style is used without checking it against SupportedStyle.
        /// </summary>
        public MyFontFamily(FontFamily ff, FontStyle style)
        {
            FontFamily = ff;
            bool _isCurr = false;
            Source = GetBestSource(ff, out _isCurr);
            FavoriteType = GetFavoriteType(Source, _isCurr);
            SupportedStyle = GetSupportedStyle(ff);
            Style = style;
        }

        public static MyFontFamily GetMyFontFamily(string fontName)
        {
            // Reading the property first makes sure the dictionary is built before the lookup; the
            // name is upper-cased to match the stored keys, and an unknown name returns null.
            ArrayList list = NormalFontFamilies;
            fontName = fontName.ToUpper();
            if (!dicMyFontFamilies.ContainsKey(fontName))
                return null;
            else
                return dicMyFontFamilies[fontName];
        }

        public static bool IsStyleAvailable(FontFamily ff, FontStyle style)
        {
            foreach (FamilyTypeface ft in ff.FamilyTypefaces)
            {
                if (ft.Style == style)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Prefers a Normal typeface, then an Italic one, then whichever comes first; null only
        /// when the family has no typefaces.
        /// </summary>
        public static FamilyTypeface FirstTypeface(FontFamily ff)
        {
            foreach (FamilyTypeface ft in ff.FamilyTypefaces)
            {
                if (ft.Style == FontStyles.Normal)
                    return ft;
            }
            foreach (FamilyTypeface ft in ff.FamilyTypefaces)
            {
                if (ft.Style == FontStyles.Italic)
                    return ft;
            }
            foreach (FamilyTypeface ft in ff.FamilyTypefaces)
            {
                return ft;
            }
            return null;
        }

        protected static string GetBestSource(FontFamily ff, out bool isCurr)
        {
            isCurr = false;
            // A name for the current UI language wins and sets isCurr, otherwise the en-us name is
            // used; a family with at most one name, or with neither language, falls back to
            // ff.Source.
            if (ff.FamilyNames != null && ff.FamilyNames.Count > 1)
            {
                if (ff.FamilyNames.ContainsKey(LanguageCurr))
                {
                    isCurr = true;
                    return (ff.FamilyNames[LanguageCurr]);
                }
                else if (ff.FamilyNames.ContainsKey(LanguageUS))
                    return (ff.FamilyNames[LanguageUS]);
            }
            return (ff.Source);
        }

        protected static FamilyFavoriteType GetFavoriteType(string source, bool isCurr)
        {
            // Fixed names get ranks Favorite1 to Favorite4, compared ignoring case; any other name
            // is Normal when it came from the current language and Favorite5 otherwise.
            if (source.Equals("黑体", StringComparison.OrdinalIgnoreCase))
                return FamilyFavoriteType.Favorite1;

            if (source.Equals("宋体", StringComparison.OrdinalIgnoreCase)
                    || source.Equals("新宋体", StringComparison.OrdinalIgnoreCase))
                return FamilyFavoriteType.Favorite2;

            if (source.Equals("Microsoft YaHei", StringComparison.OrdinalIgnoreCase)
                    || source.Equals("微软雅黑", StringComparison.OrdinalIgnoreCase))
                return FamilyFavoriteType.Favorite3;

            if (source.Equals("仿宋", StringComparison.OrdinalIgnoreCase)
                    || source.Equals("楷体", StringComparison.OrdinalIgnoreCase)
                    || source.Equals("幼圆", StringComparison.OrdinalIgnoreCase)
                    || source.Equals("隶书", StringComparison.OrdinalIgnoreCase))
                return FamilyFavoriteType.Favorite4;

            return isCurr ? FamilyFavoriteType.Normal : FamilyFavoriteType.Favorite5;
        }

        protected static SupportedStyle GetSupportedStyle(FontFamily ff)
        {
            // Collects only Normal, Italic and Oblique; any other style adds no flag.
            SupportedStyle ss = SupportedStyle.None;
            foreach (FamilyTypeface ft in ff.FamilyTypefaces)
            {
                if (ft.Style == FontStyles.Normal)
                    ss |= SupportedStyle.Normal;
                else if (ft.Style == FontStyles.Italic)
                    ss |= SupportedStyle.Italic;
                else if (ft.Style == FontStyles.Oblique)
                    ss |= SupportedStyle.Oblique;
            }
            return ss;
        }

        public int CompareTo(MyFontFamily obj)
        {
            // Null, and in the object overload anything that is not a MyFontFamily, sorts before
            // this entry.
            if (obj == null)
                return 1;

            // Equal ranks compare Source ignoring case; otherwise the smaller FavoriteType value
            // sorts first.
            if (FavoriteType == obj.FavoriteType)
                return string.Compare(Source, obj.Source, true);
            return FavoriteType <= obj.FavoriteType ? -1 : 1;
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as MyFontFamily);
        }
    }
}
