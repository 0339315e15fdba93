/*
 * Holds the state of one step indicator: BlinkModel keeps running and activated flags that views
 * bind to, and BlinkBGConverter turns a whole model into a background brush. A step that was
 * activated keeps its colour after it stops running, until Init clears it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Threading;
using static Aurora.View.NotifyPropertyChangedBase; 
using Aurora.View;

namespace WeldingCommon.Views
{
    /// <summary>
    /// Interaction logic for UCBlinkText.xaml
    /// </summary>
    public partial class UCBlinkText : UserControl
    {
        public UCBlinkText()
        {
            InitializeComponent();
        }       
    }

    public class BlinkModel : NotifyPropertyChangedBase
    {
        #region NotifyProperty
        private string position;
        private bool isRunning;
       
        private bool isActivated;
        public string Position { get => position; set => SetProperty(ref position, value); }
        public bool IsRunning { get => isRunning; set => SetProperty(ref isRunning, value); }
       
        public bool IsActivated 
        { 
            get => isActivated;
            set => SetProperty(ref isActivated, value);  
        }

        /// <summary>
        /// Starting sets both flags. Stopping clears only IsRunning, so IsActivated stays true and
        /// the converter keeps returning BlinkColor until Init runs.
        /// </summary>
        internal void SetRunning(bool isRunning)
        {
            if (isRunning)
            {
                IsActivated = true;
                IsRunning = true;
            }
            else
            {
                IsRunning = false;
            }
        }

        internal void Init()
        {
            IsActivated = false;
            IsRunning = false;
        }
        /// <summary>
        /// This is a plain auto-property with no change notification, so a new brush shows only
        /// when the converter runs again.
        /// </summary>
        public System.Windows.Media.Brush BlinkColor { get; set; } = Brushes.DodgerBlue;

        #endregion
    }

    public class BlinkBGConverter : IValueConverter
    {
        /// <summary>
        /// The value is the whole BlinkModel. Null or another type gives Transparent, an inactive
        /// model gives White and an activated one gives its BlinkColor.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BlinkModel model =  value as BlinkModel;

            if( model == null) return Brushes.Transparent;

            if(model.IsActivated == false) return Brushes.White;            

            return model.BlinkColor;
        }

        /// <summary>
        /// The converter is one-way, so nothing is written back to the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

}
