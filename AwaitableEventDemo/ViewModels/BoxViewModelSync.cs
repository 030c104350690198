/*
 * Subscribes a box to the parent's plain call event; its handler runs Callback on the raising
 * thread and blocks that thread until the response ends.
 */
using System;

namespace AwaitableEventDemo.ViewModels
{

    public class BoxViewModelSync : BoxViewModelBase
    {
        public BoxViewModelSync(MainViewModel parent)
        {
            parent.CallEveryOne += CallbackSync;
        }

        private void CallbackSync(object sender, EventArgs arg)
        {
            Callback(sender, arg);
        }
    }
}
