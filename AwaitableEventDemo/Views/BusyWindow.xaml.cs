/*
 * Busy indicator window. Once its Grid has loaded, the grid turns forever from 360 to 0 degrees,
 * five seconds per turn, through a rotation set as its layout transform and centred at half the
 * grid's width and height.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace AwaitableEventDemo.Views
{

    public partial class BusyWindow
        : Window
    {
        public BusyWindow()
        {
            InitializeComponent();
            Grid.Loaded += ControlLoaded;
        }

        private void ControlLoaded(object sender,RoutedEventArgs e)
        {
            var popUpGrid = sender as Grid;
            var animation = new DoubleAnimation(360, 0, new Duration(System.TimeSpan.FromSeconds(5)));
            var rotate = new RotateTransform()
            {
                CenterX = popUpGrid.Width / 2d,
                CenterY = popUpGrid.Height / 2d
            };

            Grid.LayoutTransform = rotate;
            animation.RepeatBehavior = RepeatBehavior.Forever;
            rotate.BeginAnimation(RotateTransform.AngleProperty, animation);
        }
    }
}
