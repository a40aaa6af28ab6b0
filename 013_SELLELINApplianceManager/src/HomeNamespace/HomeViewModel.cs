/*
 * Drives the Home screen: it wraps the model's appliance list in SimpleAppVM items, validates the
 * host text the user types, and adds, removes or scans for appliances. AddAppliance resolves the
 * host to one or more addresses and starts a connection per address. Each connection's
 * continuation runs on the caller's synchronization context. Those continuations share a countdown
 * and a success flag under a lock, so the last one to finish settles AddingAppliance,
 * HadConnectError and ConnectError. Scan opens a modal overlay around one subnet scanner view
 * model that lives as long as this object.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using MvvmPearls.Controls;
using MvvmPearls.Metadata;
using MvvmPearls.ViewModels;
using MvvmPearls.ViewModels.Behaviors;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.ApplianceManager.SubnetScanner;
using SELLELIN.Tools;
using SELLELIN.Tools.DataStructures;
using SELLELIN.Tools.Tasking;
using SELLELIN.Tools.ValidationRules;
using SELLELIN.AppliancePluginLibrary;
using static SELLELIN.AppliancePluginLibrary.ServicesContainer;
using SELLELIN.Tools.Strings;

#endregion

namespace SELLELIN.ApplianceManager.HomeNamespace
{
    public class HomeViewModel : ViewModel<Home>
    {
        public HomeViewModel() {
            // Each SimpleAppVM made for a model appliance gets this view model as its Parent.
            WrapCollection<SimpleAppVM, IAppliance>(
                model => model.Appliances, vm => vm.Parent = this);

            // ApplianceHost is re-validated on every change; a null result from Validate means the
            // host is acceptable, as CanAddAppliance also assumes.
            var onChangeValidation = new OnChangeValidationBehavior<HomeViewModel>(
                this);
            onChangeValidation.AddRule(vm => vm.ApplianceHost,
                (string host) => HostNameValidator.Validate(host));
            ValidationBehavior = onChangeValidation;
        }

        #region Appliance Methods

        public bool CanAddAppliance {
            get {
                // Blocks a new attempt while one is still running, and requires a host that passes
                // validation.
                return !AddingAppliance &&
                    HostNameValidator.Validate(ApplianceHost) == null;
            }
        }

        [Command(Preview = "CanAddAppliance")]
        public void AddAppliance() {
            // Clears the previous attempt's error before trying again.
            HadConnectError = false;
            ConnectError = null;

            // Captured so error messages name the host that was requested, even if ApplianceHost
            // is edited while connections are pending.
            string currentTarget = ApplianceHost;

            // Get all relevant ip's for the given client.
            IEnumerable<IPAddress> ips;
            try {                
                // An IP literal becomes a single address; anything else goes through DNS, which
                // can throw for unknown names, and that case ends in the message box below.
                ips = currentTarget.IsIP() ?
                            Enumerable.Repeat(IPAddress.Parse(currentTarget), 1) :
                            Dns.GetHostAddresses(currentTarget);
            }
            catch (Exception e) {
                MessageBox.Show("Connect Error: " + e.Message, "Error");
                return;
            }

            // Nothing to connect to if no address was found
            if (!ips.Any()) {
                // An empty lookup returns without setting HadConnectError, so no error is shown.
                return;
            }

            // Set before any connection starts and cleared only by the final continuation.
            AddingAppliance = true;
            // Outstanding-connection counter, e.g. a host resolving to 3 addresses starts at 3 and
            // the third continuation to finish brings it to 0.
            int addrNum = ips.Count();
            bool anySuccessful = false;

            foreach (IPAddress ip in ips) {
                // Each address gets its own appliance; only those whose connect succeeds reach the
                // model, the rest are dropped.
                IAppliance app = Model.CreateAppliance(ip);
                // FromCurrentSynchronizationContext throws when the calling thread has no
                // synchronization context, so this must run on such a thread (normally the UI
                // thread), where model and property updates then happen.
                app.Connect.Start().ContinueWith(task =>
                {
                    bool successful = false;
                    // Result is read only after the cancel and fault checks, since reading it on a
                    // faulted or cancelled task would throw.
                    if (!task.IsCanceled && !task.IsFaulted && task.Result.Successful) {
                        successful = true;
                        Model.AddAppliance(app);
                    }

                    lock (m_addAppLock) {
                        addrNum--;
                        anySuccessful |= successful;
                        // Only the last continuation to finish sets the error state and clears
                        // AddingAppliance. An error is reported only when no address connected,
                        // and its message comes from the last task to finish.
                        if (addrNum <= 0) {
                            if (!anySuccessful) {
                                HadConnectError = true;
                                if (task.IsCanceled) {
                                    ConnectError = "Connect cancelled";
                                }
                                else if (task.IsFaulted) {
                                    ConnectError = string.Format(
                                        "Failed to connect to {0}. {1}",
                                        currentTarget, task.Exception.FlattenAndGenerateMessage(" "));
                                }
                                else {
                                    // The connect completed but reported itself unsuccessful, so
                                    // its Detail explains why.
                                    ConnectError = string.Format(
                                        "Failed to connect to {0}. {1}",
                                        currentTarget, task.Result.Detail);
                                }
                            }

                            AddingAppliance = false;
                        }

                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Guards addrNum and anySuccessful, the locals captured by every continuation of a call.
        /// </summary>
        object m_addAppLock = new object();

        #region AddingAppliance

        /// <summary>
        ///     AddingAppliance defines the backing field
        ///     for the bindable property. As well as defines the PropertyChangedEventArgs for it.
        /// </summary>
        public bool AddingAppliance {
            get { return m_addApp; }
            // Only AddAppliance changes this; the equality check avoids raising a notification
            // when nothing changed.
            private set {
                if (m_addApp != value) {
                    m_addApp = value;
                    RaisePropertyChanged(_addAppArgs);
                }
            }
        }
        /// <summary>
        /// Built once per type and reused for every notification of this property.
        /// </summary>
        private static readonly System.ComponentModel.PropertyChangedEventArgs _addAppArgs = ObservableHelper.CreateArgs<HomeViewModel>(x => x.AddingAppliance);
        private bool m_addApp;

        #endregion

        #region HadConnectError

        /// <summary>
        ///     HadConnectError defines the backing field
        ///     for the bindable property. As well as defines the PropertyChangedEventArgs for it.
        /// </summary>
        public bool HadConnectError {
            get { return m_hadConnectErr; }
            set {
                if (m_hadConnectErr != value) {
                    m_hadConnectErr = value;
                    RaisePropertyChanged(_hadConnectErrArgs);
                }
            }
        }
        private static readonly System.ComponentModel.PropertyChangedEventArgs _hadConnectErrArgs = ObservableHelper.CreateArgs<HomeViewModel>(x => x.HadConnectError);
        private bool m_hadConnectErr;

        #endregion

        #region ConnectError

        /// <summary>
        ///     ConnectError defines the backing field
        ///     for the bindable property. As well as defines the PropertyChangedEventArgs for it.
        /// </summary>
        public string ConnectError {
            get { return m_connectErr; }
            set {
                if (m_connectErr != value) {
                    m_connectErr = value;
                    RaisePropertyChanged(_connectErrArgs);
                }
            }
        }
        private static readonly System.ComponentModel.PropertyChangedEventArgs _connectErrArgs = ObservableHelper.CreateArgs<HomeViewModel>(x => x.ConnectError);
        private string m_connectErr;

        #endregion

        #region ApplianceHost

        /// <summary>
        ///     ApplianceHost defines the backing field
        ///     for the bindable property. As well as defines the PropertyChangedEventArgs for it.
        /// </summary>
        public string ApplianceHost {
            get { return m_appHost; }
            set {
                if (m_appHost != value) {
                    m_appHost = value;
                    RaisePropertyChanged(_appHostArgs);
                }
            }
        }
        private static readonly System.ComponentModel.PropertyChangedEventArgs _appHostArgs = ObservableHelper.CreateArgs<HomeViewModel>(x => x.ApplianceHost);
        private string m_appHost;

        #endregion


        public bool CanRemoveAppliances {
            // False when no model is attached yet, as well as when the list is empty.
            get { return Model != null && Model.Appliances.Any(); }
        }

        [Command(Preview = "CanRemoveAppliances")]
        public void RemoveAppliances() {
            Model.ClearApplianceList();
        }

        [Command]
        public void Scan() {
            // The same scanner view model is reused for every opening, so its state carries over
            // between scans.
            var details = new OverlayDetails(new SubnetScannerView()) {
                ViewModel = m_subnetScanner
            };

            IOverlay overlay = ModalOverlays.Create(details);
            overlay.AllowResize = false;
            ModalOverlays.Show(overlay);
        }

        SubnetScannerViewModel m_subnetScanner = new SubnetScannerViewModel();

        [Command]
        public void RemoveAppliance(SimpleAppVM app) {
            // Removes the wrapped model appliance; a null app throws NullReferenceException here.
            Model.RemoveAppliance(app.Model);
        }

        #endregion
    }
}
