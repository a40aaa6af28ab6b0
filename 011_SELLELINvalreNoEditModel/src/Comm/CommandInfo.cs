/*
 * Tracks one sent command until its response arrives, in one of two modes chosen by the
 * constructor. In synchronous mode a waiting thread blocks on CompleteEvent; NotifyClient stores
 * the response and sets the event, and the waiter then reads Response. In asynchronous mode
 * NotifyClient passes the response and context to the callback, through the dispatcher when one is
 * still usable. The mode never changes after construction.
 */
using System.Windows.Threading;
using System.Threading;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class CommandInfo
    {
        private bool _isAsync;
        private Command _command;
        private object _contextObj;
        private CommandResponse _response;
        private AutoResetEvent _completeEvent;
        private CommCallback _callback;
        private Dispatcher _dispatcher;

        public Command Command
        {
            get { return _command; }
        }
        public CommandResponse Response
        {
            get { return _response; }
            set { _response = value; }
        }
        public AutoResetEvent CompleteEvent
        {
            get { return _completeEvent;  }
        }

        public CommandInfo(Command command)
        {
            _isAsync = false;
            // Only synchronous instances get an event, so CompleteEvent is null in asynchronous
            // mode. An AutoResetEvent releases one waiter and then resets itself.
            _completeEvent = new AutoResetEvent(false);
            _command = command;
        }

        public CommandInfo(Command command, object contextObj, CommCallback callback, Dispatcher dispatcher)
        {
            _isAsync = true;
            _command = command;
            _contextObj = contextObj;
            _callback = callback;
            _dispatcher = dispatcher;
        }

        public void NotifyClient(CommandResponse response)
        {
            if (_isAsync)
            {
                // In asynchronous mode a null callback drops the response, and Response is never
                // set.
                if (_callback != null)
                {
                    // Posts the callback to the dispatcher's thread without waiting. If there is
                    // no dispatcher, or it has finished shutting down, the callback runs inline on
                    // the notifying thread.
                    if (_dispatcher != null && !_dispatcher.HasShutdownFinished)
                        _dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, _callback, response, _contextObj);
                    else
                        _callback(response, _contextObj);
                }
            }
            else
            {
                // The response is stored before the event is set, so the released waiter finds it
                // in Response.
                _response = response;
                _completeEvent.Set();
            }
        }
    }
}
