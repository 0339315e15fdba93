/*
 * A window for picking scout-field cells from a list box. Pressing toggles the cell under the
 * pointer. Dragging draws a dashed rectangle through a custom adorner, and on release toggles
 * every other cell the rectangle touches. Buttons select all, clear, invert, open the child-image
 * settings or save. Selection is set on the ListBoxItem containers. The view model created in the
 * constructor does the saving and raises RequestClose, which closes this window.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media;
using Aurora;
using VisionCommon;
using WeldingCommon.Utils;
using VisionCommonUI.Resources;
using VisionCommonUI;

namespace WeldingCommon.Views
{
    /// <summary>
    /// WDSelectScoutField.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class WDSelectScoutField : Window
    {
        public WDSelectScoutField(IAuroraEnvironment aurora)
        {
            InitializeComponent();
            WDSelectScoutFieldViewModel viewModel = new WDSelectScoutFieldViewModel(aurora);
            this.DataContext = viewModel;
            viewModel.RequestClose += () => Close();
        }

        #region Custom Rectangle Adorner

        /// <summary>
        /// Draws a dashed red outline between a start and an end point over the adorned element.
        /// Nothing is drawn until both points are set, and Stop clears both.
        /// </summary>
        public class RectangleAdorner : Adorner
        {
            private Point? mStartPoint;

            private Point? mEndPoint;

            private readonly Pen mPen;

            public RectangleAdorner(UIElement adornedElement) : base(adornedElement)
            {
                mPen = new Pen(Brushes.Red, 1) { DashStyle = DashStyles.Dash };
            }

            public void Start(Point startPoint)
            {
                mStartPoint = startPoint;
                InvalidateVisual();
            }

            public void Update(Point endPoint)
            {
                mEndPoint = endPoint;
                InvalidateVisual();
            }

            public void Stop()
            {
                mStartPoint = null;
                mEndPoint = null;
                InvalidateVisual();
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                if (mStartPoint.HasValue && mEndPoint.HasValue)
                {
                    // A Rect built from two corners normalises itself, so dragging up or left
                    // still gives a positive-size rectangle.
                    Rect rect = new Rect(mStartPoint.Value, mEndPoint.Value);
                    drawingContext.DrawRectangle(null, mPen, rect);
                }
            }
        }

        #endregion

        #region m_Mouse_Handler_ListBox

        /// <summary>
        /// Set on press and cleared on release; MouseMove updates the outline only while it holds a
        /// value.
        /// </summary>
        private Point? _DragStart = null;

        private void ListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBox listBox = (ListBox)sender;
            // A new adorner is added on every press, and the release handler removes the first
            // adorner the layer returns for the list box.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(listBox);
            RectangleAdorner adorner = new RectangleAdorner(listBox);
            layer.Add(adorner);
            adorner.Start(e.GetPosition(listBox));
            _DragStart = e.GetPosition(listBox);

            foreach (object item in listBox.Items)
            {
                ListBoxItem listBoxItem = (ListBoxItem)listBox.ItemContainerGenerator.ContainerFromItem(item);
                Rect itemRect = VisualTreeHelper.GetDescendantBounds(listBoxItem);
                // Item bounds are mapped into list box coordinates so they can be compared with
                // the press point.
                if (listBoxItem.TransformToAncestor(listBox).TransformBounds(itemRect).Contains(_DragStart.Value))
                {
                    listBoxItem.IsSelected = !listBoxItem.IsSelected;
                }
            }
        }

        private void ListBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && _DragStart.HasValue)
            {
                ListBox listBox = (ListBox)sender;
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(listBox);
                // Relies on the press handler having already added an adorner, so index 0 exists.
                RectangleAdorner adorner = (RectangleAdorner)layer.GetAdorners(listBox)[0];
                adorner.Update(e.GetPosition(listBox));
            }
        }

        private void ListBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ListBox listBox = (ListBox)sender;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(listBox);
            Adorner[] adorners = layer.GetAdorners(listBox);
            if (adorners != null)
            {
                RectangleAdorner adorner = (RectangleAdorner)adorners[0];
                layer.Remove(adorner);
            }

            if (_DragStart.HasValue)
            {
                Point dragEnd = e.GetPosition(listBox);
                // A plain click gives a zero-size rectangle at the start point; the cell under
                // it was already toggled on press, so it is skipped here.
                Rect selectionRect = new Rect(_DragStart.Value, dragEnd);

                foreach (object item in listBox.Items)
                {
                    ListBoxItem listBoxItem = (ListBoxItem)listBox.ItemContainerGenerator.ContainerFromItem(item);
                    Rect itemRect = VisualTreeHelper.GetDescendantBounds(listBoxItem);
                    Rect itemBounds = listBoxItem.TransformToAncestor(listBox).TransformBounds(itemRect);
                    if (selectionRect.IntersectsWith(itemBounds) && !itemBounds.Contains(_DragStart.Value))
                    {
                        listBoxItem.IsSelected = !listBoxItem.IsSelected;
                    }
                }
            }

            _DragStart = null;
        }

        #endregion

        #region m_Button_Event

        private void Button_Click_EditPosIdx(object sender, RoutedEventArgs e)
        {
            // Uses the first FOV from the recipe and its child-image display, and shows the
            // settings window only if its Instance exists.
            var fovInfo = VisionRecipeManager.GetFovInfos().FirstOrDefault();
            var display = CameraDisplayManager.GetDisplay(fovInfo, eDisplayType.ChildImage);
            ChildImageSettingWindow.Instance?.Show(fovInfo, display);
        }

        private void Button_Click_SelectAll(object sender, RoutedEventArgs e)
        {
            // Sets IsSelected directly on each item's container, as the mouse handlers do.
            foreach (object item in ListBox.Items)
            {
                ListBoxItem listBoxItem = (ListBoxItem)ListBox.ItemContainerGenerator.ContainerFromItem(item);
                listBoxItem.IsSelected = true;
            }
        }

        private void Button_Click_DeSelectAll(object sender, RoutedEventArgs e)
        {
            foreach (object item in ListBox.Items)
            {
                ListBoxItem listBoxItem = (ListBoxItem)ListBox.ItemContainerGenerator.ContainerFromItem(item);
                listBoxItem.IsSelected = false;
            }
        }

        private void Button_Click_Invert(object sender, RoutedEventArgs e)
        {
            foreach (object item in ListBox.Items)
            {
                ListBoxItem listBoxItem = (ListBoxItem)ListBox.ItemContainerGenerator.ContainerFromItem(item);
                listBoxItem.IsSelected = !listBoxItem.IsSelected;
            }
        }

        private void Button_Click_Save(object sender, RoutedEventArgs e)
        {
            (this.DataContext as WDSelectScoutFieldViewModel).PerformCmdSave();
            if (ChildImageSettingWindow.Instance.IsActive == true)
            {
                ChildImageSettingWindow.Instance.Close();
            }
        }

        #endregion
    }
}
