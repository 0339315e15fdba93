/*
 * Shows an image that the user can zoom with the mouse wheel and pan by dragging with the left
 * button. Both gestures edit the scale and translate transforms in the image's render transform
 * group. The Loaded handler records the starting scale, and wheel zoom never goes below it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Aurora;

namespace WeldingCommon.Views
{
    /// <summary>
    /// UCConvEdgeObject.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCConvEdgeObject : UserControl
    {
        private UCConvEdgeObjectViewModel _viewModel;

        private Point _start;

        private Point _origin;

		private double _initialScaleX;
		private double _initialScaleY;

		public UCConvEdgeObject(IAuroraEnvironment aurora)
        {
            InitializeComponent();
            _viewModel = new UCConvEdgeObjectViewModel(aurora);
            this.DataContext = _viewModel;
			ImageControl.MouseWheel += ImageCanvas_MouseWheel;
			ImageControl.MouseLeftButtonDown += ImageCanvas_MouseLeftButtonDown;
			ImageControl.MouseLeftButtonUp += ImageCanvas_MouseLeftButtonUp;
			ImageControl.MouseMove += ImageCanvas_MouseMove;

			this.Loaded += (s, e) =>
			{
				// Assumes the render transform is a group whose first child is a ScaleTransform;
				// the wheel handler also expects a TranslateTransform as the second child.
				var transformGroup = (TransformGroup)ImageControl.RenderTransform;
				var scaleTransform = (ScaleTransform)transformGroup.Children[0];
				_initialScaleX = scaleTransform.ScaleX;
				_initialScaleY = scaleTransform.ScaleY;
			};
		}

		private void ImageCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			// 마우스 스크롤 이벤트 처리 (확대/축소)
			var position = e.GetPosition(ImageControl);

			var transformGroup = (TransformGroup)ImageControl.RenderTransform;
			var scaleTransform = (ScaleTransform)transformGroup.Children[0];
			var translateTransform = (TranslateTransform)transformGroup.Children[1];

			// 확대 비율을 계산
			var zoomFactor = e.Delta > 0 ? 0.1 : -0.1;
			// Steps are additive, so three notches up from a scale of 1.0 give 1.3.
			var newScaleX = scaleTransform.ScaleX + zoomFactor;
			var newScaleY = scaleTransform.ScaleY + zoomFactor;

			// 최소 확대 비율 아래로 내려가지 않도록 제한
			if (newScaleX < _initialScaleX || newScaleY < _initialScaleY)
			{
				// Both axes are reset together if either one would drop below its starting scale.
				newScaleX = _initialScaleX;
				newScaleY = _initialScaleY;
			}

			// 마우스 위치를 기준으로 확대
			var relativeX = position.X / ImageControl.ActualWidth;
			var relativeY = position.Y / ImageControl.ActualHeight;

			// offset is where the cursor point currently lands after scale and translate. Because
			// relativeX * ActualWidth equals position.X, the new translate keeps that point under
			// the cursor. Example: position.X 100, scale 1.0 going to 1.1, translate 0 gives
			// offset 100, and the new X is 100 - 110 = -10.
			var offsetX = position.X * scaleTransform.ScaleX + translateTransform.X;
			var offsetY = position.Y * scaleTransform.ScaleY + translateTransform.Y;

			scaleTransform.ScaleX = newScaleX;
			scaleTransform.ScaleY = newScaleY;

			translateTransform.X = offsetX - (relativeX * ImageControl.ActualWidth * newScaleX);
			translateTransform.Y = offsetY - (relativeY * ImageControl.ActualHeight * newScaleY);
		}

		private void ImageCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// 마우스 좌클릭 이벤트 처리 (팬닝 시작)
			if (e.ButtonState == MouseButtonState.Pressed)
			{
				// Positions are taken relative to this control rather than the image, because the
				// image's own coordinates shift as it is translated.
				_start = e.GetPosition(this);
				_origin = new Point(ImageTranslateTransform.X, ImageTranslateTransform.Y);
				ImageControl.Cursor = Cursors.Hand;
				// Capture keeps move events arriving when the pointer leaves the image, and
				// MouseMove treats IsMouseCaptured as "pan in progress".
				ImageControl.CaptureMouse();
			}
		}

		private void ImageCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// 마우스 좌클릭 이벤트 처리 (팬닝 종료)
			ImageControl.ReleaseMouseCapture();
			ImageControl.Cursor = Cursors.Arrow;
		}

		private void ImageCanvas_MouseMove(object sender, MouseEventArgs e)
		{
			// 마우스 이동 이벤트 처리 (팬닝 중)
			if (ImageControl.IsMouseCaptured)
			{
				var position = e.GetPosition(this);
				var delta = _start - position;
				// The offset is the one saved at press plus the pointer's total travel since the
				// press, not a per-event increment.
				ImageTranslateTransform.X = _origin.X - delta.X;
				ImageTranslateTransform.Y = _origin.Y - delta.Y;
			}
		}
	}
}
