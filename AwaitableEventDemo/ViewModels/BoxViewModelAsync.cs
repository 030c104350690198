/*
 * Subscribes a box to the parent's awaitable call event. Its handler runs the blocking response
 * wait on a pool thread and returns a Task that finishes when the response ends.
 */
using System.Threading.Tasks;
using System;

namespace AwaitableEventDemo.ViewModels
{

    public class BoxViewModelAsync
        : BoxViewModelBase
    {
        public BoxViewModelAsync(MainViewModel parent)
        {
            parent.CallEveryOneAsync += CallbackAsync;
        }

        private async Task CallbackAsync(object sender, EventArgs arg)
        {
            await Task.Run(() => Callback(sender, arg));
        }
    }
}
