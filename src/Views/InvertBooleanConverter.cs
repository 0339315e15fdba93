/*
 * Negates a bool in both directions for WPF bindings and hands any non-bool value back unchanged,
 * so Convert and ConvertBack are each their own inverse.
 */
using System;
using System.Windows.Data;

namespace WeldingCommon.Views
{
   public class InvertBooleanConverter : IValueConverter
   {
      public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         if (value is bool)
         {
            bool booleanValue = (bool)value;
            return !booleanValue;
         }

         // Non-bool input, including null, passes through without error.
         return value;
      }

      public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         if (value is bool)
         {
            bool booleanValue = (bool)value;
            return !booleanValue;
         }

         return value;
      }
   }
}
