/*
 * Owns the list of boxes and the commands that add, call and clear them. Each new box subscribes
 * itself to CallEveryOne or CallEveryOneAsync, and both events store their handlers in one shared
 * event host. The call commands first reset every box's progress, then on a pool thread raise
 * StartCall, the host's event and EndCall, in that order.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Utilities;

namespace AwaitableEventDemo.ViewModels
{
    public class MainViewModel : NotifyPropetyChanged
    {
        public MainViewModel()
        {
            Boxes = new ObservableCollection<BoxViewModelBase>();
            AddBoxCommand = new Command(_ => OnAddBox());
            AddAsyncBoxCommand = new Command(_ => OnAddAsyncBox());
            CallEveryOneCommand = new Command(_ => OnCallEveryOne());
            CallEveryOneAsyncCommand = new Command(_ => OnCallEveryOneAsync());
            ClearAllCommand = new Command(_ => OnClearAll());
        }

        public event EventHandler<EventArgs> StartCall;
        public event EventHandler<EventArgs> EndCall;
        private SelfCleanableEventHost<EventArgs>
            callEveryOneEventHost = new SelfCleanableEventHost<EventArgs>();
        /// <summary>
        /// These accessors read callEveryOneEventHost at each add or remove, so a box subscribes to
        /// whichever host the field holds at that moment.
        /// </summary>
        public event EventHandler<EventArgs> CallEveryOne
        {
            add => callEveryOneEventHost.Event += value;
            remove => callEveryOneEventHost.Event -= value;
        }
        public event Func<object, EventArgs, Task> CallEveryOneAsync
        {
            add => callEveryOneEventHost.EventAsync += value;
            remove => callEveryOneEventHost.EventAsync -= value;
        }
        public ICommand AddBoxCommand { get; }
        public ICommand AddAsyncBoxCommand { get; }
        public ICommand CallEveryOneCommand { get; }
        public ICommand CallEveryOneAsyncCommand { get; }
        public ICommand ClearAllCommand { get; }

        public ObservableCollection<BoxViewModelBase> Boxes { get; }

        private void OnAddBox()
        {
            Boxes.Add(new BoxViewModelSync(this));
        }

        private void OnAddAsyncBox()
        {
            Boxes.Add(new BoxViewModelAsync(this));
        }

        private void OnCallEveryOne()
        {
            ResetBoxes();
            // Box handlers wait for progress that is driven by a timer on the UI dispatcher, so
            // raising the event off the UI thread leaves that thread free for the ticks.
            Task.Run(() =>
            {
                StartCall?.Invoke(this, EventArgs.Empty);
                callEveryOneEventHost.Raise(EventArgs.Empty);
                EndCall?.Invoke(this, EventArgs.Empty);
            });
        }

        private void OnCallEveryOneAsync()
        {
            ResetBoxes();
            Task.Run(() =>
            {
                StartCall?.Invoke(this, EventArgs.Empty);
                callEveryOneEventHost.RaiseAsync(EventArgs.Empty);
                EndCall?.Invoke(this, EventArgs.Empty);
            });
        }

        private void OnClearAll()
        {
            // Replacing the host cuts the event's link to all earlier subscribers, and boxes added
            // after this subscribe to the new host.
            callEveryOneEventHost = new SelfCleanableEventHost<EventArgs>();
            Boxes.Clear();
        }

        private void ResetBoxes()
        {
            foreach (var box in Boxes)
            {
                // Setting 0 also sets Completeness to 0 and stays below the maximum, so no
                // EndResponse is raised.
                box.ResponsePropgress = 0;
            }
        }
    }
}
