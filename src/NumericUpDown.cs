/*
 * An integer text box that keeps its value inside a range and raises events around each change.
 * Setting Value, MinValue or MaxValue, typing, and stepping with the buttons or arrow keys all go
 * through ChangeValue. ChangeValue clamps the value, lets OnValueChanging handlers adjust it,
 * clamps again, stores it and refreshes the text, then raises OnValueChanged only if the value
 * moved. ShowValue writes the text under the internalChange flag so OnTextChanged does not take
 * that write as typing. Typed text counts only when it parses and lies in range; otherwise losing
 * focus shows the stored value again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace RenlaNor
{
    /// <summary>
    /// An integer box with up and down buttons (template parts PART_Up and PART_Down, see
    /// Themes/Generic.xaml). The arrow keys step too. Value always stays within MinValue and
    /// MaxValue; typed text outside them is put back to Value when the box loses focus.
    /// </summary>
    public class NumericUpDown : TextBox
    {
        public enum ValueChangeReason
        {
            Set,
            Input,
            ArrowUp,
            ArrowDown,
        }

        /// <summary>
        /// newValue is the value about to be set; a handler may change it.
        /// </summary>
        public class ValueChangingArgs : EventArgs
        {
            public ValueChangeReason Reason { get; private set; }
            /// <summary>
            /// A public field so a handler can replace the value; ChangeValue clamps the result
            /// again.
            /// </summary>
            public int newValue;

            public ValueChangingArgs(ValueChangeReason reason, int newValue)
            {
                Reason = reason;
                this.newValue = newValue;
            }
        }

        public class ValueChangedArgs : EventArgs
        {
        }

        public delegate void ValueChangingHandler(object sender, ValueChangingArgs e);
        public delegate void ValueChangedHandler(object sender, ValueChangedArgs e);

        public event ValueChangingHandler OnValueChanging;
        public event ValueChangedHandler OnValueChanged;

        /// <summary>
        /// The defaults give a range of 1 to 9999, starting at 1.
        /// </summary>
        private int value = 1;
        private int minValue = 1;
        private int maxValue = 9999;
        /// <summary>
        /// Set while ShowValue writes Text, so OnTextChanged ignores that write.
        /// </summary>
        private bool internalChange = false;

        static NumericUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(typeof(NumericUpDown)));
        }

        public NumericUpDown()
        {
            Increment = 1;
            ShowValue();
        }

        public int Value
        {
            get { return value; }
            set { ChangeValue(value, ValueChangeReason.Set); }
        }

        public int MinValue
        {
            get { return minValue; }
            // Re-applies the current value so it is clamped into the new range, raising the events
            // if it moves.
            set { minValue = value; ChangeValue(this.value, ValueChangeReason.Set); }
        }

        public int MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; ChangeValue(this.value, ValueChangeReason.Set); }
        }

        /// <summary>The step of the buttons and arrow keys.</summary>
        public int Increment { get; set; }

        /// <summary>
        /// Example: with the range 1 to 9999, 12000 gives 9999 and 0 gives 1.
        /// </summary>
        protected int Limit(int newValue)
        {
            // When MaxValue is below MinValue, MinValue wins.
            return Math.Max(minValue, Math.Min(maxValue, newValue));
        }

        protected void ChangeValue(int newValue, ValueChangeReason reason)
        {
            newValue = Limit(newValue);
            // Handlers are asked only when the clamped value differs from the current one, so
            // setting an equal value raises no events.
            if (newValue != value && OnValueChanging != null)
            {
                ValueChangingArgs args = new ValueChangingArgs(reason, newValue);
                OnValueChanging(this, args);
                // Example: with the range 1 to 10, a handler that returns 50 leaves 10.
                newValue = Limit(args.newValue);
            }
            bool changed = newValue != value;
            value = newValue;
            // Text typed by the user stays as it is when it already means the value.
            int typed;
            // Example: typing "007" keeps that text, because it parses to the stored 7, instead of
            // replacing it with "7".
            if (!(reason == ValueChangeReason.Input && int.TryParse(Text, out typed) && typed == value))
                ShowValue();
            if (changed && OnValueChanged != null)
                OnValueChanged(this, new ValueChangedArgs());
        }

        protected void ShowValue()
        {
            string text = value.ToString();
            // Skipping equal text avoids an extra TextChanged and leaves the caret where it is.
            if (Text == text)
                return;
            internalChange = true;
            Text = text;
            CaretIndex = text.Length;
            internalChange = false;
        }

        protected void Step(ValueChangeReason reason)
        {
            // Example: value 5 with Increment 1 steps down to 4; at MinValue 1, a step down is
            // clamped back to 1 and no event fires.
            ChangeValue(value + (reason == ValueChangeReason.ArrowUp ? Increment : -Increment), reason);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // A missing template part is skipped, so the keyboard still steps the value.
            ButtonBase up = GetTemplateChild("PART_Up") as ButtonBase;
            if (up != null)
                up.Click += (sender, e) => Step(ValueChangeReason.ArrowUp);
            ButtonBase down = GetTemplateChild("PART_Down") as ButtonBase;
            if (down != null)
                down.Click += (sender, e) => Step(ValueChangeReason.ArrowDown);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            int typed;
            // Partial or out-of-range text, such as "-" or "0" with MinValue 1, changes nothing
            // until losing focus restores the text.
            if (!internalChange && int.TryParse(Text, out typed) && typed >= minValue && typed <= maxValue)
                ChangeValue(typed, ValueChangeReason.Input);
        }

        /// <summary>
        /// Only single characters are checked, so a minus sign can land anywhere, as in "1-2",
        /// which TryParse then rejects.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Only digits and a minus sign can be typed.
            foreach (char c in e.Text)
                if (!char.IsDigit(c) && c != '-')
                    e.Handled = true;
            base.OnPreviewTextInput(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Up and Down are handled here, so they step the value instead of reaching the text
            // box.
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Step(e.Key == Key.Up ? ValueChangeReason.ArrowUp : ValueChangeReason.ArrowDown);
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            // Shows the stored value again, dropping typing that did not parse or was out of
            // range.
            ShowValue();
        }
    }
}
