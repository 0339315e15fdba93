// Stand-in for Extended.Wpf.Toolkit's property grid (Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid): one row per
// public readable property of SelectedObject, a TextBox for the writable ones; an edit is written back through
// the property's type converter and raises PropertyValueChanged.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit.PropertyGrid")]

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    public class PropertyValueChangedEventArgs : RoutedEventArgs
    {
        public PropertyValueChangedEventArgs(RoutedEvent routedEvent, object source, object oldValue, object newValue)
            : base(routedEvent, source)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }
        public object NewValue { get; }
    }

    public delegate void PropertyValueChangedEventHandler(object sender, PropertyValueChangedEventArgs e);

    public class PropertyGrid : ItemsControl
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(
            nameof(SelectedObject), typeof(object), typeof(PropertyGrid),
            new PropertyMetadata(null, (d, e) => ((PropertyGrid)d).BuildRows()));

        public static readonly RoutedEvent PropertyValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(PropertyValueChanged), RoutingStrategy.Bubble, typeof(PropertyValueChangedEventHandler), typeof(PropertyGrid));

        public object SelectedObject
        {
            get => GetValue(SelectedObjectProperty);
            set => SetValue(SelectedObjectProperty, value);
        }

        public event PropertyValueChangedEventHandler PropertyValueChanged
        {
            add => AddHandler(PropertyValueChangedEvent, value);
            remove => RemoveHandler(PropertyValueChangedEvent, value);
        }

        private void BuildRows()
        {
            Items.Clear();
            object target = SelectedObject;
            if (target == null)
                return;
            // Properties marked Browsable(false) still get a row, unlike in Xceed's grid.
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(target))
            {
                var row = new DockPanel();
                row.Children.Add(new TextBlock { Text = property.DisplayName, Width = 150 });
                var box = new TextBox { Text = property.Converter.ConvertToString(property.GetValue(target)), IsReadOnly = property.IsReadOnly };
                PropertyDescriptor edited = property;
                // The event is raised on every focus loss, even when the text is unchanged, and a
                // failed conversion throws.
                box.LostFocus += (s, e) =>
                {
                    object oldValue = edited.GetValue(target);
                    object newValue = edited.Converter.ConvertFromString(box.Text);
                    edited.SetValue(target, newValue);
                    RaiseEvent(new PropertyValueChangedEventArgs(PropertyValueChangedEvent, this, oldValue, newValue));
                };
                row.Children.Add(box);
                Items.Add(row);
            }
        }
    }
}
