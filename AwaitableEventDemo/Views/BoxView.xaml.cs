/*
 * Drives one box's animation. When its DataContext becomes a box view model, it stores that box,
 * starts a UI timer on StartResponse and stops the timer on EndResponse. Each 0.1-second tick adds
 * one to the box's progress, so with a maximum of 30 a response lasts about 30 ticks, roughly
 * three seconds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using AwaitableEventDemo.ViewModels;


namespace AwaitableEventDemo.Views
{
    public partial class BoxView : UserControl
    {
        public delegate void PrimeDelegate();

        public BoxView()
        {
            InitializeComponent();
            timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(0.1)
            };
            timer.Tick += (s, e) => TimerTick();
            this.DataContextChanged += (sender, arg) =>
            {
                if (!(arg.NewValue is BoxViewModelBase)) return; // a removed item's container gets {DisconnectedItem}
                box = DataContext; // a removed box's running response still ends on its own timer
                // StartResponse is raised on the caller's thread, which can be a pool thread, so
                // the timer is started through the Dispatcher.
                DataContext.StartResponse += (s, e) =>
                    Dispatcher.BeginInvoke((PrimeDelegate)(() => timer.Start()));
                DataContext.EndResponse += (s, e) =>
                    Dispatcher.BeginInvoke((PrimeDelegate)(() => timer.Stop()));

                // Sync boxes get a DarkOrchid outline; every other box gets OrangeRed.
                BackgroundEllipse.Stroke = DataContext switch
                {
                    BoxViewModelSync _ => Brushes.DarkOrchid,
                    _ => Brushes.OrangeRed,
                };
            };
        }

        public new BoxViewModelBase DataContext
        {
            get => (BoxViewModelBase)base.DataContext;
            set => base.DataContext = value;
        }

        private readonly DispatcherTimer timer;

        private BoxViewModelBase box;

        private void TimerTick()
        {
            box.ResponsePropgress++;
        }
    }
}
