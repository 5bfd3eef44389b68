using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenlaNor
{
    /// <summary>
    /// A combo box that executes its Command when the user makes a choice. The command gets an
    /// ExecuteParameter; CanExecute is asked with the combo itself, and a command that can't
    /// execute disables the combo.
    /// </summary>
    public class CommandComboBox : ComboBox
    {
        /// <summary>
        /// Why the command runs. Values of 10 and above mean the choice is final.
        /// </summary>
        public enum ExecuteReason
        {
            SelectionChanged = 1,
            DropDownClosed = 10,
            EnterKey = 11,
        }

        public class ExecuteParameter
        {
            public CommandComboBox Source { get; private set; }
            public ExecuteReason Reason { get; private set; }

            public ExecuteParameter(CommandComboBox source, ExecuteReason reason)
            {
                Source = source;
                Reason = reason;
            }
        }

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(CommandComboBox),
            new PropertyMetadata(null, OnCommandChanged));
        public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }

        /// <summary>
        /// The element a routed command is raised on; the combo itself when null.
        /// </summary>
        public static readonly DependencyProperty CommandTargetProperty =
            DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(CommandComboBox),
            new PropertyMetadata(null));
        public IInputElement CommandTarget { get { return (IInputElement)GetValue(CommandTargetProperty); } set { SetValue(CommandTargetProperty, value); } }

        private bool canExecute = true;
        // Kept here because CommandManager holds the handler only weakly.
        private EventHandler canExecuteChangedHandler;
        // A choice made while the drop-down is open is executed when it closes.
        private bool choicePending = false;

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CommandComboBox combo = (CommandComboBox)d;
            if (combo.canExecuteChangedHandler == null)
                combo.canExecuteChangedHandler = combo.OnCanExecuteChanged;
            if (e.OldValue != null)
                ((ICommand)e.OldValue).CanExecuteChanged -= combo.canExecuteChangedHandler;
            if (e.NewValue != null)
                ((ICommand)e.NewValue).CanExecuteChanged += combo.canExecuteChangedHandler;
            combo.OnCanExecuteChanged(combo, EventArgs.Empty);
        }

        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            ICommand command = Command;
            RoutedCommand routed = command as RoutedCommand;
            if (command == null)
                canExecute = true;
            else if (routed != null)
                canExecute = routed.CanExecute(this, CommandTarget ?? this);
            else
                canExecute = command.CanExecute(this);
            CoerceValue(IsEnabledProperty);
        }

        protected override bool IsEnabledCore
        {
            get { return base.IsEnabledCore && canExecute; }
        }

        protected void ExecuteCommand(ExecuteReason reason)
        {
            choicePending = false;
            ICommand command = Command;
            if (command == null)
                return;
            ExecuteParameter parameter = new ExecuteParameter(this, reason);
            RoutedCommand routed = command as RoutedCommand;
            if (routed != null)
                routed.Execute(parameter, CommandTarget ?? this);
            else
                command.Execute(parameter);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Only the user's choices run the command: code that shows the selected items' value
            // in the combo does so while it has no keyboard focus.
            if (IsDropDownOpen)
                choicePending = true;
            else if (IsKeyboardFocusWithin && SelectedIndex >= 0)
                ExecuteCommand(ExecuteReason.SelectionChanged);
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            if (choicePending && SelectedIndex >= 0)
                ExecuteCommand(ExecuteReason.DropDownClosed);
            choicePending = false;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Enter takes what was chosen or typed (an editable box may hold text of no item).
            if (e.Key == Key.Enter && !IsDropDownOpen)
                ExecuteCommand(ExecuteReason.EnterKey);
            base.OnPreviewKeyDown(e);
        }
    }
}
