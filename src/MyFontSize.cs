/*
 * Combo box of font sizes built from a fixed table of named rows followed by numeric rows, where
 * some sizes appear in both. The static constructor keys the table by size in tenths of a point.
 * One dictionary maps each size to the first row holding it, which is used to select a row. A
 * sorted list of distinct sizes is binary-searched to step to the next or previous size and fixes
 * the allowed range. Typed text is parsed and clamped into that range.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;

namespace RenlaNor
{
    public class MyFontSize : CommandComboBox
    {
        /// <summary>
        /// Smallest and largest table sizes, set once by the static constructor; with this table
        /// they are 4 and 300.
        /// </summary>
        public static double s_MinFontSize { get; protected set; }
        public static double s_MaxFontSize { get; protected set; }

        /// <summary>
        /// Rows appear in this order; duplicate sizes such as 10.5 are allowed because the lookups
        /// keep only the first row holding each size.
        /// </summary>
        private static FontSizeDesc[] s_AllFontSize = new FontSizeDesc[] { 
                new FontSizeDesc(54,"特号"),
                new FontSizeDesc(42,"初号"),
                new FontSizeDesc(36,"小初"),
                new FontSizeDesc(26,"一号"),
                new FontSizeDesc(24,"小一"),
                new FontSizeDesc(22,"二号"),
                new FontSizeDesc(18,"小二"),
                new FontSizeDesc(16,"三号"),
                new FontSizeDesc(15,"小三"),
                new FontSizeDesc(14,"四号"),
                new FontSizeDesc(12,"小四"),
                new FontSizeDesc(10.5,"五号"),
                new FontSizeDesc(9,"小五"),
                new FontSizeDesc(7.5,"六号"),
                new FontSizeDesc(6.5,"小六"),
                new FontSizeDesc(5.5,"七号"),
                new FontSizeDesc(5,"八号"),
                new FontSizeDesc(4,"4"),
                new FontSizeDesc(5,"5"),
                new FontSizeDesc(6,"6"),
                new FontSizeDesc(7,"7"),
                new FontSizeDesc(7.5,"7.5"),
                new FontSizeDesc(8,"8"),
                new FontSizeDesc(9,"9"),
                new FontSizeDesc(10,"10"),
                new FontSizeDesc(10.5,"10.5"),
                new FontSizeDesc(11,"11"),
                new FontSizeDesc(12,"12"),
                new FontSizeDesc(14,"14"),
                new FontSizeDesc(16,"16"),
                new FontSizeDesc(18,"18"),
                new FontSizeDesc(20,"20"),
                new FontSizeDesc(22,"22"),
                new FontSizeDesc(24,"24"),
                new FontSizeDesc(26,"26"),
                new FontSizeDesc(28,"28"),
                new FontSizeDesc(30,"30"),
                new FontSizeDesc(32,"32"),
                new FontSizeDesc(36,"36"),
                new FontSizeDesc(40,"40"),
                new FontSizeDesc(44,"44"),
                new FontSizeDesc(48,"48"),
                new FontSizeDesc(50,"50"),
                new FontSizeDesc(52,"52"),
                new FontSizeDesc(56,"56"),
                new FontSizeDesc(60,"60"),
                new FontSizeDesc(64,"64"),
                new FontSizeDesc(68,"68"),
                new FontSizeDesc(70,"70"),
                new FontSizeDesc(72,"72"),
                new FontSizeDesc(76,"76"),
                new FontSizeDesc(80,"80"),
                new FontSizeDesc(84,"84"),
                new FontSizeDesc(88,"88"),
                new FontSizeDesc(92,"92"),
                new FontSizeDesc(96,"96"),
                new FontSizeDesc(100,"100"),
                new FontSizeDesc(110,"110"),
                new FontSizeDesc(120,"120"),
                new FontSizeDesc(130,"130"),
                new FontSizeDesc(140,"140"),
                new FontSizeDesc(150,"150"),
                new FontSizeDesc(160,"160"),
                new FontSizeDesc(170,"170"),
                new FontSizeDesc(180,"180"),
                new FontSizeDesc(190,"190"),
                new FontSizeDesc(200,"200"),
                new FontSizeDesc(210,"210"),
                new FontSizeDesc(220,"220"),
                new FontSizeDesc(230,"230"),
                new FontSizeDesc(240,"240"),
                new FontSizeDesc(250,"250"),
                new FontSizeDesc(260,"260"),
                new FontSizeDesc(270,"270"),
                new FontSizeDesc(280,"280"),
                new FontSizeDesc(290,"290"),
                new FontSizeDesc(300,"300"),
    };

        #region FontSizeDesc类
        /// <summary>
        /// One row: the size in points and the text shown for it, which ToString returns so the
        /// combo box displays it.
        /// </summary>
        public class FontSizeDesc
        {
            public double Size { get; protected set; }
            public string Desc { get; protected set; }
            public FontSizeDesc(double size, string desc)
            {
                Size = size;
                Desc = desc;
            }
            public override string ToString()
            {
                return Desc;
            }
        }
        #endregion

        //下面两个为搜索方便作的索引
        private static Dictionary<int, int> s_FontSize10ToIndex = null;
        /// <summary>
        /// Distinct sizes in tenths of a point, ascending, so 10.5 is held as 105.
        /// </summary>
        private static int[] s_FontSizeSortList = null;

        /// <summary>
        /// 根据数组（没有排序）s_AllFontSize里的数据，计算可以用的字号。
        /// </summary>
        static MyFontSize()
        {
            s_FontSize10ToIndex = new Dictionary<int, int>();
            ArrayList arr = new ArrayList();
            int i = 0;
            foreach (var v in s_AllFontSize)
            {
                // Tenths rounded to nearest, e.g. 10.5 gives 105 and 7.5 gives 75, so fractional
                // sizes become exact integer keys.
                int size = (int)(v.Size * 10 + 0.5);
                // Only the first row of each size is kept, so 12 maps to index 10, the named row,
                // and the sorted list holds each size once.
                if (!s_FontSize10ToIndex.ContainsKey(size))
                {
                    s_FontSize10ToIndex[size] = i;
                    arr.Add(size);
                }
                i++;
            }
            arr.Sort();
            s_FontSizeSortList = (int[])arr.ToArray(typeof(int));

            // Taken after sorting from the first and last elements; an empty table would make
            // these reads fail.
            s_MinFontSize = s_FontSizeSortList[0] / 10.0;
            s_MaxFontSize = s_FontSizeSortList[s_FontSizeSortList.Count() - 1] / 10.0;
        }

        public MyFontSize()
        {
            foreach (var v in s_AllFontSize)
                Items.Add(v);
            // Starts at 12, which selects the first table row holding 12.
            Size = 12;
        }

        /// <summary>
        /// 下一个可用字号
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static double NextSize(double size)
        {
            int index;
            // An exact match steps up one unless it is the largest; a miss keeps the insertion
            // point, which already is the next larger size. E.g. 10.5 gives 11 and 10.3 gives
            // 10.5.
            if (FindFontSizeInSortList((int)(size * 10 + 0.5), out index) && index < s_FontSizeSortList.Count() - 1)
                index++;
            return s_FontSizeSortList[index] / 10.0;
        }

        /// <summary>
        /// 上一个可用字号
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static double PrevSize(double size)
        {
            int index;
            // The index is the exact match or the next larger size, so stepping back one gives the
            // previous smaller size either way; 10.5 and 10.3 both give 10, and 4 stays 4.
            FindFontSizeInSortList((int)(size * 10 + 0.5), out index);
            if (index > 0) index--;
            return s_FontSizeSortList[index] / 10.0;
        }

        /// <summary>
        /// 查找某个字号或者按大小顺序大于某个字号的最小的字号。
        /// </summary>
        /// <param name="size10">以十分之一pt为单位的字号</param>
        /// <param name="index">找到</param>
        /// <returns>true -- 找到精确的字号，false--没有找到精确的字号，index--大于这个字号的最小字号编号</returns>
        protected static bool FindFontSizeInSortList(int size10, out int index)
        {
            //试用二分法查找
            int ileft = 0, iright = s_FontSizeSortList.Count() - 1;
            // Binary search over the ascending list; on a miss ileft ends at the first element
            // larger than size10, or at the list length when size10 exceeds every size.
            while (ileft <= iright)
            {
                // Midpoint taken without adding the two bounds directly.
                int imid = ileft + (iright - ileft) / 2;
                if (s_FontSizeSortList[imid] == size10)
                {
                    index = imid;
                    return true;
                }
                if (s_FontSizeSortList[imid] < size10)
                    ileft = imid + 1;
                else
                    iright = imid - 1;
            }
            index = ileft;
            return false;
        }

        /// <summary>
        /// 得到字号值。
        /// </summary>
        /// <param name="fontSize">字号</param>
        /// <returns>返回 true = 有效，false = 无效。</returns>
        public bool GetSize(ref double fontSize)
        {
            try
            {
                // A chosen row wins over the text; otherwise the text must parse as a double or
                // the method reports failure.
                FontSizeDesc desc = SelectedItem as FontSizeDesc;
                if (desc == null)
                {
                    if (!Double.TryParse(Text, out fontSize))
                        return false;
                }
                else
                    fontSize = desc.Size;
                // Clamped into the table range but still valid, e.g. 2 becomes 4 and 500 becomes
                // 300.
                if (fontSize < s_MinFontSize) fontSize = s_MinFontSize;
                else if (fontSize > s_MaxFontSize) fontSize = s_MaxFontSize;
                return true;
            }
            catch
            {
            }
            // Reached only after an exception is caught above, reporting the size as invalid.
            return false;
        }

        public double Size
        {
            get
            {
                double size=0;
                // Falls back to 12 whenever GetSize fails, such as on unparsable text.
                if (GetSize(ref size)) return size;
                else return 12;
            }
            set
            {
                int size10 = (int)(value * 10 + 0.5);
                // A table size selects its first row. Any other size clears the selection and is
                // written as text with at most one decimal. E.g. 13.25 rounds to 133 tenths and
                // shows as 13.3, and 13 shows as 13.
                if (s_FontSize10ToIndex.ContainsKey(size10))
                {
                    SelectedIndex = s_FontSize10ToIndex[size10];
                }
                else
                {
                    SelectedIndex = -1;
                    if (size10 % 10 == 0)
                        Text = String.Format("{0}", size10 / 10);
                    else
                        Text = String.Format("{0}.{1}", size10 / 10, size10 % 10);
                }
            }
        }
    }
}
