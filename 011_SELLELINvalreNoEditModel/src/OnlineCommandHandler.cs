/*
 * Sends commands to the run time through an ICommClient and writes each reply into the UIConfig
 * model: into the ExtendedData of triggers, projects and endpoints, into the SFQ status table, and
 * into device tag lists and mismatch flags. Most requests go out with SendCommandAsync and finish
 * in a private handler, which gets back the context object the caller passed and runs on the given
 * Dispatcher. Device enumeration and device status checks instead make blocking SendCommand calls
 * on background threads and post their results back with BeginInvoke. Periodic polling is
 * reference counted: the Start methods add a subscriber to a per-path or per-name table served by
 * a shared or per-key DispatcherTimer, and the matching Stop methods remove the subscriber and
 * stop the timer when nothing is left. State changes raise Starting and Finished events around
 * each request and report failures through ErrorHandler.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Xml;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.EditModel
{
    /// <summary>
    /// One instance owns the subscription tables and timers for one client. The client is assigned
    /// only in the constructor, so a handler built with a null client stays offline for its whole
    /// life.
    /// </summary>
    public class OnlineCommandHandler
    {
        #region Public Events

        /// <summary>
        /// Raised by EndpointsStatusComplete once for each endpoint whose polled status was stored,
        /// carrying that endpoint's path. The single-endpoint GetEndpointStatus path does not raise
        /// it.
        /// </summary>
        public EventHandler<EndpointStatusUpdatedArgs> EndpointStatusUpdated;

        #endregion

        #region Private Members

        /// <summary>
        /// A null client means offline. VerifyComm throws on it and TestComm reports it.
        /// </summary>
        private ICommClient _mCommClient;
        /// <summary>
        /// Used to resolve trigger, endpoint, project and device paths from replies, and to hold
        /// the SFQ status table and the tag lists.
        /// </summary>
        private UIConfig _mConfig;

        /// <summary>
        /// Per-object poll timers for StartUpdate and StopUpdate(ConfigObject). Each entry's Count
        /// is the number of active subscriptions to that object.
        /// </summary>
        private System.Collections.Generic.Dictionary<ConfigObject, PollTimerData> _mTimers = new System.Collections.Generic.Dictionary<ConfigObject, PollTimerData>();
        /// <summary>
        /// Per-path SFQ poll timers. Each timer's Tag holds the same path string, so PollSfq knows
        /// which resource to query.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, PollTimerData> _mSfqTimers = new System.Collections.Generic.Dictionary<string, PollTimerData>();

        /// <summary>
        /// The four tables below map a trigger or endpoint path, or a project name, to the number
        /// of subscribers currently asking for its status. The key set is what each shared poll
        /// requests on every tick.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, StatusManagement> _triggerStatusList = new System.Collections.Generic.Dictionary<string, StatusManagement>();
        private System.Collections.Generic.Dictionary<string, StatusManagement> _endpointStatusList = new System.Collections.Generic.Dictionary<string, StatusManagement>();
        private System.Collections.Generic.Dictionary<string, StatusManagement> _slowProjectStatusList = new System.Collections.Generic.Dictionary<string, StatusManagement>();
        private System.Collections.Generic.Dictionary<string, StatusManagement> _fastProjectStatusList = new System.Collections.Generic.Dictionary<string, StatusManagement>();

        /// <summary>
        /// One shared timer per category, created by the first Start call of that category and set
        /// back to null once the last subscriber stops. Its Count tracks distinct keys in the
        /// matching table, not total subscriptions.
        /// </summary>
        private PollTimerData _triggerStatusTimer = null;
        private PollTimerData _endpointStatusTimer = null;
        private PollTimerData _slowProjectStatusTimer = null;
        private PollTimerData _fastProjectStatusTimer = null;

        /// <summary>
        /// Pairs a DispatcherTimer with a counter. What the counter means depends on the owner:
        /// subscriptions for one key in the per-key dictionaries, and distinct keys for the four
        /// shared category timers.
        /// </summary>
        private class PollTimerData
        {
            public DispatcherTimer Timer;
            public int Count;
        }

        /// <summary>
        /// Table value for one polled item. Count starts at 1 for the first subscriber, and the
        /// Stop methods remove the entry when it returns to 0.
        /// </summary>
        private class StatusManagement
        {
            private ConfigObject ConfigObject;
            public int Count;

            public StatusManagement(ConfigObject configObject)
            {
                ConfigObject = configObject;
                Count = 1;
            }
        }

        #endregion

        #region Public Statics

        /// <summary>
        /// Fixed tick period of the shared fast project timer. StartFastProjectUpdate ignores any
        /// caller period and uses this value.
        /// </summary>
        public static readonly TimeSpan FastProjectUpdatePeriod = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Fixed tick period of the shared slow project timer, used the same way by
        /// StartSlowProjectUpdate.
        /// </summary>
        public static readonly TimeSpan SlowProjectUpdatePeriod = TimeSpan.FromMinutes(1);

        #endregion

        #region Public Accessors

        public string Username;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Stores the config, client and user name. No timer or request is started until a Start or
        /// Get method is called.
        /// </summary>
        public OnlineCommandHandler(UIConfig config, ICommClient commClient, string username)
        {
            _mConfig = config;
            _mCommClient = commClient;
            Username = username;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Stops and drops the per-object timers and the four shared category timers. The
        /// subscription tables and the SFQ timers are left in place. StopAllUpdates is the method
        /// that clears the category tables.
        /// </summary>
        public void Disconnect()
        {
            // Clear all the timers
            foreach (PollTimerData data in _mTimers.Values)
            {
                data.Timer.Stop();
            }

            _mTimers.Clear();

            if (null != _triggerStatusTimer)
            {
                _triggerStatusTimer.Timer.Stop();
                _triggerStatusTimer = null;
            }

            if (null != _endpointStatusTimer)
            {
                _endpointStatusTimer.Timer.Stop();
                _endpointStatusTimer = null;
            }

            if (null != _slowProjectStatusTimer)
            {
                _slowProjectStatusTimer.Timer.Stop();
                _slowProjectStatusTimer = null;
            }

            if (null != _fastProjectStatusTimer)
            {
                _fastProjectStatusTimer.Timer.Stop();
                _fastProjectStatusTimer = null;
            }
        }

        /// <summary>
        /// Guard called before sending. It turns an offline handler into an OfflineException
        /// instead of a null dereference on the client.
        /// </summary>
        public void VerifyComm()
        {
            if (_mCommClient == null)
            {
                throw new OfflineException("Online commands can only be executed while connected to the run time.");
            }
        }

        /// <summary>
        /// Non-throwing form of the same check, for callers that only want to know whether a client
        /// is present.
        /// </summary>
        public bool TestComm()
        {
            return _mCommClient != null;
        }

        #region trigger

        /// <summary>
        /// One-off request for one trigger's status. The reply is stored by TriggerStatusComplete
        /// on the dispatcher, and the caller gets no callback.
        /// </summary>
        public void GetTriggerStatus(string triggerPath, Dispatcher dispatcher)
        {
            VerifyComm();

            GetTriggerStatusCommand command = new GetTriggerStatusCommand(triggerPath);

            _mCommClient.SendCommandAsync(command, null, TriggerStatusComplete, dispatcher);
        }

        /// <summary>
        /// Applies a single trigger reply only when its status is GotTriggerStatus. Paths that no
        /// longer resolve in the config are dropped, and any other status leaves the trigger
        /// unchanged.
        /// </summary>
        private void TriggerStatusComplete(CommandResponse resp, object contextObj)
        {
            if (CommandResponse.CommandStatus.GotTriggerStatus == resp.Status)
            {
                GetTriggerStatusResponse statusReply = resp as GetTriggerStatusResponse;

                Trigger trigger = _mConfig.ResolveTrigger(statusReply.TriggerStatus.TriggerPath);
                if (null != trigger)
                {
                    PLCTrigger plcTrigger = trigger as PLCTrigger;
                    // Every trigger that is not a Scan_Optimized PLCTrigger, including any non-PLC
                    // trigger, has its four scan figures overwritten with -1 before the status is
                    // stored.
                    if (plcTrigger == null || plcTrigger.Type != TriggerType.Scan_Optimized)
                    {
                        // The statistics for these values should only be available on Scan_Optimized triggers
                        statusReply.TriggerStatus.LastScan = -1;
                        statusReply.TriggerStatus.AverageScan = -1;
                        statusReply.TriggerStatus.MinimumScan = -1;
                        statusReply.TriggerStatus.MaximumScan = -1;
                    }

                    // Store the new status
                    trigger.ExtendedData = statusReply.TriggerStatus;
                }
            }
        }

        /// <summary>
        /// Timer-driven poll for all subscribed triggers. It bundles one GetTriggerStatusCommand
        /// per key of _triggerStatusList into a single CompositeCommand, so each tick costs one
        /// round trip.
        /// </summary>
        public void GetTriggersStatus(Dispatcher dispatcher)
        {
            VerifyComm();

            // Send off the request to the runtime
            CompositeCommand comm = new CompositeCommand();
            foreach (System.Collections.Generic.KeyValuePair<string, StatusManagement> item in _triggerStatusList)
            {
                GetTriggerStatusCommand command = new GetTriggerStatusCommand(item.Key);
                comm.AddCommand(command);
            }

            // With no subscribed triggers nothing is sent, so a tick with an empty table does no
            // I/O.
            if (comm.Count > 0)
            {
                _mCommClient.SendCommandAsync(comm, null, TriggersStatusComplete, dispatcher);
            }
        }

        /// <summary>
        /// Unpacks the composite reply and applies each trigger status with the same -1 rule as the
        /// single-trigger handler. A reply that is not composite is ignored.
        /// </summary>
        private void TriggersStatusComplete(CommandResponse resp, object contextObj)
        {
            CompositeCommandResponse compResp = resp as CompositeCommandResponse;
            if (null != compResp)
            {
                foreach (CommandResponse nresp in compResp.Responses)
                {
                    GetTriggerStatusResponse statusReply = nresp as GetTriggerStatusResponse;
                    // Inner replies of any other type, such as failures, are skipped one by one,
                    // so the rest of the batch is still applied.
                    if (null != statusReply)
                    {
                        Trigger trigger = _mConfig.ResolveTrigger(statusReply.TriggerStatus.TriggerPath);

                        if (null != trigger)
                        {
                            PLCTrigger plcTrigger = trigger as PLCTrigger;
                            if (plcTrigger == null || plcTrigger.Type != TriggerType.Scan_Optimized)
                            {
                                // The statistics for these values should only be available on Scan_Optimized triggers
                                statusReply.TriggerStatus.LastScan = -1;
                                statusReply.TriggerStatus.AverageScan = -1;
                                statusReply.TriggerStatus.MinimumScan = -1;
                                statusReply.TriggerStatus.MaximumScan = -1;
                            }

                            // Store the new status
                            trigger.ExtendedData = statusReply.TriggerStatus;
                        }
                    }
                }
            }
        }

        #endregion

        #region project

        /// <summary>
        /// Convenience overload with no completion callback.
        /// </summary>
        public void GetProjectStatus(string projectName, Dispatcher dispatcher)
        {
            GetProjectStatus(projectName, dispatcher, null);
        }

        /// <summary>
        /// Requests one project's status. A non-null callback is passed through as the context
        /// object, and ProjectsStatusComplete invokes it with true or false once the reply has been
        /// applied.
        /// </summary>
        public void GetProjectStatus(string projectName, Dispatcher dispatcher, Action<bool> callback)
        {
            VerifyComm();

            System.Collections.Generic.List<string> projectList = new System.Collections.Generic.List<string>();
            projectList.Add(projectName);

            // The project list is wrapped in a one-element list so the same command and completion
            // handler serve single requests and polled batches.
            GetProjectStatusCommand command = new GetProjectStatusCommand(projectList, true);

            _mCommClient.SendCommandAsync(command, callback, ProjectsStatusComplete, dispatcher);
        }

        /// <summary>
        /// Tick handler body for the slow project timer. It asks for every name in
        /// _slowProjectStatusList in one command, and the command is built and sent whatever the
        /// list size.
        /// </summary>
        public void GetSlowProjectsStatus(Dispatcher dispatcher)
        {
            VerifyComm();

            // Send off the request to the runtime
            System.Collections.Generic.List<string> projectList = new System.Collections.Generic.List<string>();
            foreach (System.Collections.Generic.KeyValuePair<string, StatusManagement> item in _slowProjectStatusList)
            {
                projectList.Add(item.Key);
            }

            GetProjectStatusCommand command = new GetProjectStatusCommand(projectList, true);

            _mCommClient.SendCommandAsync(command, null, ProjectsStatusComplete, dispatcher);
        }

        /// <summary>
        /// Same as the slow poll, but for the names in _fastProjectStatusList on the fast timer.
        /// </summary>
        public void GetFastProjectsStatus(Dispatcher dispatcher)
        {
            VerifyComm();

            // Send off the request to the runtime
            System.Collections.Generic.List<string> projectList = new System.Collections.Generic.List<string>();
            foreach (System.Collections.Generic.KeyValuePair<string, StatusManagement> item in _fastProjectStatusList)
            {
                projectList.Add(item.Key);
            }

            GetProjectStatusCommand command = new GetProjectStatusCommand(projectList, true);

            _mCommClient.SendCommandAsync(command, null, ProjectsStatusComplete, dispatcher);
        }

        /// <summary>
        /// Shared completion for every project status request. Each returned ProjectStatusData is
        /// applied only if its project name is still in _mConfig.Projects. Success is false only
        /// when the overall status is not GotProjectStatus.
        /// </summary>
        private void ProjectsStatusComplete(CommandResponse resp, object contextObj)
        {
            bool success = true;

            if (CommandResponse.CommandStatus.GotProjectStatus == resp.Status)
            {
                GetProjectStatusResponse statusReply = resp as GetProjectStatusResponse;

                for (int i = 0; i < statusReply.ProjectStatusList.Count; i++)
                {
                    Project project;
                    // The lookup result is used only as an existence test. UpdateProject resolves
                    // the project again by name.
                    _mConfig.Projects.TryGetValue(statusReply.ProjectStatusList[i].ProjectStatus.ProjectName, out project);
                    if (project != null)
                    {
                        UpdateProject(_mConfig, statusReply.ProjectStatusList[i]);
                    }
                }
            }
            else
            {
                success = false;
            }

            // Polls pass a null context, so only GetProjectStatus with a callback reaches this.
            // Example: a request whose reply comes back with a failure status calls
            // callback(false), and nothing in the config is touched.
            Action<bool> callback = contextObj as Action<bool>;
            if (callback != null)
            {
                callback(success);
            }
        }

        #endregion

        #region endpoint

        /// <summary>
        /// One-off request for one endpoint's status. EndpointStatusComplete stores it without
        /// raising EndpointStatusUpdated.
        /// </summary>
        public void GetEndpointStatus(string endpointPath, Dispatcher dispatcher)
        {
            VerifyComm();

            GetEndpointStatusCommand command = new GetEndpointStatusCommand(endpointPath);

            _mCommClient.SendCommandAsync(command, null, EndpointStatusComplete, dispatcher);
        }

        /// <summary>
        /// On GotEndpointStatus, pairs the endpoint status with its SFQ status in a new
        /// EndpointSFQStatus and replaces the endpoint's ExtendedData with it. Unresolved paths are
        /// ignored.
        /// </summary>
        private void EndpointStatusComplete(CommandResponse resp, object contextObj)
        {
            if (CommandResponse.CommandStatus.GotEndpointStatus == resp.Status)
            {
                var statusReply = resp as GetEndpointStatusResponse;
                var ep = _mConfig.ResolveEndpoint(statusReply.EndpointStatus.EndpointPath);
                if (ep != null)
                {
                    EndpointSFQStatus sfqStatus = new EndpointSFQStatus(statusReply.EndpointStatus, statusReply.SFQStatus);
                    ep.ExtendedData = sfqStatus;
                }
            }
        }

        /// <summary>
        /// Timer-driven poll for all subscribed endpoints, batched as one CompositeCommand. Nothing
        /// is sent when the table is empty.
        /// </summary>
        public void GetEndpointsStatus(Dispatcher dispatcher)
        {
            VerifyComm();

            // Send off the request to the runtime
            CompositeCommand comm = new CompositeCommand();
            foreach (System.Collections.Generic.KeyValuePair<string, StatusManagement> item in _endpointStatusList)
            {
                GetEndpointStatusCommand command = new GetEndpointStatusCommand(item.Key);
                comm.AddCommand(command);
            }

            if (comm.Count > 0)
            {
                _mCommClient.SendCommandAsync(comm, null, EndpointsStatusComplete, dispatcher);
            }
        }

        /// <summary>
        /// Applies each endpoint reply in the batch and raises EndpointStatusUpdated right after
        /// storing it. Listeners therefore see one event per updated endpoint, in reply order.
        /// </summary>
        private void EndpointsStatusComplete(CommandResponse resp, object contextObj)
        {
            CompositeCommandResponse compResp = resp as CompositeCommandResponse;
            if (null != compResp)
            {
                foreach (CommandResponse nresp in compResp.Responses)
                {
                    GetEndpointStatusResponse statusReply = nresp as GetEndpointStatusResponse;
                    if (null != statusReply)
                    {
                        var ep = _mConfig.ResolveEndpoint(statusReply.EndpointStatus.EndpointPath);
                        if (ep != null)
                        {
                            EndpointSFQStatus sfqStatus = new EndpointSFQStatus(statusReply.EndpointStatus, statusReply.SFQStatus);
                            ep.ExtendedData = sfqStatus;

                            // Fire the event
                            var handler = EndpointStatusUpdated;
                            // The handler was copied to a local first, so an unsubscribe between
                            // this check and the call cannot leave a null delegate to invoke.
                            if (handler != null)
                                handler(this, new EndpointStatusUpdatedArgs(statusReply.EndpointStatus.EndpointPath));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes the caller's CommCallback straight to the client, so the caller reads the mode
        /// from the raw response and no state here changes.
        /// </summary>
        public void GetMode(CommCallback callback, Dispatcher dispatcher)
        {
            VerifyComm();
            GetModeCommand command = new GetModeCommand();

            _mCommClient.SendCommandAsync(command, null, callback, dispatcher);
        }

        /// <summary>
        /// The requested mode goes along as the context object, so the caller's callback receives
        /// it next to the response.
        /// </summary>
        public void SetMode(CommCallback callback, Config.Mode mode, Dispatcher dispatcher)
        {
            VerifyComm();
            SetModeCommand command = new SetModeCommand(mode);

            _mCommClient.SendCommandAsync(command, mode, callback, dispatcher);
        }

        #endregion

        #region Appliance Status
        /// <summary>
        /// Asks for status with a null project list and routes the reply to StatusUpdateComplete,
        /// which matches entries against the configured projects by position.
        /// </summary>
        public void GetStatus(Dispatcher dispatcher)
        {
            VerifyComm();
            GetProjectStatusCommand command = new GetProjectStatusCommand((System.Collections.Generic.IList<string>)null, true);
            _mCommClient.SendCommandAsync(command, null, StatusUpdateComplete, dispatcher);
        }

        /// <summary>
        /// Replies with any status other than GotProjectStatus are ignored, and no caller is
        /// notified either way.
        /// </summary>
        private void StatusUpdateComplete(CommandResponse resp, object contextObj)
        {
            if (CommandResponse.CommandStatus.GotProjectStatus == resp.Status)
            {
                GetProjectStatusResponse projResp = resp as GetProjectStatusResponse;

                // tl indexes the reply list and ra indexes the configured project list. They move
                // apart once a name fails to match. Example: configured projects A,B,C and reply
                // A,C give A at ra=0/tl=0, then B against C with no match, and C at ra=2/tl=1.
                int tl = 0;
                for (int ra = 0; ra < _mConfig.Projects.Count && tl < projResp.ProjectStatusList.Count; ra++)
                {
                    // Walks the reply and the configured projects side by side by position. The
                    // cursor tl moves on only when the project at index ra has the same name as
                    // reply entry tl. Entries therefore stay matched only while the reply keeps
                    // the configured order. The loop runs over the configured projects and stops
                    // once every reply entry has been matched.
                    if (_mConfig.Projects[ra].Name == projResp.ProjectStatusList[tl].ProjectStatus.ProjectName)
                    {
                        UpdateProject(_mConfig, projResp.ProjectStatusList[tl]);
                        tl++;
                    }
                }
            }
        }

        /// <summary>
        /// Receives only the mode value from GetApplianceStatus.
        /// </summary>
        public delegate void ApplianceStatusCallback(Config.Mode state);
        /// <summary>
        /// Reads the mode and hands it to a typed callback. The callback travels as the context
        /// object and is recovered in GetApplianceStatusComplete.
        /// </summary>
        public void GetApplianceStatus(ApplianceStatusCallback callback, Dispatcher dispatcher)
        {
            VerifyComm();
            GetModeCommand command = new GetModeCommand();

            _mCommClient.SendCommandAsync(command, callback, GetApplianceStatusComplete, dispatcher);
        }

        /// <summary>
        /// The callback runs only when the status is GotMode and the response is a GetModeResponse.
        /// On failure it is never called, so callers cannot wait on it for an error.
        /// </summary>
        private void GetApplianceStatusComplete(CommandResponse resp, object contextObj)
        {
            if (CommandResponse.CommandStatus.GotMode == resp.Status)
            {
                GetModeResponse mresp = resp as GetModeResponse;
                if (mresp != null)
                {
                    ApplianceStatusCallback callback = contextObj as ApplianceStatusCallback;
                    if (callback != null)
                    {
                        callback(mresp.Mode);
                    }
                }
            }
        }
        #endregion

        #region Update Management

        /// <summary>
        /// Subscribes one trigger to the shared trigger poll. A repeat path only bumps its
        /// subscriber count. A new path is added to the table and either creates the timer at this
        /// period or counts one more path on the existing timer.
        /// </summary>
        public void StartTriggerUpdate(Trigger trigger, TimeSpan period, Dispatcher dispatcher)
        {
            VerifyComm();

            // The key is the trigger path, so two Trigger objects with the same path share one
            // subscription entry.
            if (_triggerStatusList.ContainsKey(trigger.Path))
            {
                _triggerStatusList[trigger.Path].Count++;
            }
            else
            {
                _triggerStatusList.Add(trigger.Path, new StatusManagement(trigger));

                // The first subscriber fixes the starting period. Example: start A at 5 s, then B
                // at 2 s, then C at 10 s; the timer begins at 5 s, drops to 2 s for B and stays at
                // 2 s for C.
                if (null == _triggerStatusTimer)
                {
                    _triggerStatusTimer = new PollTimerData();
                    _triggerStatusTimer.Timer = new DispatcherTimer(period, DispatcherPriority.Background, PollTriggers, dispatcher);
                    _triggerStatusTimer.Timer.Start();
                    _triggerStatusTimer.Count = 1;
                }
                else
                {
                    // This counts distinct paths on the timer, not subscriptions. Repeat
                    // subscriptions to a path are counted in its StatusManagement only.
                    _triggerStatusTimer.Count++;
                    // Handle the subscription rate of the new trigger if it is shorter that the current subscription period of other triggers
                    if (period < _triggerStatusTimer.Timer.Interval)
                    {
                        _triggerStatusTimer.Timer.Interval = period;
                    }
                }
            }
        }

        /// <summary>
        /// Endpoint counterpart of StartTriggerUpdate, keyed by endpoint path, with the same
        /// per-path and per-timer counting and the same interval rule.
        /// </summary>
        public void StartEndpointUpdate(Endpoint endpoint, TimeSpan period, Dispatcher dispatcher)
        {
            VerifyComm();

            if (_endpointStatusList.ContainsKey(endpoint.Path))
            {
                _endpointStatusList[endpoint.Path].Count++;
            }
            else
            {
                _endpointStatusList.Add(endpoint.Path, new StatusManagement(endpoint));
                if (null == _endpointStatusTimer)
                {
                    _endpointStatusTimer = new PollTimerData();
                    _endpointStatusTimer.Timer = new DispatcherTimer(period, DispatcherPriority.Background, PollEndpoints, dispatcher);
                    _endpointStatusTimer.Timer.Start();
                    _endpointStatusTimer.Count = 1;
                }
                else
                {
                    _endpointStatusTimer.Count++;
                    // Handle the subscription rate of the new endpoint if it is shorter that the current subscription period of other endpoint
                    if (period < _endpointStatusTimer.Timer.Interval)
                    {
                        _endpointStatusTimer.Timer.Interval = period;
                    }
                }
            }
        }

        /// <summary>
        /// Subscribes a project to the slow project poll, keyed by project name. The timer always
        /// runs at SlowProjectUpdatePeriod whatever the caller wants.
        /// </summary>
        public void StartSlowProjectUpdate(Project project, Dispatcher dispatcher)
        {
            VerifyComm();

            if (_slowProjectStatusList.ContainsKey(project.Name))
            {
                _slowProjectStatusList[project.Name].Count++;
            }
            else
            {
                _slowProjectStatusList.Add(project.Name, new StatusManagement(project));

                if (null == _slowProjectStatusTimer)
                {
                    _slowProjectStatusTimer = new PollTimerData();
                    _slowProjectStatusTimer.Timer = new DispatcherTimer(SlowProjectUpdatePeriod, DispatcherPriority.Background, PollSlowProjectStatus, dispatcher);
                    _slowProjectStatusTimer.Timer.Start();
                    _slowProjectStatusTimer.Count = 1;
                }
                else
                {
                    _slowProjectStatusTimer.Count++;
                    // Handle the subscription rate of the new project if it is shorter that the current subscription period of other endpoint
                    if (SlowProjectUpdatePeriod < _slowProjectStatusTimer.Timer.Interval)
                    {
                        _slowProjectStatusTimer.Timer.Interval = SlowProjectUpdatePeriod;
                    }
                }
            }
        }

        /// <summary>
        /// Subscribes a project to the fast project poll, keyed by name, at
        /// FastProjectUpdatePeriod. A project can be in both the slow and the fast table at once,
        /// since the two are independent.
        /// </summary>
        public void StartFastProjectUpdate(Project project, Dispatcher dispatcher)
        {
            VerifyComm();

            if (_fastProjectStatusList.ContainsKey(project.Name))
            {
                _fastProjectStatusList[project.Name].Count++;
            }
            else
            {
                _fastProjectStatusList.Add(project.Name, new StatusManagement(project));

                if (null == _fastProjectStatusTimer)
                {
                    _fastProjectStatusTimer = new PollTimerData();
                    _fastProjectStatusTimer.Timer = new DispatcherTimer(FastProjectUpdatePeriod, DispatcherPriority.Background, PollFastProjectStatus, dispatcher);
                    _fastProjectStatusTimer.Timer.Start();
                    _fastProjectStatusTimer.Count = 1;
                }
                else
                {
                    _fastProjectStatusTimer.Count++;
                    // Handle the subscription rate of the new project if it is shorter that the current subscription period of other endpoint
                    if (FastProjectUpdatePeriod < _fastProjectStatusTimer.Timer.Interval)
                    {
                        _fastProjectStatusTimer.Timer.Interval = FastProjectUpdatePeriod;
                    }
                }
            }
        }

        /// <summary>
        /// Generic per-object timer keyed by the ConfigObject itself. Each object gets its own
        /// timer and poll function, and Count here counts subscriptions to that one object.
        /// </summary>
        private void StartUpdate(ConfigObject obj, TimeSpan period, EventHandler pollFunction, Dispatcher dispatcher)
        {
            VerifyComm();

            PollTimerData timerCtx;
            if (!_mTimers.TryGetValue(obj, out timerCtx))
            {
                timerCtx = new PollTimerData();
                timerCtx.Timer = new DispatcherTimer(period, DispatcherPriority.Background, pollFunction, dispatcher);
                // The Tag carries the object, so the shared poll function can tell which object a
                // tick is for.
                timerCtx.Timer.Tag = obj;
                timerCtx.Timer.Start();
                timerCtx.Count = 1;
                _mTimers.Add(obj, timerCtx);
            }
            else
            {
                timerCtx.Count++;
                // Handle the case where the new trigger polling is shorter than the current periodic rate
                if (period < timerCtx.Timer.Interval)
                {
                    timerCtx.Timer.Interval = period;
                }
            }
        }

        /// <summary>
        /// All four category poll handlers reuse the firing timer's Dispatcher, so the request and
        /// its completion run on the dispatcher the timer was created for.
        /// </summary>
        private void PollTriggers(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            GetTriggersStatus(timer.Dispatcher);
        }

        private void PollFastProjectStatus(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            GetFastProjectsStatus(timer.Dispatcher);
        }

        private void PollSlowProjectStatus(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            GetSlowProjectsStatus(timer.Dispatcher);
        }

        private void PollEndpoints(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            GetEndpointsStatus(timer.Dispatcher);
        }

        /// <summary>
        /// Stops the four category timers and clears their tables. A table is cleared only when its
        /// timer is non-null. The per-object and SFQ timers are not touched.
        /// </summary>
        public void StopAllUpdates()
        {
            if (null != _triggerStatusTimer)
            {
                _triggerStatusTimer.Timer.Stop();
                _triggerStatusTimer.Count = 0;
                _triggerStatusTimer = null;

                _triggerStatusList.Clear();
            }

            if (null != _endpointStatusTimer)
            {
                _endpointStatusTimer.Timer.Stop();
                _endpointStatusTimer.Count = 0;
                _endpointStatusTimer = null;

                _endpointStatusList.Clear();
            }

            if (null != _slowProjectStatusTimer)
            {
                _slowProjectStatusTimer.Timer.Stop();
                _slowProjectStatusTimer.Count = 0;
                _slowProjectStatusTimer = null;

                _slowProjectStatusList.Clear();
            }

            if (null != _fastProjectStatusTimer)
            {
                _fastProjectStatusTimer.Timer.Stop();
                _fastProjectStatusTimer.Count = 0;
                _fastProjectStatusTimer = null;

                _fastProjectStatusList.Clear();
            }
        }

        /// <summary>
        /// Drops one subscription for the trigger's path. Example: two callers started "T", so its
        /// entry count is 2 and the timer count is 1. The first stop leaves the count at 1 and the
        /// timer running. The second removes "T", brings the timer count to 0, and stops and
        /// releases the timer.
        /// </summary>
        public void StopUpdate(Trigger trigger)
        {
            if (null != _triggerStatusTimer && _triggerStatusList.ContainsKey(trigger.Path))
            {
                StatusManagement info = _triggerStatusList[trigger.Path];
                if (0 == --info.Count)
                {
                    _triggerStatusList.Remove(trigger.Path);
                    // The timer's counter falls only when a whole path is removed, which matches
                    // how the Start method raises it.
                    if (0 >= --_triggerStatusTimer.Count)
                    {
                        _triggerStatusTimer.Timer.Stop();
                        _triggerStatusTimer = null;
                    }
                }
            }
        }

        /// <summary>
        /// Endpoint counterpart of StopUpdate(Trigger), keyed by endpoint path.
        /// </summary>
        public void StopUpdate(Endpoint endpoint)
        {
            if (null != _endpointStatusTimer && _endpointStatusList.ContainsKey(endpoint.Path))
            {
                StatusManagement info = _endpointStatusList[endpoint.Path];
                if (0 == --info.Count)
                {
                    _endpointStatusList.Remove(endpoint.Path);
                    if (0 >= --_endpointStatusTimer.Count)
                    {
                        _endpointStatusTimer.Timer.Stop();
                        _endpointStatusTimer = null;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the project name rather than a Project, matching the key used by
        /// StartSlowProjectUpdate.
        /// </summary>
        public void StopSlowProjectUpdate(string projectName)
        {
            if (null != _slowProjectStatusTimer && _slowProjectStatusList.ContainsKey(projectName))
            {
                StatusManagement info = _slowProjectStatusList[projectName];
                if (0 == --info.Count)
                {
                    _slowProjectStatusList.Remove(projectName);
                    if (0 >= --_slowProjectStatusTimer.Count)
                    {
                        _slowProjectStatusTimer.Timer.Stop();
                        _slowProjectStatusTimer = null;
                    }
                }
            }
        }

        /// <summary>
        /// Fast project counterpart, keyed by project.Name.
        /// </summary>
        public void StopFastProjectUpdate(Project project)
        {
            if (null != _fastProjectStatusTimer && _fastProjectStatusList.ContainsKey(project.Name))
            {
                StatusManagement info = _fastProjectStatusList[project.Name];
                if (0 == --info.Count)
                {
                    _fastProjectStatusList.Remove(project.Name);
                    if (0 >= --_fastProjectStatusTimer.Count)
                    {
                        _fastProjectStatusTimer.Timer.Stop();
                        _fastProjectStatusTimer = null;
                    }
                }
            }
        }

        /// <summary>
        /// Unknown objects are ignored. When the last subscription goes, the timer is stopped and
        /// removed, so the next StartUpdate for that object builds a fresh timer at the new
        /// caller's period.
        /// </summary>
        public void StopUpdate(ConfigObject obj)
        {
            PollTimerData timerCtx;
            if (_mTimers.TryGetValue(obj, out timerCtx))
            {
                timerCtx.Count--;
                if (timerCtx.Count <= 0)
                {
                    timerCtx.Timer.Stop();
                    _mTimers.Remove(obj);
                }
            }
        }

        /// <summary>
        /// Public entry for SFQ polling. It always uses PollSfq as the tick handler.
        /// </summary>
        public void StartSfqUpdate(string path, TimeSpan period, Dispatcher dispatcher)
        {
            StartSfqUpdate(path, period, PollSfq, dispatcher);
        }

        /// <summary>
        /// One timer per resource path, counted per subscription. A later, shorter period speeds up
        /// the shared timer for that path.
        /// </summary>
        private void StartSfqUpdate(string path, TimeSpan period, EventHandler pollFunction, Dispatcher dispatcher)
        {
            VerifyComm();

            PollTimerData timerCtx;
            if (!_mSfqTimers.TryGetValue(path, out timerCtx))
            {
                timerCtx = new PollTimerData();
                timerCtx.Timer = new DispatcherTimer(period, DispatcherPriority.Background, pollFunction, dispatcher);
                timerCtx.Timer.Tag = path;
                timerCtx.Timer.Start();
                timerCtx.Count = 1;
                _mSfqTimers.Add(path, timerCtx);
            }
            else
            {
                timerCtx.Count++;
                // Handle the case where the new item polling is shorter than the current periodic rate
                if (period < timerCtx.Timer.Interval)
                {
                    timerCtx.Timer.Interval = period;
                }
            }
        }

        /// <summary>
        /// Recovers the resource path from the Tag set when the timer was created, then asks for
        /// that path's SFQ status.
        /// </summary>
        private void PollSfq(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            GetSfqStatus(timer.Tag as string, timer.Dispatcher);
        }

        /// <summary>
        /// The path is also sent as the context object, so SfqStatusComplete knows which table
        /// entry to fill. The reply itself is not used for that.
        /// </summary>
        public void GetSfqStatus(string path, Dispatcher dispatcher)
        {
            VerifyComm();

            GetSFQStatusCommand command = new GetSFQStatusCommand(path);

            _mCommClient.SendCommandAsync(command, path, SfqStatusComplete, dispatcher);
        }

        /// <summary>
        /// Stores SFQ replies in _mConfig.SFQStatus under the requested path. Non-GotSFQStatus
        /// replies, replies of another type and a non-string context are all ignored.
        /// </summary>
        private void SfqStatusComplete(CommandResponse resp, object contextObj)
        {
            if (CommandResponse.CommandStatus.GotSFQStatus == resp.Status)
            {
                var statusReply = resp as GetSFQStatusResponse;
                if (null != statusReply)
                {
                    // contextObj is the resource path
                    string resourcePath = contextObj as string;
                    if (null != resourcePath)
                    {
                        SFQStatus sfqStatus;
                        // An existing entry is updated in place through CopySettings, so anything
                        // holding that SFQStatus object sees the new values. Only a first reply
                        // for a path adds the reply object itself.
                        if (_mConfig.SFQStatus.TryGetValue(resourcePath, out sfqStatus))
                        {
                            sfqStatus.CopySettings(statusReply.SFQStatus);
                        }
                        else
                        {
                            _mConfig.SFQStatus.Add(resourcePath, statusReply.SFQStatus);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops one SFQ subscription. When the last one goes, the timer is stopped and the path's
        /// SFQStatus entry is also removed from the config.
        /// </summary>
        public void SfqStopUpdate(string path)
        {
            PollTimerData timerCtx;
            if (_mSfqTimers.TryGetValue(path, out timerCtx))
            {
                timerCtx.Count--;
                if (timerCtx.Count <= 0)
                {
                    timerCtx.Timer.Stop();
                    _mSfqTimers.Remove(path);
                    if (_mConfig.SFQStatus.ContainsKey(path))
                    {
                        _mConfig.SFQStatus.Remove(path);
                    }
                }
            }
        }

        #endregion

        #region Update Project

        /// <summary>
        /// Delegate type used to marshal the static UpdateProject onto a dispatcher.
        /// </summary>
        private delegate void ProjectUpdateHandler(Config config, ProjectStatusData data);

        /// <summary>
        /// Applies project status data on the dispatcher's thread and does not return until that
        /// has finished. When already on that thread it runs the update directly, which avoids
        /// waiting on itself.
        /// </summary>
        public static void UpdateProject(Dispatcher dispatcher, Config config, ProjectStatusData data)
        {
            // This runs the update synchronously on the dispatcher thread, so the caller blocks
            // until the configuration has been updated. The wait is made here: Mono's WindowsBase
            // has no synchronous Invoke that returns to a caller on another thread.
            if (dispatcher.CheckAccess())
            {
                UpdateProject(config, data);
                return;
            }
            // Any exception thrown on the dispatcher thread is captured here and rethrown to the
            // calling thread after the wait.
            Exception failure = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                // The try/finally makes sure done is set even when UpdateProject throws. Without
                // it the caller would block forever.
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new ProjectUpdateHandler((c, d) =>
                {
                    try { UpdateProject(c, d); }
                    catch (Exception ex) { failure = ex; }
                    finally { done.Set(); }
                }), config, data);
                // Blocks until the dispatcher has run the queued delegate. The event is disposed
                // only after this returns, so the delegate's Set always finds it alive.
                done.WaitOne();
            }
            if (failure != null)
                throw failure;
        }

        /// <summary>
        /// Writes one project's status into the config: the ProjectStatus goes to the project, each
        /// TriggerStatus to its resolved trigger, and each endpoint and SFQ pair to its resolved
        /// endpoint. It is static, so the dispatcher overload and the instance handlers can share
        /// it.
        /// </summary>
        public static void UpdateProject(Config config, ProjectStatusData data)
        {
            // Resolves by the name in the reply through the Projects indexer, and the null check
            // below then decides whether anything is applied.
            Project project = config.Projects[data.ProjectStatus.ProjectName];
            if (project != null)
            {
                project.ExtendedData = data.ProjectStatus;

                // Trigger entries use the same -1 rule as the direct trigger replies. Triggers
                // whose paths do not resolve are skipped.
                foreach (TriggerStatus status in data.TriggerStatusList)
                {
                    var trigger = config.ResolveTrigger(status.TriggerPath);
                    if (trigger != null)
                    {
                        PLCTrigger plcTrigger = trigger as PLCTrigger;
                        if (plcTrigger == null || plcTrigger.Type != TriggerType.Scan_Optimized)
                        {
                            // The statistics for these values should only be available on Scan_Optimized triggers
                            status.LastScan = -1;
                            status.AverageScan = -1;
                            status.MinimumScan = -1;
                            status.MaximumScan = -1;
                        }

                        trigger.ExtendedData = status;
                    }
                }

                // Endpoint and SFQ lists are paired by index. Example: three endpoint entries and
                // two SFQ entries update the first two endpoints, and the third is skipped.
                for (int i = 0; i < data.EndpointStatusList.Count; i++)
                {
                    if (i < data.SFQStatusList.Count)
                    {
                        EndpointSFQStatus status = new EndpointSFQStatus(data.EndpointStatusList[i], data.SFQStatusList[i]);
                        var endpoint = config.ResolveEndpoint(data.EndpointStatusList[i].EndpointPath);
                        if (endpoint != null)
                        {
                            endpoint.ExtendedData = status;
                        }
                    }
                }
            }
        }
        #endregion

        #region Set Trigger

        /// <summary>
        /// Category passed to ErrorHandler, so a listener can tell which kind of state change
        /// failed.
        /// </summary>
        public enum ErrorType
        {
            SetEndpointStateFailed,
            SetTriggerStateFailed,
            SetProjectStateFailed,
        }

        /// <summary>
        /// Error listeners receive the category and a message. The message is either the run time's
        /// failure reason or a fixed fallback text.
        /// </summary>
        public delegate void ErrorHandlerDelegate(ErrorType errorType, string message);
        public event ErrorHandlerDelegate ErrorHandler;

        /// <summary>
        /// Raised with the requested state just before a trigger state command is sent. It is not
        /// raised when local validation rejects the change.
        /// </summary>
        public event System.Action<object, TriggerState> StartingSetTriggerMode;

        /// <summary>
        /// Raised after every trigger state reply, success or failure, so it pairs with each
        /// StartingSetTriggerMode.
        /// </summary>
        public event System.Action<object> FinishedSetTriggerMode;

        /// <summary>
        /// Context carried through the async send, so the response handler knows which trigger and
        /// state the reply belongs to.
        /// </summary>
        struct TriggerCommandData
        {
            public Trigger Trigger;
            public TriggerState State;
            public TriggerCommandData(Trigger t, TriggerState s) { Trigger = t; State = s; }
        }

        /// <summary>
        /// Asks the run time to change one trigger's state. A Running request is first checked
        /// locally for an invalid trigger and for an invalid linked message path. Either problem is
        /// reported through ErrorHandler, and the method returns without sending or raising events.
        /// </summary>
        public void SetTriggerState(Trigger trigger, TriggerState state, Dispatcher dispatcher)
        {
            if (state == TriggerState.Running)
            {
                if (!trigger.IsValid)
                {
                    if (ErrorHandler != null)
                        ErrorHandler(ErrorType.SetTriggerStateFailed, "Error starting trigger: '" + trigger.Path + "'. Trigger is invalid.");

                    return;
                }

                string invalidPath;
                if (trigger.IsLinkedMessagePathInvalid(out invalidPath))
                {
                    if (ErrorHandler != null)
                        ErrorHandler(ErrorType.SetTriggerStateFailed, "Error starting trigger: '" + trigger.Path + "'. Linked message path '" + invalidPath + "' is invalid.");

                    return;
                }
            }

            // The offline check comes after validation, so validation errors are reported through
            // ErrorHandler even with no client, while a valid request with no client throws.
            VerifyComm();

            SetTriggerModeCommand command = new SetTriggerModeCommand(state, trigger.Path);

            if (StartingSetTriggerMode != null)
                StartingSetTriggerMode(this, state);

            // The struct is boxed into the context object and unboxed by SetTriggerResponse.
            _mCommClient.SendCommandAsync(command, new TriggerCommandData(trigger, state), SetTriggerResponse, dispatcher);
        }

        /// <summary>
        /// On Success it records the requested state locally through UpdateTriggerState. On failure
        /// it reports the run time's reason, or a fixed text when the reason is empty, and the
        /// trigger's status is left as it was.
        /// </summary>
        private void SetTriggerResponse(CommandResponse resp, object contextObj)
        {
            TriggerCommandData data = (TriggerCommandData)contextObj;
            if (CommandResponse.CommandStatus.Success == resp.Status)
            {
                UpdateTriggerState(data.Trigger, data.State);
            }
            else
            {
                if (ErrorHandler != null)
                {
                    if (!String.IsNullOrEmpty(resp.FailureReason))
                    {
                        ErrorHandler(ErrorType.SetTriggerStateFailed, resp.FailureReason);
                    }
                    else
                    {
                        ErrorHandler(ErrorType.SetTriggerStateFailed, "Set trigger mode failed.");
                    }
                }
            }

            if (FinishedSetTriggerMode != null)
                FinishedSetTriggerMode(this);
        }

        /// <summary>
        /// Records the desired state and recomputes the effective state against the owning
        /// project's state. Both ExtendedData values must already hold a TriggerStatus and a
        /// ProjectStatus, since the results of the as casts are used without null checks.
        /// </summary>
        public static void UpdateTriggerState(Trigger trigger, TriggerState newState)
        {
            TriggerStatus statusObj = trigger.ExtendedData as TriggerStatus;
            statusObj.DesiredState = newState;

            ProjectStatus projectStatus = trigger.Adapter.Project.ExtendedData as ProjectStatus;
            AlignTriggerState(projectStatus.State, statusObj);
        }

        /// <summary>
        /// Applies the same desired state to each trigger in turn, with the same ExtendedData
        /// preconditions.
        /// </summary>
        public static void UpdateTriggersState(System.Collections.Generic.IEnumerable<Trigger> triggers, TriggerState newState)
        {
            foreach (Trigger t in triggers)
            {
                UpdateTriggerState(t, newState);
            }
        }

        /// <summary>
        /// Path-based variant. Paths that do not resolve in the config are skipped without error.
        /// </summary>
        public void UpdateTriggersState(System.Collections.Generic.IEnumerable<string> triggerList, TriggerState newState)
        {
            foreach (string triggerPath in triggerList)
            {
                Trigger t = _mConfig.ResolveTrigger(triggerPath);

                if (null != t)
                {
                    UpdateTriggerState(t, newState);
                }
            }
        }

        /// <summary>
        /// Effective state is Stopped when either the trigger asks to stop or its project is
        /// Stopped, and otherwise follows the desired state. Example: desired Running with project
        /// Running gives Running, and desired Running with project Stopped gives Stopped.
        /// </summary>
        public static void AlignTriggerState(ProjectState projState, TriggerStatus statusObj)
        {
            // The ProjectState overrides the TriggerState
            if (statusObj.DesiredState == TriggerState.Stopped || projState == ProjectState.Stopped)
            {
                statusObj.State = TriggerState.Stopped;
            }
            else
            {
                statusObj.State = statusObj.DesiredState;
            }
        }

        /// <summary>
        /// Edit-only variant of UpdateTriggersState, applied trigger by trigger.
        /// </summary>
        public static void UpdateDependentEditTriggersState(System.Collections.Generic.IEnumerable<Trigger> triggers, TriggerState newState)
        {
            foreach (Trigger t in triggers)
            {
                UpdateDependentEditTriggerState(t, newState);
            }
        }

        /// <summary>
        /// Changes the desired state only while the owning project is in Edit. In every other
        /// project state the call leaves the trigger unchanged.
        /// </summary>
        public static void UpdateDependentEditTriggerState(Trigger trigger, TriggerState newState)
        {
            TriggerStatus statusObj = trigger.ExtendedData as TriggerStatus;
            ProjectStatus projectStatus = trigger.Adapter.Project.ExtendedData as ProjectStatus;

            if (projectStatus.State == ProjectState.Edit)
            {
                statusObj.DesiredState = newState;
                AlignTriggerState(projectStatus.State, statusObj);
            }
        }
        #endregion

        #region Set Project

        /// <summary>
        /// Raised with the requested state just before a project state command is sent. It is
        /// skipped when no command is needed.
        /// </summary>
        public event System.Action<object, ProjectState> StartingSetProjectMode;

        /// <summary>
        /// Raised after each project state reply, on success or failure.
        /// </summary>
        public event System.Action<object> FinishedSetProjectMode;

        /// <summary>
        /// Context for SetProjectResponse. OverrideState decides which enable bits are updated once
        /// the run time confirms.
        /// </summary>
        struct ProjectCommandData
        {
            public Config.Mode ApplianceMode;
            public Project Project;
            public ProjectState State;
            public bool OverrideState;
            public ProjectCommandData(Config.Mode appMode, Project p, ProjectState s, bool o) { Project = p; State = s; ApplianceMode = appMode; OverrideState = o; }
        }

        /// <summary>
        /// Builds the project mode command or commands. Only a Running request with overrideState
        /// compares the controller and UI enable bits in the current ProjectStatus. Every other
        /// request sends one command addressed by project name.
        /// </summary>
        public void SetProjectState(Config.Mode appMode, Project project, ProjectState state, bool overrideState, Dispatcher dispatcher)
        {
            VerifyComm();

            Command command = null;
            bool enable = (state == ProjectState.Running);

            if (state == ProjectState.Running && overrideState)
            {
                ProjectStatus statusObj = project.ExtendedData as ProjectStatus;
                // A missing ProjectStatus counts as both bits disabled.
                bool valrenoEnabled = statusObj != null && ProjectStatus.GetControllerEnabled(statusObj.StateBits);
                bool uiEnabled = statusObj != null && ProjectStatus.GetUIEnabled(statusObj.StateBits);

                // With enable true: both bits clear sends a composite of a name-addressed and an
                // id-addressed command; only the controller bit clear sends the id command; only
                // the UI bit clear sends the name command; both bits set leaves command null.
                if (valrenoEnabled != enable && uiEnabled != enable)
                {
                    CompositeCommand comm = new CompositeCommand();
                    comm.AddCommand(new SetProjectModeCommand(state, project.Name));
                    comm.AddCommand(new SetProjectModeCommand(state, project.Id));
                    command = comm;
                }
                else if (valrenoEnabled != enable)
                {
                    command = new SetProjectModeCommand(state, project.Id);
                }
                else if (uiEnabled != enable)
                {
                    command = new SetProjectModeCommand(state, project.Name);
                }
            }
            else
            {
                command = new SetProjectModeCommand(state, project.Name);
            }

            // A null command means the project is already enabled on both sides, so neither the
            // request nor the Starting and Finished events happen.
            if (command != null)
            {
                if (StartingSetProjectMode != null)
                    StartingSetProjectMode(this, state);

                _mCommClient.SendCommandAsync(command, new ProjectCommandData(appMode, project, state, overrideState), SetProjectResponse, dispatcher);
            }
        }

        /// <summary>
        /// Unboxes the context and, on Success, updates the local enable bits. Failures are
        /// reported through ErrorHandler with the run time's reason or a fixed text.
        /// </summary>
        private void SetProjectResponse(CommandResponse resp, object contextObj)
        {
            ProjectCommandData data = (ProjectCommandData)contextObj;
            if (CommandResponse.CommandStatus.Success == resp.Status)
            {
                // An override request updates both bits, which UpdateProjectState takes from a
                // null fromUI. A normal request updates only the UI bit.
                if (data.OverrideState)
                {
                    UpdateProjectState(data.ApplianceMode, data.Project, data.State, null);
                }
                else
                {
                    UpdateProjectState(data.ApplianceMode, data.Project, data.State, true);
                }
            }
            else
            {
                if (ErrorHandler != null)
                {
                    if (!String.IsNullOrEmpty(resp.FailureReason))
                    {
                        ErrorHandler(ErrorType.SetProjectStateFailed, resp.FailureReason);
                    }
                    else
                    {
                        ErrorHandler(ErrorType.SetProjectStateFailed, "Set project state failed.");
                    }
                }
            }

            if (FinishedSetProjectMode != null)
                FinishedSetProjectMode(this);
        }

        /// <summary>
        /// Applies one state to each project, each as a UI-side change.
        /// </summary>
        public static void UpdateProjectsState(Config.Mode appMode, System.Collections.Generic.List<Project> projects, ProjectState state)
        {
            foreach (Project p in projects)
            {
                UpdateProjectState(appMode, p, state);
            }
        }

        /// <summary>
        /// Name-based variant. Names not in _mConfig.Projects are ignored.
        /// </summary>
        public void UpdateProjectState(Config.Mode appMode, string projName, ProjectState state)
        {
            Project p;
            if (_mConfig.Projects.TryGetValue(projName, out p))
            {
                UpdateProjectState(appMode, p, state);
            }
        }

        /// <summary>
        /// Shorthand that treats the change as coming from the UI.
        /// </summary>
        public static void UpdateProjectState(Config.Mode appMode, Project project, ProjectState newState)
        {
            UpdateProjectState(appMode, project, newState, true);
        }

        /// <summary>
        /// Sets the UI enable bit when fromUI is true, the PLC enable bit when it is false, and
        /// both when it is null. A StateVisitor for the appliance mode then walks the project.
        /// </summary>
        public static void UpdateProjectState(Config.Mode appMode, Project project, ProjectState newState, bool? fromUI)
        {
            ProjectStatus statusObj = project.ExtendedData as ProjectStatus;
            // With no ProjectStatus attached, a fresh one is built from the project name, and the
            // bits are set on that object.
            if (null == statusObj)
            {
                statusObj = new ProjectStatus(project.Name);
            }

            if (fromUI.HasValue)
                statusObj.SetStateBit(fromUI.Value ? Project.UI_ENABLE_BIT : Project.PLC_ENABLE_BIT, newState);
            else
            {
                statusObj.SetStateBit(Project.UI_ENABLE_BIT, newState);
                statusObj.SetStateBit(Project.PLC_ENABLE_BIT, newState);
            }

            // The visitor walk runs after the bits are set, since it visits the project with the
            // new state already in place.
            StateVisitor visitor = new StateVisitor(appMode);
            project.accept(visitor);
        }

        #endregion

        #region Set Endpoint

        /// <summary>
        /// Raised with the requested state just before a start or stop endpoint command is sent.
        /// </summary>
        public event Action<object, EndpointState> StartingSetEndpointMode;

        public event Action<object> FinishedSetEndpointMode;

        /// <summary>
        /// Context for SetEndpointResponse: the appliance mode is kept so the effective endpoint
        /// state can be worked out once the run time confirms.
        /// </summary>
        struct EndpointCommandData
        {
            public Config.Mode ApplianceMode;
            public Endpoint Endpoint;
            public EndpointState State;
            public EndpointCommandData(Config.Mode appMode, Endpoint ep, EndpointState s) { ApplianceMode = appMode; Endpoint = ep; State = s; }
        }

        /// <summary>
        /// Only a Running request on an invalid endpoint is rejected locally, reported through
        /// ErrorHandler and returned from without sending. Stop requests are always sent.
        /// </summary>
        public void SetEndpointState(Config.Mode appMode, Endpoint endpoint, EndpointState state, Dispatcher dispatcher)
        {
            if (!endpoint.IsValid && state == EndpointState.Running)
            {
                if (ErrorHandler != null)
                    ErrorHandler(ErrorType.SetEndpointStateFailed, "Error starting endpoint. Endpoint is invalid.");

                return;
            }

            VerifyComm();

            Command command;
            // Running maps to a start command. Any other requested state maps to a stop command.
            if (state == EndpointState.Running)
            {
                command = new StartEndpointCommand(endpoint.Path);
            }
            else
            {
                command = new StopEndpointCommand(endpoint.Path);
            }

            if (StartingSetEndpointMode != null)
                StartingSetEndpointMode(this, state);

            _mCommClient.SendCommandAsync(command, new EndpointCommandData(appMode, endpoint, state), SetEndpointResponse, dispatcher);
        }

        /// <summary>
        /// On Success it stores the desired state and aligns it with the appliance mode. On failure
        /// the message is the run time's reason, or else a run or stop text chosen by the requested
        /// state.
        /// </summary>
        private void SetEndpointResponse(CommandResponse resp, object contextObj)
        {
            EndpointCommandData data = (EndpointCommandData)contextObj;
            if (CommandResponse.CommandStatus.Success == resp.Status)
            {
                UpdateEndpointState(data.ApplianceMode, data.Endpoint, data.State);
            }
            else
            {
                if (ErrorHandler != null)
                {
                    if (!String.IsNullOrEmpty(resp.FailureReason))
                    {
                        ErrorHandler(ErrorType.SetEndpointStateFailed, resp.FailureReason);
                    }
                    else if (data.State == EndpointState.Running)
                    {
                        ErrorHandler(ErrorType.SetEndpointStateFailed, "Run endpoint failed.");
                    }
                    else
                    {
                        ErrorHandler(ErrorType.SetEndpointStateFailed, "Stop endpoint failed.");
                    }
                }
            }

            if (FinishedSetEndpointMode != null)
                FinishedSetEndpointMode(this);
        }

        /// <summary>
        /// Requires the endpoint's ExtendedData to already be an EndpointSFQStatus, since the cast
        /// result is used without a null check.
        /// </summary>
        public static void UpdateEndpointState(Config.Mode appMode, Endpoint endpoint, EndpointState newState)
        {
            EndpointSFQStatus statusObj = endpoint.ExtendedData as EndpointSFQStatus;
            statusObj.EndpointStatus.DesiredState = newState;
            AlignEndpointState(appMode, statusObj);
        }

        /// <summary>
        /// Applies one desired state to each endpoint in turn.
        /// </summary>
        public static void UpdateEndpointsState(Config.Mode appMode, System.Collections.Generic.IEnumerable<Endpoint> endpoints, EndpointState newState)
        {
            foreach (Endpoint ep in endpoints)
            {
                UpdateEndpointState(appMode, ep, newState);
            }
        }

        /// <summary>
        /// Example: desired Running while the appliance mode is Running gives Running. With any
        /// other appliance mode the effective state is Stopped, while the desired state is kept for
        /// later alignment.
        /// </summary>
        public static void AlignEndpointState(Config.Mode appMode, EndpointSFQStatus statusObj)
        {
            // Endpoints are only allowed to be started in RUNNING mode
            if (appMode == Config.Mode.Running)
                statusObj.EndpointStatus.State = (EndpointState)statusObj.EndpointStatus.DesiredState;
            else
                statusObj.EndpointStatus.State = EndpointState.Stopped;
        }
        #endregion

        #region Tag Lists

        /// <summary>
        /// Rebuilds the tag list of every device known to the config, one device at a time on the
        /// calling thread.
        /// </summary>
        public void CreateAllTagLists()
        {
            // Iterative through all the devices in the appliance
            foreach (string devicePath in _mConfig.GlobalDevs.Keys)
            {
                CreateTagList(devicePath);
            }
        }

        /// <summary>
        /// Replaces a device's tag list with the schema the device produces for its path. If the
        /// device or its schema is null, the old list is still removed and nothing is added back.
        /// </summary>
        private void CreateTagList(string devName)
        {
            // Removal comes first, so a device that now gives no schema is left with no stale tag
            // list.
            _mConfig.RemoveTagList(devName);

            DevInst dev = _mConfig.GlobalDevs[devName];
            if (null != dev)
            {
                UIDevSchema schema = dev.GetSchema(devName);

                if (null != schema)
                {
                    _mConfig.AddTagList(schema);
                }
            }
        }

        #endregion Tag Lists

        #region Device

        /// <summary>
        /// Context handed to the enumeration worker thread and then to the dispatcher-side finish
        /// and fail handlers.
        /// </summary>
        struct DeviceEnumData
        {
            public string DeviceName;
            public Dispatcher Dispatcher;
            public bool CreateTagList;
            public EnumerateDeviceCallback Callback;
        }

        /// <summary>
        /// Called on the dispatcher once DownloadAllDevices has worked through every device, with
        /// the address and port the caller supplied.
        /// </summary>
        public delegate void DownloadAllDevsCallback(string address, int port);

        /// <summary>
        /// Worker context for DownloadAllDevices. The address and port are only carried through to
        /// the callback.
        /// </summary>
        struct DownloadAllDevsData
        {
            public Dispatcher Dispatcher;
            public DownloadAllDevsCallback Callback;
            public string Address;
            public int Port;
        }

        /// <summary>
        /// The next two delegates marshal the end of an enumeration back to the dispatcher with
        /// BeginInvoke.
        /// </summary>
        private delegate void FinishDeviceEnumeration(string deviceName, XmlDocument details, bool createTagList, EnumerateDeviceCallback callback);
        private delegate void FailedDeviceEnumeration(string deviceName, EnumerateDeviceCallback callback, CommandResponse resp);

        /// <summary>
        /// Reports a device name, whether enumeration succeeded, and a reason that is empty on
        /// success.
        /// </summary>
        public delegate void EnumerateDeviceCallback(string deviceName, bool bSuccess, string reason);

        /// <summary>
        /// Runs the download of every device's tag file on one background thread, so the caller
        /// returns at once.
        /// </summary>
        public void DownloadAllDevices(Dispatcher dispatcher, DownloadAllDevsCallback callback, string addr, int port)
        {
            VerifyComm();

            DownloadAllDevsData parameter;
            parameter.Dispatcher = dispatcher;
            parameter.Callback = callback;
            parameter.Address = addr;
            parameter.Port = port;

            Thread thread = new Thread(DoDownloadAllDevs);
            thread.IsBackground = true;
            thread.Start(parameter);
        }

        /// <summary>
        /// Devices are handled one after another on this worker thread. Each EnumerateDevice call
        /// uses downloadOnly true and createTagList false, so enumerable devices fetch their
        /// existing tag file rather than asking the run time to enumerate again.
        /// </summary>
        private void DoDownloadAllDevs(object parameter)
        {
            DownloadAllDevsData data = (DownloadAllDevsData)parameter;
            foreach (System.Collections.Generic.KeyValuePair<string, DevInst> item in _mConfig.GlobalDevs)
            {
                // Download the new device details from the runtime
                EnumerateDevice(item.Value, data.Dispatcher, false, true);
            }

            if (null != data.Callback)
            {
                // The callback is queued at the same Background priority after the finish
                // operations posted for each downloaded device, so those finishes run before it.
                data.Dispatcher.BeginInvoke(DispatcherPriority.Background, data.Callback, data.Address, data.Port);
            }
        }

        /// <summary>
        /// Starts a separate enumeration thread for each enumerable device. Non-enumerable devices
        /// are loaded on the calling thread.
        /// </summary>
        public void EnumerateAllDevices(Dispatcher dispatcher)
        {
            foreach (System.Collections.Generic.KeyValuePair<string, DevInst> item in _mConfig.GlobalDevs)
            {
                EnumerateDevice(item.Value, dispatcher, false);
            }
        }

        public void EnumerateDevice(DevInst dev, Dispatcher dispatcher, bool createTagList)
        {
            EnumerateDevice(dev, dispatcher, createTagList, null, false);
        }

        public void EnumerateDevice(DevInst dev, Dispatcher dispatcher, bool createTagList, bool downloadOnly)
        {
            EnumerateDevice(dev, dispatcher, createTagList, null, downloadOnly);
        }

        public void EnumerateDevice(DevInst dev, Dispatcher dispatcher, bool createTagList, EnumerateDeviceCallback enumCallback)
        {
            EnumerateDevice(dev, dispatcher, createTagList, enumCallback, false);
        }

        /// <summary>
        /// Main enumeration path. Devices that cannot enumerate tags are loaded locally.
        /// downloadOnly fetches an existing tag file synchronously on the calling thread. Otherwise
        /// a background thread asks the run time to enumerate, then downloads the resulting file.
        /// </summary>
        public void EnumerateDevice(DevInst dev, Dispatcher dispatcher, bool createTagList, EnumerateDeviceCallback enumCallback, bool downloadOnly)
        {
            VerifyComm();

            // Non-enumerable devices never reach the run time for tags. Their schema is built from
            // the device itself, and the callback reports success.
            if (!dev.CanEnumTags)
            {
                LoadNonEnumDev(dev, createTagList, dispatcher, enumCallback);
                return;
            }

            DeviceEnumData parameter;
            parameter.DeviceName = dev.ConfiguredName;
            parameter.Dispatcher = dispatcher;
            parameter.CreateTagList = createTagList;
            parameter.Callback = enumCallback;

            if (downloadOnly)
            {
                DownloadDevFileOnly(parameter);
            }
            else
            {
                Thread thread = new Thread(DoEnumDev);
                thread.IsBackground = true;
                thread.Start(parameter);
            }
        }

        /// <summary>
        /// Rebuilds the tag list of a non-enumerable device from its own data and reports success
        /// even when no schema comes back, then starts a background communication status check.
        /// </summary>
        private void LoadNonEnumDev(DevInst dev, bool createTagList, Dispatcher dispatcher, EnumerateDeviceCallback callback)
        {
            _mConfig.RemoveTagList(dev.ConfiguredName);
            UIDevSchema schema = dev.GetSchema(dev.ConfiguredName);
            if (null != schema)
            {
                schema.LoadFromDevice(_mConfig, dev);
                _mConfig.AddTagList(schema);
            }

            if (null != callback)
            {
                callback(dev.ConfiguredName, true, "");
            }

            CheckDeviceCommStatus(dev);
        }

        /// <summary>
        /// Runs on a worker thread, so it can use the blocking SendCommand. Every outcome is posted
        /// back to the dispatcher, where config and UI device objects are changed.
        /// </summary>
        private void DoEnumDev(object parameter)
        {
            DeviceEnumData data = (DeviceEnumData)parameter;
            //create the command
            EnumCommand enumComm = new EnumCommand(EnumCommand.Type.Tags, data.DeviceName, null);

            //send the command
            CommandResponse resp = _mCommClient.SendCommand(enumComm);
            // The run time answers a successful enumeration with a FileCreatedResponse naming the
            // file to download. Any other response is treated as a failed enumeration.
            FileCreatedResponse fileResp = resp as FileCreatedResponse;

            if (null != fileResp)
            {
                DownloadFileHandler dlFileHandler = new DownloadFileHandler(_mCommClient);

                XmlDocument doc = null;
                // Any exception during the download is turned into a null document, which takes
                // the hardware mismatch path below.
                try
                {
                    doc = dlFileHandler.DownloadXmlFile(fileResp.FileDetails);
                }
                catch (Exception)
                {
                    doc = null;
                }
                if (null != doc)
                {
                    data.Dispatcher.BeginInvoke(DispatcherPriority.Background, new FinishDeviceEnumeration(FinishDevEnum), data.DeviceName, doc, data.CreateTagList, data.Callback);
                }
                else
                {
                    // Download failure marks both the config device and its UI device as
                    // mismatched, clears the UI device's update-in-progress flag, and reports
                    // failure to the callback, all on the dispatcher.
                    data.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        // There was an error getting the device tag list, probably because of a HW mismatch
                        DevInst dev;
                        if (_mConfig.GlobalDevs.TryGetValue(data.DeviceName, out dev))
                        {
                            dev.SetHWMismatch(true);
                            DevInst uiDevice = _mConfig.ResolveUIDevicePath(dev.Path) as DevInst;
                            if (null != uiDevice)
                            {
                                uiDevice.bDeviceUpdateInProgress = false;
                                uiDevice.SetHWMismatch(true);
                            }
                        }

                        if (null != data.Callback)
                        {
                            data.Callback(data.DeviceName, false, "Device tag list download failed.");
                        }
                    }));
                }
            }
            else
            {
                // FailedDevEnum receives the whole response, so it can inspect the failure reason
                // and pass it on to the callback.
                data.Dispatcher.BeginInvoke(DispatcherPriority.Background, new FailedDeviceEnumeration(FailedDevEnum), data.DeviceName, data.Callback, resp);
            }
        }

        /// <summary>
        /// Fetches a previously created tag file without sending an enumeration command, then hands
        /// the document or null to DownloadDevCallback on the same thread.
        /// </summary>
        private void DownloadDevFileOnly(object parameter)
        {
            DeviceEnumData enumData = (DeviceEnumData)parameter;

            // The file name is built from the device name with each backslash replaced by an
            // underscore. Example: device "A\B" gives "EnumTagsA_B.xml". FailedDevEnum builds the
            // same name to delete it.
            string fileName = "EnumTags" + enumData.DeviceName.Replace(@"\", "_") + ".xml";
            DownloadFileHandler dlFileHandler = new DownloadFileHandler(_mCommClient);

            FileDetails fileDetails = new FileDetails(fileName, DateTime.MinValue, 0);

            XmlDocument doc = null;
            try
            {
                doc = dlFileHandler.DownloadXmlFile(fileDetails);
            }
            catch (Exception)
            {
                doc = null;
            }

            DownloadDevCallback(doc, parameter);
        }

        /// <summary>
        /// On a null document it flags the config and UI devices as mismatched directly on the
        /// current thread and does not invoke the caller's callback. On success it posts
        /// FinishDevEnum to the dispatcher.
        /// </summary>
        private void DownloadDevCallback(XmlDocument doc, object context)
        {
            DeviceEnumData enumData = (DeviceEnumData)context;

            DevInst dev;
            _mConfig.GlobalDevs.TryGetValue(enumData.DeviceName, out dev);

            if (null == doc)
            {
                // There was an error getting the device tag list, probably because of a HW mismatch
                if (null != dev)
                {
                    dev.SetHWMismatch(true);
                    DevInst uiDevice = _mConfig.ResolveUIDevicePath(dev.Path) as DevInst;
                    if (null != uiDevice)
                    {
                        uiDevice.SetHWMismatch(true);
                    }
                }

            }
            else
            {
                enumData.Dispatcher.BeginInvoke(DispatcherPriority.Background, new FinishDeviceEnumeration(FinishDevEnum), enumData.DeviceName, doc, enumData.CreateTagList, enumData.Callback);
            }
            // Whatever the download result, a known device also gets a background communication
            // status check.
            if (dev != null)
                CheckDeviceCommStatus(dev);
        }

        /// <summary>
        /// Runs on the dispatcher after the run time refused an enumeration. It flags the device
        /// and its UI device as mismatched, drops any tag list for it, deletes the run time's tag
        /// file and reports the failure reason to the callback.
        /// </summary>
        private void FailedDevEnum(string devName, EnumerateDeviceCallback callback, CommandResponse resp)
        {
            // This lookup goes through ResolvePath, while the UI device is found by the config
            // device's DevicePath.
            DevInst configDev = _mConfig.ResolvePath(devName) as DevInst;
            if (null != configDev)
            {
                configDev.SetHWMismatch(true);
                DevInst uiDevice = _mConfig.ResolveUIDevicePath(configDev.DevicePath) as DevInst;
                if (null != uiDevice)
                {
                    // This text in the failure reason is taken to mean the device has no program
                    // loaded. A missing failure reason is not taken as that.
                    if (!String.IsNullOrEmpty(resp.FailureReason) && resp.FailureReason.IndexOf("CLXBP Object empty enumerating") != -1)
                    {
                        uiDevice.SetNoProgramLoaded(true);
                    }
                    uiDevice.bDeviceUpdateInProgress = false;
                    uiDevice.SetHWMismatch(true);
                }

                // The tag list is removed only when one exists under this name.
                if (_mConfig.TagLists.Contains(devName))
                {
                    _mConfig.RemoveTagList(devName);
                }
            }

            // Send the delete command to delete the file
            DeleteFileCommand comm = new DeleteFileCommand("EnumTags" + devName.Replace(@"\", "_") + ".xml");
            // Sent with no context, no completion callback and no dispatcher, so nothing here
            // waits for the delete to finish or learns whether it did.
            _mCommClient.SendCommandAsync(comm, null, null, null);

            if (null != callback)
            {
                callback(devName, false, resp.FailureReason);
            }
        }

        /// <summary>
        /// Dispatcher side of a successful enumeration. It clears the UI device's in-progress and
        /// no-program flags, then either rebuilds or reloads the tag list from the document, and
        /// reports success to the callback.
        /// </summary>
        private void FinishDevEnum(string devName, XmlDocument doc, bool createTagList, EnumerateDeviceCallback callback)
        {
            DevInst dev;
            if (_mConfig.GlobalDevs.TryGetValue(devName, out dev))
            {
                DevInst uiDevice = _mConfig.ResolveUIDevicePath(dev.DevicePath) as DevInst;
                if (null != uiDevice)
                {
                    uiDevice.bDeviceUpdateInProgress = false;
                    uiDevice.SetNoProgramLoaded(false);
                }

                UIDevSchema schema;
                _mConfig.TagLists.TryGetValue(devName, out schema);
                // A new schema is built when the caller asked for a fresh tag list or none exists
                // yet. Otherwise the existing schema reloads from the XML in place, which keeps
                // references to it valid.
                if (createTagList || null == schema)
                {
                    _mConfig.RemoveTagList(devName);

                    schema = dev.GetSchema(devName, _mConfig, doc);
                    if (null != schema)
                    {
                        _mConfig.AddTagList(schema);
                    }
                }
                else
                {
                    // The else branch only runs with schema non-null, because a null schema takes
                    // the rebuild branch above.
                    schema.LoadFromXML(_mConfig, dev, doc);
                }

                if (null != callback)
                {
                    callback(devName, true, "");
                }
            }
        }

        /// <summary>
        /// Queries the device's communication status on a background thread, so the caller never
        /// blocks on the run time.
        /// </summary>
        public void CheckDeviceCommStatus(DevInst dev)
        {
            VerifyComm();

            Thread thread = new Thread(DoCheckDevCommStatus);
            thread.IsBackground = true;
            thread.Start(dev.Path);
        }

        private delegate void CompleteDevCommStatus(string devicePath, GetDevCommStatusResponse resp);

        /// <summary>
        /// Blocking query on the worker thread. A response of any other type is dropped, and the
        /// device flags stay as they were.
        /// </summary>
        private void DoCheckDevCommStatus(object parameter)
        {
            string devPath = (string)parameter;

            GetDevCommStatusCommand statusComm = new GetDevCommStatusCommand(devPath);
            GetDevCommStatusResponse resp = _mCommClient.SendCommand(statusComm) as GetDevCommStatusResponse;

            if (null != resp)
            {
                // SetDevCommStatus runs on this worker thread, so the flag updates are not
                // marshalled to a dispatcher.
                SetDevCommStatus(devPath, resp);
            }
        }

        /// <summary>
        /// Updates the config device first, then the UI device at the same path when one resolves.
        /// A path with no config device changes nothing.
        /// </summary>
        private void SetDevCommStatus(string devPath, GetDevCommStatusResponse resp)
        {
            DevInst configDev = _mConfig.ResolvePath(devPath) as DevInst;
            if (null != configDev)
            {
                SetDevCommStatus(configDev, resp);

                DevInst uiDevice = _mConfig.ResolveUIDevicePath(devPath) as DevInst;
                if (null != uiDevice)
                {
                    SetDevCommStatus(uiDevice, resp);
                }
            }
        }

        /// <summary>
        /// Status 0 clears the hardware mismatch flag and status 1 sets it. Any other value leaves
        /// the flag as it is.
        /// </summary>
        private void SetDevCommStatus(DevInst dev, GetDevCommStatusResponse resp)
        {
            switch (resp.DeviceStatus)
            {
                case 0:
                    {
                        dev.SetHWMismatch(false);
                        break;
                    }
                case 1:
                    {
                        dev.SetHWMismatch(true);
                        break;
                    }
            }
        }

        /// <summary>
        /// Fetches device information on a background thread, and the result updates the device's
        /// mismatch state.
        /// </summary>
        public void GetDeviceInfo(DevInst dev)
        {
            VerifyComm();

            Thread thread = new Thread(DoGetDeviceInfo);
            thread.IsBackground = true;
            thread.Start(dev.Path);
        }

        /// <summary>
        /// Same worker pattern as the communication status check: a blocking send, then the result
        /// is applied only if the response has the expected type.
        /// </summary>
        private void DoGetDeviceInfo(object parameter)
        {
            string devPath = (string)parameter;

            GetDevInfoCommand statusComm = new GetDevInfoCommand(devPath);
            GetDevInfoResponse resp = _mCommClient.SendCommand(statusComm) as GetDevInfoResponse;

            if (null != resp)
            {
                SetDeviceInfo(devPath, resp);
            }
        }

        /// <summary>
        /// Applies device information to the config device and its UI device. Status 4098 starts a
        /// fresh communication status check and returns before either device is updated.
        /// </summary>
        private void SetDeviceInfo(string devPath, GetDevInfoResponse resp)
        {
            DevInst configDev = _mConfig.ResolvePath(devPath) as DevInst;
            if (null != configDev)
            {
                if (resp.DevStatus == 4098u)
                {
                    CheckDeviceCommStatus(configDev);
                    return;
                }

                SetDevInfo(configDev, resp);

                DevInst uiDevice = _mConfig.ResolveUIDevicePath(devPath) as DevInst;
                if (null != uiDevice)
                {
                    SetDevInfo(uiDevice, resp);
                }
            }
        }

        /// <summary>
        /// Status 0 clears the hardware mismatch flag and status 4103 sets it. Every other value
        /// leaves the device unchanged.
        /// </summary>
        private void SetDevInfo(DevInst dev, GetDevInfoResponse resp)
        {
            switch (resp.DevStatus)
            {
                case 0:
                    {
                        dev.SetHWMismatch(false);
                        break;
                    }
                case 4103:
                    {
                        dev.SetHWMismatch(true);
                        break;
                    }
            }
        }

        #endregion Device

        #endregion
    }
}
