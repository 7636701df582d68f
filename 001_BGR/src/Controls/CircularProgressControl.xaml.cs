/*
 * Draws a progress ring by clipping a single image to a pie-shaped wedge that grows clockwise from
 * twelve o'clock. Percentage is converted to Angle, and a change to Angle or to any other
 * registered drawing property invalidates the visual. OnRender then rebuilds the clip polygon from
 * the centre, the top edge, the corners the sweep has passed and the rotated end point. It draws
 * the image inside that polygon.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BGR.Controls
{
    /// <summary>
    /// Interaction logic for CircularProgressControl.xaml
    /// </summary>
    public partial class CircularProgressControl : UserControl
    {
        public CircularProgressControl()
        {
            InitializeComponent();

            // Setting Percentage to its default raises no change callback, so Angle is computed
            // directly here. This turns Angle's metadata default of 120 into -π, the twelve
            // o'clock start.
            Percentage = 0;
            Angle = Percentage * System.Math.PI * 2d - System.Math.PI;
            InvalidateVisual();

            // The image is loaded as a pack URI resource of this assembly. Its rectangle uses the
            // image's own Width and Height, not the control's RenderSize.
            m_sAssemblyName = Assembly.GetExecutingAssembly().FullName;
            m_image = new BitmapImage(new Uri("pack://application:,,,/" + m_sAssemblyName + ";component/Resources/circle_progress_loading_color.png"));
            m_imageRect = new Rect(0, 0, m_image.Width, m_image.Height);
        }

        #region public properties
        /// <summary>
        /// DependencyProperty for Radius property
        /// </summary>
        public static readonly DependencyProperty RadiusProperty =
            DependencyProperty.Register("Radius", typeof(int), typeof(CircularProgressControl),
                new PropertyMetadata(25, new PropertyChangedCallback(OnPropertyChanged)));

        public int Radius
        {
            get { return (int)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }

        public static readonly DependencyProperty SegmentColorProperty =
            DependencyProperty.Register("SegmentColor", typeof(Brush), typeof(CircularProgressControl),
                new PropertyMetadata(new SolidColorBrush(Colors.Red), new PropertyChangedCallback(OnPropertyChanged)));

        public Brush SegmentColor
        {
            get { return (Brush)GetValue(SegmentColorProperty); }
            set { SetValue(SegmentColorProperty, value); }
        }

        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(int), typeof(CircularProgressControl),
                new PropertyMetadata(5, new PropertyChangedCallback(OnPropertyChanged)));

        public int StrokeThickness
        {
            get { return (int)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for Percentage property
        /// </summary>
        public static readonly DependencyProperty PercentageProperty =
            DependencyProperty.Register("Percentage", typeof(double), typeof(CircularProgressControl),
                new PropertyMetadata(0.0, new PropertyChangedCallback(OnPercentageChanged)));

        public double Percentage
        {
            get { return (double)GetValue(PercentageProperty); }
            set { SetValue(PercentageProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for Angle property
        /// </summary>
        protected static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register("Angle", typeof(double), typeof(CircularProgressControl),
                new PropertyMetadata(120.0, new PropertyChangedCallback(OnPropertyChanged)));

        protected double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }
        #endregion public properties

        #region private functions
        /// <summary>
        /// PercentageProperty property changed handler.
        /// </summary>
        /// <param name="sender">CircularProgressControl that changed its Percentage.</param>
        /// <param name="args">Event arguments.</param>
        private static void OnPercentageChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            CircularProgressControl senderControl = sender as CircularProgressControl;
            // Maps the fraction to a radian angle in [-π, π] for 0 to 1: 0 gives -π (top), 0.25
            // gives -π/2 (right) and 0.5 gives 0 (bottom). Setting Angle then triggers
            // OnPropertyChanged.
            senderControl.Angle = senderControl.Percentage * System.Math.PI * 2d - System.Math.PI;
        }

        /// <summary>
        /// Shared by Radius, SegmentColor, StrokeThickness and Angle, so a change to any of them
        /// makes OnRender run again.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            CircularProgressControl senderControl = sender as CircularProgressControl;
            senderControl.InvalidateVisual();
        }
        #endregion private functions

        #region Protected Function
        protected override void OnRender(DrawingContext dc)
        {

            double width = RenderSize.Width;
            double height = RenderSize.Height;
            // The named pathGeometry is reused, so its figures are cleared before the new wedge is
            // added.
            PathGeometry ClipPathGeometry = pathGeometry;
            ClipPathGeometry.Figures.Clear();

            PathFigure ClipPathFigure = new PathFigure();
            LineSegment lineSegment;

            // The wedge starts at the centre and goes straight up to the top middle, the
            // zero-progress direction.
            ClipPathFigure.StartPoint = new Point(width / 2, height / 2);

            lineSegment = new LineSegment(new Point(width / 2, 0), true);
            ClipPathFigure.Segments.Add(lineSegment);

            // Each corner is added once the sweep passes its diagonal, keeping the polygon outside
            // the arc. Top-right is added after 12.5% (-3π/4), bottom-right after 37.5%,
            // bottom-left after 62.5% and top-left after 87.5%.
            if (Angle > -3d / 4d * System.Math.PI)
            {
                lineSegment = new LineSegment(new Point(width, 0), true);
                ClipPathFigure.Segments.Add(lineSegment);
            }

            if (Angle > -System.Math.PI / 4d)
            {
                lineSegment = new LineSegment(new Point(width, height), true);
                ClipPathFigure.Segments.Add(lineSegment);
            }

            if (Angle > System.Math.PI / 4d)
            {
                lineSegment = new LineSegment(new Point(0, height), true);
                ClipPathFigure.Segments.Add(lineSegment);
            }

            if (Angle > 3d / 4d * System.Math.PI)
            {
                lineSegment = new LineSegment(new Point(0, 0), true);
                ClipPathFigure.Segments.Add(lineSegment);
            }

            // The closing edge runs to the rotated end point, which lies a full control height
            // from the centre. For a square control that is outside the image, so the clip covers
            // the whole swept area.
            lineSegment = new LineSegment(GetRotatedPoint(), true);
            ClipPathFigure.Segments.Add(lineSegment);

            ClipPathGeometry.Figures.Add(ClipPathFigure);

            // Only the part of the image inside the wedge is drawn; Pop removes the clip again.
            dc.PushClip(ClipPathGeometry);
            dc.DrawImage(m_image, m_imageRect);
            dc.Pop();
        }

        private Point GetRotatedPoint()
        {
            // Rotates the vector (0, Height) by Angle with the standard 2D rotation, then moves it
            // to the centre. Screen y points down, so a growing Angle turns clockwise. At Angle -π
            // this gives (W/2, -H/2), straight above the centre; at -π/2 it gives (W/2 + H, H/2),
            // to the right.
            Point StartingPoint = new Point(0, RenderSize.Height);

            double cosTheta = System.Math.Cos(Angle);
            double sinTheta = System.Math.Sin(Angle);
            double x = (StartingPoint.X * cosTheta) - (StartingPoint.Y * sinTheta);
            double y = (StartingPoint.X * sinTheta) + (StartingPoint.Y * cosTheta);
            return new Point((x + (RenderSize.Width / 2)), (y + (RenderSize.Height / 2)));
        }
        #endregion Protected Function

        #region Private Member
        private string m_sAssemblyName;
        private ImageSource m_image;
        private Rect m_imageRect;
        #endregion Private Member
    }
}
