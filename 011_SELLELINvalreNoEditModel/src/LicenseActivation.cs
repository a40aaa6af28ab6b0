/*
 * Holds the license state of the connected appliance as boolean flags and answers licensing
 * questions for the editor. A refresh (GetLicenseInfo or GetLicenseInfoImmediate) sends a
 * GetLicenseInfoCommand through the appliance's comm client. GetLicenseInfoFinished then resets
 * every flag, sets each one whose option key carries the value "license installed", applies
 * product-code defaults, hands the raw LicenseInfo to the update callback and raises change
 * notifications for the four bindable adapter-group properties. The query methods read those flags
 * and can report a missing license through the injected message-box delegate. The Validate methods
 * turn a missing transaction license into a ValidationException, and CurAppliance must be set
 * before a refresh because it supplies the comm client.
 */
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using System.Windows;
using System.ComponentModel;
using System.Windows.Threading;

namespace SELLELIN.valreNo.EditModel
{
    /// <summary>
    /// Implements INotifyPropertyChanged so bound controls can refresh the adapter-group properties
    /// whenever the flags are reset or reloaded.
    /// </summary>
    public class LicenseActivation : INotifyPropertyChanged
    {
        /// <summary>
        /// Supplied by the owner so this class can report missing licenses without touching UI
        /// types itself; the Is*Licensed methods ignore the MessageBoxResult it returns.
        /// </summary>
        public delegate MessageBoxResult ShowMessageBoxDelegate(string message, string caption);
        private ShowMessageBoxDelegate ShowMessageBox;

        /// <summary>
        /// Invoked only after a successful refresh, with the LicenseInfo taken from the response,
        /// once every flag has been set.
        /// </summary>
        public delegate void LicenseUpdateCallbackDelegate(LicenseInfo licenseInfo);
        private LicenseUpdateCallbackDelegate LicenseUpdateCallback;

        // for retrieving / update license info
        private ICommClient commClient;
        /// <summary>
        /// Backing field for CurAppliance; a refresh goes ahead only when it is non-null and
        /// reports IsConnected.
        /// </summary>
        private Appliance appliance; 
        public Appliance CurAppliance
        {
            get
            {
                return appliance;
            }
            // Assigning an appliance also replaces commClient with that appliance's Comm, so later
            // refreshes talk to the new appliance. The flags still describe the previous appliance
            // until the next refresh completes.
            set
            {
                appliance = value;
                commClient = appliance.Comm;
            }
        }

        // license valid for adding/editing?
        private bool licenseValid = false;

        #region Adapter Licensing
        /// <summary>
        /// Adapter flags. Each stays false until a refresh finds its option key with the value
        /// "license installed", and ClearLicenseInfo resets all of them at the start of every
        /// refresh result.
        /// </summary>
        private bool mssqlLicensed = false;
        private bool oracleLicensed = false;
        private bool mysqlLicensed = false;
        private bool postgresqlLicensed = false;
        private bool idb2Licensed = false;
        private bool zdb2Licensed = false;
        private bool db2Licensed = false;
        private bool couchdbLicensed = false;
        private bool mongodbLicensed = false;
        private bool jmsWASLicensed = false;
        private bool jmsOWLLicensed = false;
        private bool jmsAMQLicensed = false;
        private bool jmsXMSLicensed = false;
        private bool jmsJBossLicensed = false;
        private bool jmsJBossRH4_3_0_GA_CP02Licensed = false;
        private bool jmsJBossRH4_3_0_GA_CP04Licensed = false;
        private bool jmsJBossRH4_3_0_GA_CP08Licensed = false;
        private bool jmsJBossRH5_0_0_GALicensed = false;
        private bool jmsJBossRH5_1_0_GALicensed = false;
        private bool jmsGF3_1_1Licensed = false;
        private bool wmqLicensed = false;
        private bool mqttLicensed = false;
        private bool msmqLicensed = false;
        private bool tcpLicensed = false;
        private bool wsLicensed = false;
        private bool wsClientLicensed = false;
        private bool restWSsLicensed = false;
        private bool restWSClientLicensed = false;
        private bool restClientLicensed = false;
        private bool smtpLicensed = false;
        private bool ftpLicensed = false;
        private bool accessLicensed = false;
        #endregion

        #region Automation Client Licensing (PLC's)
        /// <summary>
        /// Automation client flags, read by the parameterless Is* methods further down;
        /// controlLogixLicensed can also be switched on by LoadDefaultProductLicenses.
        /// </summary>
        private bool controlLogixRackLicensed = false;
        private bool ethernetIPLicensed = false;
        private bool controlLogixLicensed = false;
        private bool modbusTCPLicensed = false;
        private bool modbusSerialLicensed = false;
        private bool siemensS7Licensed = false;
        private bool siemensS7EnhLicensed = false;
        private bool geTcpLicensed = false;
        #endregion

        #region Transaction Licensing
        /// <summary>
        /// Transaction flags that decide whether the Validate methods throw for a given
        /// trigger/endpoint pairing.
        /// </summary>
        private bool AutomationToAutomationLicensed = false;
        private bool AutomationToAppLicensed = false;
        private bool AutomationToDatabaseLicensed = false;
        private bool AppToAppLicensed = false;
        private bool AppToDatabaseLicensed = false;
        #endregion

        #region Triggers
        /// <summary>
        /// These two flags drive MaxTriggers. No flag exists for a first group; the "TriggerGroup1"
        /// key only matters to the default check in LoadDefaultProductLicenses.
        /// </summary>
        private bool TriggerGroup2Licensed = false;
        private bool TriggerGroup3Licensed = false;
        #endregion

        /// <summary>
        /// Stored by each refresh call before the connection check and read later by
        /// LoadDefaultProductLicenses; it stays 0 until the first refresh call, and 0 gets no
        /// defaults.
        /// </summary>
        private uint productCode;
        /// <summary>
        /// Starts with every adapter, client, transaction and trigger flag false. The
        /// property-change notifications raised here reach no one, because no handler can be
        /// attached yet.
        /// </summary>
        public LicenseActivation(ShowMessageBoxDelegate ShowMessageBox, LicenseUpdateCallbackDelegate LicenseUpdateCallback)
        {
            this.ShowMessageBox = ShowMessageBox;
            this.LicenseUpdateCallback = LicenseUpdateCallback;
            ClearLicenseInfo();
        }

        // from INotifyPropertyChanged, for binding SQLDBAdapterLicensed, BiDirectionalAdapterLicensed, FunctionCallAdapterLicensed, etc
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copes with no subscribers: the event is raised only when at least one handler is
        /// attached.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// clear all licensing
        /// </summary>
        public void ClearLicenseInfo()
        {
            // Sets every flag back to false so no result from an earlier refresh or appliance can
            // leak into the next one.
            oracleLicensed = false;
            jmsWASLicensed = false;
            jmsOWLLicensed = false;
            jmsAMQLicensed = false;
            jmsXMSLicensed = false;
            jmsJBossLicensed = false;
            jmsJBossRH4_3_0_GA_CP02Licensed = false;
            jmsJBossRH4_3_0_GA_CP04Licensed = false;
            jmsJBossRH4_3_0_GA_CP08Licensed = false;
            jmsJBossRH5_0_0_GALicensed = false;
            jmsJBossRH5_1_0_GALicensed = false;
            jmsGF3_1_1Licensed = false;
            wmqLicensed = false;
            mqttLicensed = false;
            msmqLicensed = false;
            tcpLicensed = false;
            wsLicensed = false;
            wsClientLicensed = false;
            restWSsLicensed = false;
            restWSClientLicensed = false;
            restClientLicensed = false;
            smtpLicensed = false;
            ftpLicensed = false;
            mssqlLicensed = false;
            mysqlLicensed = false;
            postgresqlLicensed = false;
            idb2Licensed = false;
            zdb2Licensed = false;
            db2Licensed = false;
            couchdbLicensed = false;
            mongodbLicensed = false;
            accessLicensed = false;
            controlLogixRackLicensed = false;
            ethernetIPLicensed = false;
            controlLogixLicensed = false;
            modbusTCPLicensed = false;
            modbusSerialLicensed = false;
            siemensS7Licensed = false;
            siemensS7EnhLicensed = false;
            geTcpLicensed = false;
            AutomationToAutomationLicensed = false;
            AutomationToAppLicensed = false;
            AutomationToDatabaseLicensed = false;
            AppToAppLicensed = false;
            AppToDatabaseLicensed = false;
            licenseValid = true;
            TriggerGroup2Licensed = false;
            TriggerGroup3Licensed = false;

            // Raised so bound controls re-read the four aggregate properties; the strings must
            // match those property names exactly. MaxTriggers and the Is* methods get no
            // notification, so callers must query them again themselves.
            OnPropertyChanged("SQLDBAdapterLicensed");
            OnPropertyChanged("BiDirectionalAdapterLicensed");
            OnPropertyChanged("FunctionCallAdapterLicensed");
            OnPropertyChanged("GetDataAdapterLicensed");
        }

        /// <summary>
        /// Synchronous refresh: it blocks on SendCommand and then runs the same
        /// GetLicenseInfoFinished path as the asynchronous version. When there is no connected
        /// appliance or comm client, only productCode changes and the current flags are left as
        /// they were.
        /// </summary>
        public void GetLicenseInfoImmediate(uint productCode)
        {
            this.productCode = productCode;
            // All three checks are needed: commClient comes only from the CurAppliance setter, so
            // it is null until an appliance has been assigned.
            if (appliance != null && appliance.IsConnected && commClient != null)
            {
                GetLicenseInfoCommand command = new GetLicenseInfoCommand();
                CommandResponse resp = commClient.SendCommand(command);

                // Passes null as the context object; GetLicenseInfoFinished never reads it.
                GetLicenseInfoFinished(resp, null);
            }
        }

        /// <summary>
        /// Get license information and call callback once done
        /// </summary>
        public void GetLicenseInfo(uint productCode, Dispatcher dispatcher)
        {
            // Records productCode first so the defaults step later uses the code from this call,
            // even when the response arrives after other work.
            this.productCode = productCode;
            if (appliance != null && appliance.IsConnected && commClient != null)
            {
                GetLicenseInfoCommand command = new GetLicenseInfoCommand();
                // Returns at once; GetLicenseInfoFinished is wrapped in a CommCallback and the
                // dispatcher is passed along with it, so the flags change only when the comm
                // client invokes that callback. Without a connection, nothing is sent and the
                // callback never runs.
                commClient.SendCommandAsync(command, null, new CommCallback(GetLicenseInfoFinished), dispatcher);
            }
        }

        /// <summary>
        /// called once license information has been retrieved
        /// </summary>
        private void GetLicenseInfoFinished(CommandResponse resp, object contextObj)
        {
            // Clearing comes first, so a null response, a status other than GotLicenseInfo, or a
            // response of another type leaves everything unlicensed. In those cases the update
            // callback is not invoked and only the notifications from ClearLicenseInfo fire.
            ClearLicenseInfo();

            // Needs both the expected status and a LicenseInfoResponse instance; if either fails,
            // all flags stay at false.
            if (resp != null && resp.Status == CommandResponse.CommandStatus.GotLicenseInfo)
            {
                LicenseInfoResponse licenseInfoResp = resp as LicenseInfoResponse;
                if (licenseInfoResp != null)
                {
                    // Each option is checked against every known key using exact, case-sensitive
                    // string equality, and its value must be exactly "license installed". Unknown
                    // keys are ignored. For example, options {"Modbus TCP": "license installed",
                    // "Oracle": "expired"} set only modbusTCPLicensed; the Oracle flag stays false
                    // because its value differs.
                    foreach (var kvp in licenseInfoResp.LicenseInfo.Options)
                    {
                        if (kvp.Key == "MSSQL" && kvp.Value == "license installed")
                        {
                            mssqlLicensed = true;
                        }

                        if (kvp.Key == "Oracle" && kvp.Value == "license installed")
                        {
                            oracleLicensed = true;
                        }
                        if (kvp.Key == "MySQL" && kvp.Value == "license installed")
                        {
                            mysqlLicensed = true;
                        }
                        if (kvp.Key == "PostgreSql" && kvp.Value == "license installed")
                        {
                            postgresqlLicensed = true;
                        }
                        if (kvp.Key == "iDB2" && kvp.Value == "license installed")
                        {
                            idb2Licensed = true;
                        }
                        if (kvp.Key == "zDB2" && kvp.Value == "license installed")
                        {
                            zdb2Licensed = true;
                        }
                        if (kvp.Key == "DB2" && kvp.Value == "license installed")
                        {
                            db2Licensed = true;
                        }

                        // Eight of the keys in this run feed the combined IsJMSLicensed check. The
                        // OWL, AMQ and XMS keys set flags that only their own query methods read.
                        if (kvp.Key == "JMS (WAS)" && kvp.Value == "license installed")
                        {
                            jmsWASLicensed = true;
                        }
                        if (kvp.Key == "JMS (OWL)" && kvp.Value == "license installed")
                        {
                            jmsOWLLicensed = true;
                        }
                        if (kvp.Key == "JMS (AMQ)" && kvp.Value == "license installed")
                        {
                            jmsAMQLicensed = true;
                        }
                        if (kvp.Key == "JMS (XMS)" && kvp.Value == "license installed")
                        {
                            jmsXMSLicensed = true;
                        }
                        if (kvp.Key == "JMS (JBoss)" && kvp.Value == "license installed")
                        {
                            jmsJBossLicensed = true;
                        }
                        if (kvp.Key == "JMS (JBoss RH EAP 4.3.0.GA CP02)" && kvp.Value == "license installed")
                        {
                            jmsJBossRH4_3_0_GA_CP02Licensed = true;
                        }
                        if (kvp.Key == "JMS (JBoss RH EAP 4.3.0.GA CP04)" && kvp.Value == "license installed")
                        {
                            jmsJBossRH4_3_0_GA_CP04Licensed = true;
                        }
                        if (kvp.Key == "JMS (JBoss RH EAP 4.3.0.GA CP08)" && kvp.Value == "license installed")
                        {
                            jmsJBossRH4_3_0_GA_CP08Licensed = true;
                        }
                        if (kvp.Key == "JMS (JBoss RH EAP 5.0.0.GA)" && kvp.Value == "license installed")
                        {
                            jmsJBossRH5_0_0_GALicensed = true;
                        }
                        if (kvp.Key == "JMS (JBoss RH EAP 5.1.0.GA)" && kvp.Value == "license installed")
                        {
                            jmsJBossRH5_1_0_GALicensed = true;
                        }
                        if (kvp.Key == "JMS (GF 3.1.1)" && kvp.Value == "license installed")
                        {
                            jmsGF3_1_1Licensed = true;
                        }

                        // Keys for messaging, socket, web-service and REST adapters. The four
                        // client-style keys and TCP/IP together decide GetDataAdapterLicensed and
                        // BiDirectionalAdapterLicensed.
                        if (kvp.Key == "WMQ" && kvp.Value == "license installed")
                        {
                            wmqLicensed = true;
                        }
                        if (kvp.Key == "MQTT" && kvp.Value == "license installed")
                        {
                            mqttLicensed = true;
                        }
                        if (kvp.Key == "MSMQ" && kvp.Value == "license installed")
                        {
                            msmqLicensed = true;
                        }
                        if (kvp.Key == "TCP/IP" && kvp.Value == "license installed")
                        {
                            tcpLicensed = true;
                        }
                        if (kvp.Key == "WebServices" && kvp.Value == "license installed")
                        {
                            wsLicensed = true;
                        }
                        if (kvp.Key == "WebServiceClient" && kvp.Value == "license installed")
                        {
                            wsClientLicensed = true;
                        }
                        if (kvp.Key == "RESTWebService" && kvp.Value == "license installed")
                        {
                            restWSsLicensed = true;
                        }
                        if (kvp.Key == "RESTWebServiceClient" && kvp.Value == "license installed")
                        {
                            restWSClientLicensed = true;
                        }
                        if (kvp.Key == "RESTClient" && kvp.Value == "license installed")
                        {
                            restClientLicensed = true;
                        }

                        // The "Access/Excel" key counts toward SQLDBAdapterLicensed but not toward
                        // FunctionCallAdapterLicensed.
                        if (kvp.Key == "Email" && kvp.Value == "license installed")
                        {
                            smtpLicensed = true;
                        }
                        if (kvp.Key == "Ftp" && kvp.Value == "license installed")
                        {
                            ftpLicensed = true;
                        }
                        if (kvp.Key == "Access/Excel" && kvp.Value == "license installed")
                        {
                            accessLicensed = true;
                        }

                        // Automation client keys; the "ControlLogix" key here is also what
                        // LoadDefaultProductLicenses looks for when deciding whether to grant that
                        // flag by default.
                        if (kvp.Key == "Control Logix Rack" && kvp.Value == "license installed")
                        {
                            controlLogixRackLicensed = true;
                        }
                        if (kvp.Key == "Ethernet IP" && kvp.Value == "license installed")
                        {
                            ethernetIPLicensed = true;
                        }
                        if (kvp.Key == "ControlLogix" && kvp.Value == "license installed")
                        {
                            controlLogixLicensed = true;
                        }
                        if (kvp.Key == "Modbus TCP" && kvp.Value == "license installed")
                        {
                            modbusTCPLicensed = true;
                        }
                        if (kvp.Key == "Modbus Serial" && kvp.Value == "license installed")
                        {
                            modbusSerialLicensed = true;
                        }
                        if (kvp.Key == "Siemens S7" && kvp.Value == "license installed")
                        {
                            siemensS7Licensed = true;
                        }
                        if (kvp.Key == "Siemens S7 Enhanced" && kvp.Value == "license installed")
                        {
                            siemensS7EnhLicensed = true;
                        }
                        if (kvp.Key == "GE TCP" && kvp.Value == "license installed")
                        {
                            geTcpLicensed = true;
                        }

                        // Transaction keys; the Validate methods read the flags set here.
                        if (kvp.Key == "Automation/Automation transaction" && kvp.Value == "license installed")
                        {
                            AutomationToAutomationLicensed = true;
                        }
                        if (kvp.Key == "Automation/Application transaction" && kvp.Value == "license installed")
                        {
                            AutomationToAppLicensed = true;
                        }
                        if (kvp.Key == "Automation/Database transaction" && kvp.Value == "license installed")
                        {
                            AutomationToDatabaseLicensed = true;
                        }
                        if (kvp.Key == "Application/Application transaction" && kvp.Value == "license installed")
                        {
                            AppToAppLicensed = true;
                        }
                        if (kvp.Key == "Application/Database transaction" && kvp.Value == "license installed")
                        {
                            AppToDatabaseLicensed = true;
                        }

                        // Only the second and third trigger-group keys set flags here; when none
                        // of the three group keys is present at all, the defaults step may still
                        // grant group 3.
                        if (kvp.Key == "TriggerGroup2" && kvp.Value == "license installed")
                        {
                            TriggerGroup2Licensed = true;
                        }
                        if (kvp.Key == "TriggerGroup3" && kvp.Value == "license installed")
                        {
                            TriggerGroup3Licensed = true;
                        }

                        if (kvp.Key == "CouchDB" && kvp.Value == "license installed")
                        {
                            couchdbLicensed = true;
                        }

                        if (kvp.Key == "MongoDB" && kvp.Value == "license installed")
                        {
                            mongodbLicensed = true;
                        }
                    }

                    // Runs after the loop, so defaults can only switch flags on and never override
                    // a key that was found.
                    LoadDefaultProductLicenses(licenseInfoResp.LicenseInfo);
                    // Called after defaults so any flag the callback reads through this object
                    // already holds its final value for this refresh.
                    LicenseUpdateCallback(licenseInfoResp.LicenseInfo);

                    // Raised a second time because the notifications from ClearLicenseInfo fired
                    // before the new flags were loaded.
                    OnPropertyChanged("SQLDBAdapterLicensed");
                    OnPropertyChanged("BiDirectionalAdapterLicensed");
                    OnPropertyChanged("FunctionCallAdapterLicensed");
                    OnPropertyChanged("GetDataAdapterLicensed");
                }
            }
        }

        /// <summary>
        /// product licenses were added later and to keep backwards compatibility set 
        /// the default licenses.
        /// It'll also prevent users from seeing confusing license errors.
        /// </summary>
        public void LoadDefaultProductLicenses(LicenseInfo licenseInfo)
        {
            // Defaults apply only for the six product codes listed; any other value, including the
            // initial 0, leaves the flags exactly as the option loop set them.
            if (productCode == 116u ||
                productCode == 110u ||
                productCode == 100u ||
                productCode == 101u ||
                productCode == 99u ||
                productCode == 95u)
            {
                // Tests whether the keys are present, not what they hold. With neither key
                // present, the flag is granted. If "ControlLogix" is present with any value other
                // than "license installed", the flag stays false. If "NoControlLogix" is present,
                // the flag is never granted by default.
                if (!licenseInfo.Options.ContainsKey("ControlLogix") && !licenseInfo.Options.ContainsKey("NoControlLogix"))
                {
                    controlLogixLicensed = true;
                }

                // Trigger group 3 is granted only when none of the three group keys appears. For
                // example, options that contain just "TriggerGroup2" with "license installed" get
                // group 2 and MaxTriggers returns 16, while options with no group keys get group
                // 3.
                if (!licenseInfo.Options.ContainsKey("TriggerGroup1")
                    && !licenseInfo.Options.ContainsKey("TriggerGroup2")
                    && !licenseInfo.Options.ContainsKey("TriggerGroup3"))
                {
                    TriggerGroup3Licensed = true;
                }
            }
        }

        /// <summary>
        /// Reports the licenseValid field as it stands; no other shown member reads it.
        /// </summary>
        public bool IsLicenseValid()
        {
            return licenseValid;
        }

        /// <summary>
        /// Every database and application adapter query follows this pattern: it returns the flag,
        /// and shows an error through ShowMessageBox only when the flag is false and bShowMsg is
        /// true. The aggregate properties always pass false so that they stay silent.
        /// </summary>
        public bool IsMSSQLLicensed(bool bShowMsg)
        {
            if (mssqlLicensed)
                return true;

            if (bShowMsg)
                ShowMessageBox("MSSQL is not licensed on the connected appliance.\nGo to the Appliance\\Administration\\License Management page to update appliance licenses.", "Error");
            
            return false;
        }

        public bool IsOracleLicensed(bool bShowMsg)
        {
            if (oracleLicensed)
                return true;

            if (bShowMsg)
                ShowMessageBox("Oracle is not licensed on the connected appliance.\nGo to the Appliance\\Administration\\License Management page to update appliance licenses.", "Error");

            return false;
        }

        public bool IsMySQLLicensed(bool bShowMsg)
        {
            if (mysqlLicensed)
                return true;

            if (bShowMsg)
                ShowMessageBox("MySQL is not licensed on the connected appliance.\nGo to the Appliance\\Administration\\License Management page to update appliance licenses.", "Error");

            return false;
        }

        public bool IsPostgreSqlLicensed(bool bShowMsg)
        {
            if (postgresqlLicensed)
                return true;

            if (bShowMsg)
                ShowMessageBox("PostgreSql is not licensed on the connected appliance.\nGo to the Appliance\\Administration\\License Management page to update appliance licenses.", "Error");

            return false;
        }

        public bool IsiDB2Licensed(bool bShowMsg)
        {
            if (idb2Licensed)
                return true;

            if (bShowMsg)
                ShowMessageBox("DB2 for IBM System i (AS/400, iSeries) is not licensed on the connected appliance.\nGo to the Appliance\\Administration\\License Management page to update appliance licenses.", "Error");

            return false;
        }

        public bool IszDB2Licensed(bool bShowMsg)
        {
            if (zdb2Licensed)
                return true;

            if (bShowMsg)
                ShowMessageBox("DB2 for IBM System z (z/OS, zSeries) is not licensed on the connected appliance.\nGo to the Appliance\\Administration\\License Management page to update appliance licenses.", "Error");

            return false;
        }

        public bool IsDB2Licensed(bool bShowMsg)
        {
            if (db2Licensed)
                return true;

            if (bShowMsg)
                ShowMessageBox("DB2 is not licensed on the connected appliance.\nGo to the Appliance\\Administration\\License Management page to update appliance licenses.", "Error");

            return false;
        }

        public bool IsCouchDBLicensed(bool bShowMsg)
        {
            if (couchdbLicensed)
                return true;

            if (bShowMsg)
                ShowMessageBox("CouchDB is not licensed on the connected appliance.\nGo to the Appliance\\Administration\\License Management page to update appliance licenses.", "Error");

            return false;
        }

        public bool IsMongoDBLicensed(bool bShowMsg)
        {
            if (mongodbLicensed)
                return true;

            if (bShowMsg)
                ShowMessageBox("MongoDB is not licensed on the connected appliance.\nGo to the Appliance\\Administration\\License Management page to update appliance licenses.", "Error");

            return false;
        }

        /// <summary>
        /// True if any one of the eight listed JMS flags is set. The OWL, AMQ and XMS variants are
        /// left out here and must be checked through their own methods.
        /// </summary>
        public bool IsJMSLicensed(bool bShowMsg)
        {
            if (jmsWASLicensed ||
                jmsJBossLicensed ||
                jmsJBossRH4_3_0_GA_CP02Licensed ||
                jmsJBossRH4_3_0_GA_CP04Licensed ||
                jmsJBossRH4_3_0_GA_CP08Licensed ||
                jmsJBossRH5_0_0_GALicensed ||
                jmsJBossRH5_1_0_GALicensed ||
                jmsGF3_1_1Licensed)
                return true;

            if (bShowMsg)
                ShowMessageBox("JMS is not licensed on the connected appliance.\nGo to the Appliance\\Administration\\License Management page to update appliance licenses.", "Error");

            return false;
        }

        /// <summary>
        /// Separate from IsJMSLicensed, so a caller that accepts this variant has to check it
        /// explicitly.
        /// </summary>
        public bool IsJMSOWLLicensed(bool bShowMsg)
        {
            if (jmsOWLLicensed)
                return true;

            if (bShowMsg)
                ShowMessageBox("JMS for Oracle WebLogic Server .NET is not licensed on the connected appliance.\nGo to the Appliance\\Administration\\License Management page to update appliance licenses.", "Error");

            return false;
        }

        public bool IsJMSAMQLicensed(bool bShowMsg)
        {
            if (jmsAMQLicensed)
                return true;

            if (bShowMsg)
                ShowMessageBox("JMS for Apache ActiveMQ .NET is not licensed on the connected appliance.\nGo to the Appliance\\Administration\\License Management page to update appliance licenses.", "Error");

            return false;
        }

        public bool IsJMSXMSLicensed(bool bShowMsg)
        {
            if (jmsXMSLicensed)
                return true;

            if (bShowMsg)
                ShowMessageBox("JMS for WebSphere Application Server .NET is not licensed on the connected appliance.\nGo to the Appliance\\Administration\\License Management page to update appliance licenses.", "Error");

            return false;
        }

        public bool IsWMQLicensed(bool bShowMsg)
        {
            if (wmqLicensed)
                return true;

            if (bShowMsg)
                ShowMessageBox("WMQ is not licensed on the connected appliance.\nGo to the Appliance\\Administration\\License Management page to update appliance licenses.", "Error");

            return false;
        }

        public bool IsMqttLicensed(bool bShowMsg)
        {
            if (mqttLicensed)
                return true;

            if (bShowMsg)
                ShowMessageBox("MQTT is not licensed on the connected appliance.\nGo to the Appliance\\Administration\\License Management page to update appliance licenses.", "Error");

            return false;
        }

        public bool IsMSMQLicensed(bool bShowMsg)
        {
            if (msmqLicensed)
                return true;

            if (bShowMsg)
                ShowMessageBox("MSMQ is not licensed on the connected appliance.\nGo to the Appliance\\Administration\\License Management page to update appliance licenses.", "Error");

            return false;
        }

        public bool IsTCPLicensed(bool bShowMsg)
        {
            if (tcpLicensed)
                return true;

            if (bShowMsg)
                ShowMessageBox("TCP/IP is not licensed on the connected appliance.\nGo to the Appliance\\Administration\\License Management page to update appliance licenses.", "Error");

            return false;
        }

        public bool IsWSLicensed(bool bShowMsg)
        {
            if (wsLicensed)
                return true;

            if (bShowMsg)
                ShowMessageBox("Web Service adapter is not licensed on the connected appliance.\nGo to the Appliance\\Administration\\License Management page to update appliance licenses.", "Error");

            return false;
        }

        public bool IsWSClientLicensed(bool bShowMsg)
        {
            if (wsClientLicensed)
                return true;

            if (bShowMsg)
                ShowMessageBox("Web Service Client adapter is not licensed on the connected appliance.\nGo to the Appliance\\Administration\\License Management page to update appliance licenses.", "Error");

            return false;
        }

        public bool IsRESTWSLicensed(bool bShowMsg)
        {
            if (restWSsLicensed)
                return true;

            if (bShowMsg)
                ShowMessageBox("REST Web Service adapter is not licensed on the connected appliance.\nGo to the Appliance\\Administration\\License Management page to update appliance licenses.", "Error");

            return false;
        }

        public bool IsRESTWSClientLicensed(bool bShowMsg)
        {
            if (restWSClientLicensed)
                return true;

            if (bShowMsg)
                ShowMessageBox("REST Web Service Client adapter is not licensed on the connected appliance.\nGo to the Appliance\\Administration\\License Management page to update appliance licenses.", "Error");

            return false;
        }

        public bool IsRESTClientLicensed(bool bShowMsg)
        {
            if (restClientLicensed)
                return true;

            if (bShowMsg)
                ShowMessageBox("REST Client adapter is not licensed on the connected appliance.\nGo to the Appliance\\Administration\\License Management page to update appliance licenses.", "Error");

            return false;
        }

        public bool IsSmtpLicensed(bool bShowMsg)
        {
            if (smtpLicensed)
                return true;

            if (bShowMsg)
                ShowMessageBox("The email adapter is not licensed on the connected appliance.\nGo to the Appliance\\Administration\\License Management page to update appliance licenses.", "Error");

            return false;
        }

        public bool IsFtpLicensed(bool bShowMsg)
        {
            if (ftpLicensed)
                return true;

            if (bShowMsg)
                ShowMessageBox("The FTP adapter is not licensed on the connected appliance.\nGo to the Appliance\\Administration\\License Management page to update appliance licenses.", "Error");

            return false;
        }

        public bool IsAccessLicensed(bool bShowMsg)
        {
            if (accessLicensed)
                return true;

            if (bShowMsg)
                ShowMessageBox("The Access/Excel adapter is not licensed on the connected appliance.\nGo to the Appliance\\Administration\\License Management page to update appliance licenses.", "Error");

            return false;
        }

        /// <summary>
        /// True when any SQL database adapter or the Access/Excel adapter is licensed. Calls pass
        /// false, so evaluating it through a binding never pops up a message.
        /// </summary>
        public bool SQLDBAdapterLicensed
        {
            get
            {
                if (IsMSSQLLicensed(false) ||
                    IsOracleLicensed(false) ||
                    IsMySQLLicensed(false) ||
                    IsPostgreSqlLicensed(false) ||
                    IsiDB2Licensed(false) ||
                    IszDB2Licensed(false) ||
                    IsDB2Licensed(false) || 
                    IsAccessLicensed(false))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Uses the same four flags as BiDirectionalAdapterLicensed, so the two properties always
        /// hold the same value.
        /// </summary>
        public bool GetDataAdapterLicensed
        {
            get
            {
                if (IsTCPLicensed(false) || IsRESTWSClientLicensed(false) || IsWSClientLicensed(false) || IsRESTClientLicensed(false))
                    return true;
                return false;
            }
        }

        public bool BiDirectionalAdapterLicensed
        {
            get
            {
                if (IsTCPLicensed(false) || IsRESTWSClientLicensed(false) || IsWSClientLicensed(false) || IsRESTClientLicensed(false))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Same database set as SQLDBAdapterLicensed but without Access/Excel, so a license for
        /// Access/Excel alone makes this property false while SQLDBAdapterLicensed is true.
        /// </summary>
        public bool FunctionCallAdapterLicensed
        {
            get
            {
                if (IsMSSQLLicensed(false) || IsOracleLicensed(false) || IsMySQLLicensed(false) || IsPostgreSqlLicensed(false) || IsiDB2Licensed(false) || IszDB2Licensed(false) || IsDB2Licensed(false))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// The automation client and transaction queries take no message flag and never show a
        /// message; callers must report a missing license themselves.
        /// </summary>
        public bool IsControlLogixRackLicensed()
        {
            if (controlLogixRackLicensed)
                return true;

            return false;
        }

        public bool IsEthernetIPLicensed()
        {
            if (ethernetIPLicensed)
                return true;

            return false;
        }

        /// <summary>
        /// Can be true either from the "ControlLogix" key or from the product-code default granted
        /// when the key is absent.
        /// </summary>
        public bool IsControlLogixLicensed()
        {
            if (controlLogixLicensed)
                return true;

            return false;
        }

        public bool IsModbusTCPLicensed()
        {
            if (modbusTCPLicensed)
                return true;

            return false;
        }

        public bool IsModbusSerialLicensed()
        {
            if (modbusSerialLicensed)
                return true;

            return false;
        }

        public bool IsSiemensS7Licensed()
        {
            if (siemensS7Licensed)
                return true;

            return false;
        }

        public bool IsSiemensS7EnhLicensed()
        {
            if (siemensS7EnhLicensed)
                return true;

            return false;
        }

        public bool IsGETcpLicensed()
        {
            if (geTcpLicensed)
                return true;

            return false;
        }

        public bool IsAutomationToAutomationLicensed()
        {
            if (AutomationToAutomationLicensed)
                return true;

            return false;
        }

        public bool IsAutomationToAppLicensed()
        {
            if (AutomationToAppLicensed)
                return true;

            return false;
        }

        public bool IsAutomationToDatabaseLicensed()
        {
            if (AutomationToDatabaseLicensed)
                return true;

            return false;
        }

        public bool IsAppToAppLicensed()
        {
            if (AppToAppLicensed)
                return true;

            return false;
        }

        public bool IsAppToDatabaseLicensed()
        {
            if (AppToDatabaseLicensed)
                return true;

            return false;
        }

        /// <summary>
        /// True when either of the two certificate queries below would be true, because it checks
        /// the union of their adapter sets.
        /// </summary>
        public bool IsCertificatesLicensed()
        {
            if (IsMSSQLLicensed(false) ||
                IsPostgreSqlLicensed(false) ||
                IsRESTClientLicensed(false) ||
                IsMqttLicensed(false))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the REST client and MQTT adapters count toward user certificates.
        /// </summary>
        public bool IsUserCertificatesLicensed()
        {
            if (IsRESTClientLicensed(false) ||
                IsMqttLicensed(false))
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Only the two listed database adapters count toward store certificates.
        /// </summary>
        public bool IsStoreCertificatesLicensed()
        {
            if (IsMSSQLLicensed(false) ||
                IsPostgreSqlLicensed(false))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Group 3 takes priority over group 2. With both flags set, the limit comes from
        /// SystemLimits.Instance.MaxTriggers. With only group 2 it is 16, and with neither it falls
        /// back to 8.
        /// </summary>
        public int MaxTriggers
        {
            get
            {
                if(TriggerGroup3Licensed)
                {
                    return SystemLimits.Instance.MaxTriggers;
                }
                else if (TriggerGroup2Licensed)
                {
                    return 16;
                }

                return 8;
            }
        }

        /// <summary>
        /// Maps the trigger's adapter type to the matching database-transaction flag and throws
        /// ValidationException when that flag is false. Any adapter type other than Automation or
        /// Application throws, even when every transaction license is present.
        /// </summary>
        public void ValidateTriggerToDatabaseTransactionLicense(Trigger trigger)
        {
            switch (trigger.GetAdapterType())
            {
                case AdapterType.Automation:
                    if (!IsAutomationToDatabaseLicensed())
                        throw new ValidationException("Automation/Database transactions are not licensed.\n");
                    break;
                case AdapterType.Application:
                    if (!IsAppToDatabaseLicensed())
                        throw new ValidationException("Application/Database transactions are not licensed.\n");
                    break;
                default:
                    throw new ValidationException("Invalid trigger type");
            }
        }

        /// <summary>
        /// Uses the same mapping as the trigger check, keyed on the endpoint's adapter type. An
        /// Automation endpoint therefore needs the Automation/Database license, and an unknown type
        /// always throws.
        /// </summary>
        public void ValidateDatabaseToEndpointTransactionLicense(Endpoint endpoint)
        {
            switch (endpoint.GetAdapterType())
            {
                case AdapterType.Automation:
                    if (!IsAutomationToDatabaseLicensed())
                        throw new ValidationException("Automation/Database transactions are not licensed.\n");
                    break;
                case AdapterType.Application:
                    if (!IsAppToDatabaseLicensed())
                        throw new ValidationException("Application/Database transactions are not licensed.\n");
                    break;
                default:
                    throw new ValidationException("Invalid endpoint type");
            }
        }

        /// <summary>
        /// Checks a 2x2 matrix of trigger type against endpoint type: Automation/Automation,
        /// Automation/Application or Application/Automation, and Application/Application. Each cell
        /// requires its own flag, and any other type on either side throws.
        /// </summary>
        public void ValidateTriggerToEndpointTransactionLicense(Trigger trigger, Endpoint endpoint)
        {
            AdapterType triggerType;
            switch (triggerType = trigger.GetAdapterType())
            {
                case AdapterType.Automation:
                    switch (endpoint.GetAdapterType())
                    {
                        case AdapterType.Automation:
                            if (!IsAutomationToAutomationLicensed())
                                throw new ValidationException("Automation/Automation transactions are not allowed.\n");
                            break;
                        case AdapterType.Application:
                            if (!IsAutomationToAppLicensed())
                                throw new ValidationException("Automation/Application transactions are not licensed.\n");
                            break;
                        default:
                            throw new ValidationException("Invalid trigger/endpoint transaction.\n");
                    }
                    break;
                case AdapterType.Application:
                    switch(endpoint.GetAdapterType())
                    {
                        // Application trigger to Automation endpoint uses the same
                        // Automation/Application flag as the reverse direction, so one license
                        // covers both directions.
                        case AdapterType.Automation:
                            if (!IsAutomationToAppLicensed())
                                throw new ValidationException("Automation/Application transactions are not licensed.\n");
                            break;
                        case AdapterType.Application:
                            if (!IsAppToAppLicensed())
                                throw new ValidationException("Application/Application transactions are not licensed.\n");
                            break;
                        default:
                            throw new ValidationException("Invalid trigger/endpoint transaction.\n");
                    }
                    break;
                // The outer default covers trigger types other than Automation and Application
                // before the endpoint type is ever examined.
                default:
                    throw new ValidationException("Invalid trigger type.\n");
            }
        }
    }
}
