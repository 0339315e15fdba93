// Stand-in for the host control library's visibility hook (as the host's screens use an event-to-command trigger on
// IsVisibleChanged): VisibleCommand.Command set on an element runs that command with the element's new visibility
// (a bool) each time it is shown or hidden.
using System.Windows;
using System.Windows.Input;

namespace AuroraUIComponent.Util
{
    public static class VisibleCommand
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
            "Command", typeof(ICommand), typeof(VisibleCommand), new PropertyMetadata(null, OnCommandChanged));

        public static ICommand GetCommand(DependencyObject element) => (ICommand)element.GetValue(CommandProperty);

        public static void SetCommand(DependencyObject element, ICommand value) => element.SetValue(CommandProperty, value);

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UIElement element)) return;
            element.IsVisibleChanged -= OnIsVisibleChanged;
            if (e.NewValue != null) element.IsVisibleChanged += OnIsVisibleChanged;
        }

        private static void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ICommand command = GetCommand((DependencyObject)sender);
            if (command != null && command.CanExecute(e.NewValue)) command.Execute(e.NewValue);
        }
    }
}
