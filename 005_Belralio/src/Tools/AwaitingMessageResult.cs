/*
 * Flags a view model as waiting for a message result for as long as an instance lives. The
 * constructor queues setting IsAwaitingMessageResult to true on the main thread, and Dispose
 * queues setting it back to false, so a using block brackets the wait.
 */
using System;
using Xamarin.Forms;

namespace Belralio.Tools
{
    public class AwaitingMessageResult : IDisposable
    {
        private readonly IAwaitingMessageSender _viewmodel;
        private readonly object _sync = new object();

        public AwaitingMessageResult(IAwaitingMessageSender viewmodel)
        {
            _viewmodel = viewmodel;

            Device.BeginInvokeOnMainThread(() => {
                lock (_sync)
                {
                    _viewmodel.IsAwaitingMessageResult = true;
                }
            });
        }

        public void Dispose()
        {
            Device.BeginInvokeOnMainThread(() => {
                lock (_sync)
                {
                    _viewmodel.IsAwaitingMessageResult = false;
                }
            });
        }
    }
}
