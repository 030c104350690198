/*
 * Main window that creates its help and close commands, sets a MainViewModel as its DataContext
 * and shows a modal busy window between that view model's StartCall and EndCall. Each help command
 * opens its help window as a dialog centred on this window.
 */
using System.Windows;
using System.Windows.Input;
using AwaitableEventDemo.ViewModels;
using Utilities;

namespace AwaitableEventDemo.Views
{

    public partial class MainWindow
        : Window
    {
        public ICommand CloseCommand { get; }
        public ICommand HelpClasscSubscriberCommand { get; }
        public ICommand HelpAwaitableSubscriberCommand { get; }
        public ICommand HelpRaiseSyncCommand { get; }
        public ICommand HelpRaiseAsyncCommand { get; }

        public MainWindow()
        {
            // The commands are created before InitializeComponent because these get-only
            // properties raise no change notification, so the XAML bindings must find them already
            // set.
            CloseCommand = new Command(_ => Close());
            HelpClasscSubscriberCommand = new Command(_ => ShowHelpClasscSubscriber());
            HelpAwaitableSubscriberCommand = new Command(_ => ShowHelpAwaitableSubscriber());
            HelpRaiseSyncCommand = new Command(_ => ShowHelpRaiseSync());
            HelpRaiseAsyncCommand = new Command(_ => ShowHelpRaiseAsync());

            DataContext = new MainViewModel();
            InitializeComponent();
        }

        public new MainViewModel DataContext
        {
            get => (MainViewModel)base.DataContext;
            // Each assignment adds StartCall and EndCall handlers to the new view model. Those
            // events are raised from a pool thread, so both handlers post their work to the
            // Dispatcher.
            set
            {
                base.DataContext = value;
                DataContext.StartCall +=
                    (s, e) => Dispatcher.BeginInvoke(
                        (PrimeDelegate)(() =>
                        {
                            progressIndicator = new BusyWindow()
                            {
                                Owner = this,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                            };
                            // ShowDialog blocks this dispatcher callback but keeps pumping
                            // messages, so the EndCall callback posted later can still run and
                            // close this window.
                            progressIndicator.ShowDialog();
                        }));
                DataContext.EndCall +=
                    (s, e) => Dispatcher.BeginInvoke(
                        (PrimeDelegate)(() =>
                        {
                            // Both callbacks are posted at the same priority in the order the
                            // events are raised, so the StartCall callback has already set
                            // progressIndicator when this runs.
                            progressIndicator.Close();
                        }));
            }
        }

        public delegate void PrimeDelegate();

        /// <summary>
        /// Shared between the two callbacks: the StartCall callback sets it when showing the busy
        /// window, and the EndCall callback closes it.
        /// </summary>
        private Window progressIndicator;

        private void ShowHelpRaiseAsync()
        {
            var help = new RaiseAsyncHelpWindow()
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            help.ShowDialog();
        }

        private void ShowHelpRaiseSync()
        {
            var help = new RaiseSyncHelpWindow()
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            help.ShowDialog();
        }

        private void ShowHelpAwaitableSubscriber()
        {
            var help = new AwaitableEventHelpWindow()
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            help.ShowDialog();
        }

        private void ShowHelpClasscSubscriber()
        {
            var help = new ClassicEventHelpWindow()
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            help.ShowDialog();
        }
    }
}
