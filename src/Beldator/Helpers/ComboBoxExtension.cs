using System;
using System.Windows.Controls;

namespace Beldator.Helpers
{
    /// <summary>
    /// Choices of a combo box whose items are ComboBoxItems carrying their value in Tag.
    /// </summary>
    public static class ComboBoxExtension
    {
        public static T GetSelectedTag<T>(this ComboBox cbo)
        {
            // Nothing selected, or an item without a Tag of that type, gives default(T).
            ComboBoxItem item = cbo.SelectedItem as ComboBoxItem;
            if (item != null && item.Tag is T)
                return (T)item.Tag;
            return default(T);
        }

        public static string GetSelectedTag(this ComboBox cbo)
        {
            ComboBoxItem item = cbo.SelectedItem as ComboBoxItem;
            return (item == null || item.Tag == null) ? null : item.Tag.ToString();
        }

        /// <summary>
        /// Selects the first item whose Tag equals tag; with no such item nothing is selected.
        /// </summary>
        public static bool SelectObject(this ComboBox cbo, object tag)
        {
            for (int i = 0; i < cbo.Items.Count; i++)
            {
                ComboBoxItem item = cbo.Items[i] as ComboBoxItem;
                if (item != null && Equals(item.Tag, tag))
                {
                    cbo.SelectedIndex = i;
                    return true;
                }
            }
            cbo.SelectedIndex = -1;
            return false;
        }

        public static bool SelectEnum<T>(this ComboBox cbo, T value)
        {
            return cbo.SelectObject(value);
        }

        public static bool SelectString(this ComboBox cbo, string tag)
        {
            return cbo.SelectObject(tag);
        }

        /// <summary>
        /// Selects the first item shown as content. With none, an editable box can show the
        /// text on its own (setText), as if typed.
        /// </summary>
        public static bool SelectContent(this ComboBox cbo, string content, bool setText)
        {
            for (int i = 0; i < cbo.Items.Count; i++)
            {
                if (string.Equals(GetContent(cbo.Items[i]), content))
                {
                    cbo.SelectedIndex = i;
                    return true;
                }
            }
            cbo.SelectedIndex = -1;
            if (setText)
                cbo.Text = content;
            return false;
        }

        public static string GetSelectedContent(this ComboBox cbo)
        {
            return GetContent(cbo.SelectedItem);
        }

        private static string GetContent(object item)
        {
            if (item is ComboBoxItem)
                item = (item as ComboBoxItem).Content;
            return item == null ? null : item.ToString();
        }

        public static ComboBoxItem Clone(this ComboBoxItem template, string content)
        {
            return template.Clone(content, null);
        }

        /// <summary>
        /// A new item with the look of template (style, margin, padding, alignment) and the
        /// given content and tag.
        /// </summary>
        public static ComboBoxItem Clone(this ComboBoxItem template, string content, object tag)
        {
            ComboBoxItem item = new ComboBoxItem();
            item.Style = template.Style;
            item.Margin = template.Margin;
            item.Padding = template.Padding;
            item.HorizontalContentAlignment = template.HorizontalContentAlignment;
            item.VerticalContentAlignment = template.VerticalContentAlignment;
            item.Content = content;
            item.Tag = tag;
            return item;
        }
    }
}
