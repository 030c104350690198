/*
 * Holds one box's response progress and blocks a calling thread until that progress reaches its
 * maximum. Callback resets the progress, raises StartResponse and waits on an AutoResetEvent.
 * Other code must then raise ResponsePropgress, and once it reaches ResponseMaxCount the setter
 * raises EndResponse and signals the event, which releases the waiting thread.
 */
using System;
using System.Threading;
using Utilities;

namespace AwaitableEventDemo.ViewModels
{

    public class BoxViewModelBase : NotifyPropetyChanged
    {
        public int ResponseMaxCount { get; } = 30;
        private int responsePropgress;
        private double completeness;
        public BoxViewModelBase()
        {
            autoEvent = new AutoResetEvent(initialState: false);
        }

        public event EventHandler StartResponse;
        public event EventHandler EndResponse;

        public int ResponsePropgress
        {
            get => responsePropgress;
            set
            {
                SetProperty(ref responsePropgress, value);
                // Completeness is progress divided by 30: 15 gives 0.5 and 30 gives 1.0.
                Completeness = (double)ResponsePropgress / ResponseMaxCount;
                if (ResponsePropgress >= ResponseMaxCount)
                {
                    EndResponse?.Invoke(this, EventArgs.Empty);
                    autoEvent.Set();
                }
            }
        }

        public double Completeness
        {
            get => completeness;
            set => SetProperty(ref completeness, value);
        }

        private readonly AutoResetEvent autoEvent;

        protected void Callback(object sender, EventArgs arg)
        {
            ResponsePropgress = 0;
            StartResponse?.Invoke(this, EventArgs.Empty);
            autoEvent.WaitOne();
        }
    }
}
