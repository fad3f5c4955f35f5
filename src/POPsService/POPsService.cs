/*
 * Runs as a Windows service that starts its network work only when activation reports a valid or
 * in-grace key and a product key is present. That work is a socket listener and a SignalR
 * connection, and both pass incoming commands to one shared receiver. Start-up runs on a
 * background task, and any exception there is logged and stops the service. The socket listener
 * retries every ten seconds until it listens, and the SignalR endpoint is polled every thirty
 * seconds until one is returned. Address changes rebuild the socket listener, while stop, shutdown
 * and session end close both connections.
 */
using System;
using System.Net;
using System.ServiceProcess;
using System.Threading.Tasks;
using ZENMETOR.Util;
using Iphlpapi;
using Microsoft.Win32;
using POPsAPI;
using POPsAPI.Common;
using POPsMiddleEast_Certify.Helper;
using POPsServiceClient;

namespace POPsService
{
    public partial class POPsService : ServiceBase
    {
        /// <summary>
        /// Shared by the socket and SignalR managers, so commands from either path reach the same
        /// receiver.
        /// </summary>
        private readonly CommandsReceiver commandsReceiver = new CommandsReceiver();
        private FirebaseManager firebaseManager;
        private SignalRManager signalManager;
        private SocketManager socketManager;
        private CNotifyAddrChange m_oNotifyAddrChange;
        private volatile bool firebasetaskRun = false;
        /// <summary>
        /// Set while the socket retry loop runs and read from the address-change handler on another
        /// thread, hence volatile.
        /// </summary>
        private volatile bool socketTaskRun = false;
        public POPsService()
        {
            InitializeComponent();

            // Session end disconnects just as OnStop and OnShutdown do.
            SystemEvents.SessionEnded += SystemEvents_SessionEnded;
        }

        public void OnDebug()
        {
            OnStart(null);
        }

        protected override void OnStart(string[] args)
        {
            // OnStart returns at once; initialisation and any waiting happen on this background
            // task.
            Task.Run(() =>
            {
                try
                {
                    clsUtil.SetDomainCulture();
                    clsUtil.setempno("100000");
                    Initializer.Init(new Initializer.ApiConfig()
                    {
                        DpTimeout = 300
                    }, false, new OrdCommon(), null);
                    clsConfig.initLang(clsUtil.readini("LOCALE", "LANG").ToUpper(),
                        clsUtil.readini("LOCALE", "PRT_LANG").ToUpper());

                    ActiviationHelper.Init(clsConfig.GetPostype(), s => clsDBProcess.DBSelect(s, true), dbcmd => clsDBProcess.DBExec(dbcmd, true));

                    var info = ActiviationHelper.GetInfo();

                    // If any check fails, nothing is started, but the service keeps running idle.
                    if (info != null &&
                        GetUsername() != null &&
                        (info.Type == KeyStatus.Valid || info.Type == KeyStatus.InGrace)
                    )
                    {
                        BeginServiceWork();
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(ex.ToString());
                    // Any start-up failure ends the service after logging.
                    Stop();
                }
            });

        }

        private void BeginServiceWork()
        {
            InitSocket();
            InitSignalR();
            StartNetworkChangeListener();
        }

        private void InitSocket()
        {
            try
            {
                // Closes a previous listener before replacing it, as happens when the network
                // address changes.
                socketManager?.SutdownListener();

                socketManager = new SocketManager(TimeSpan.FromSeconds(30),
                    commandsReceiver);
                // Calls StartReceiving every 10 s until IsListening becomes true, with
                // socketTaskRun marking the loop as active.
                Task.Run(async () =>
                {
                    socketTaskRun = true;
                    while (!socketManager.IsListening)
                    {
                        socketManager.StartReceiving();
                        await Task.Delay(10000);
                    }

                    socketTaskRun = false;
                });
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// async void, so the method catches its own exceptions; callers cannot observe them.
        /// </summary>
        private async void InitSignalR()
        {
            try
            {
                signalManager?.Close();

                IPEndPoint endpoint;
                while ((endpoint = REST_Helper.GetSignalREndPoint()) == null)
                {
                    await Task.Delay(TimeSpan.FromSeconds(30));
                }

                signalManager = new SignalRManager(endpoint, GetUsername(),
                    30,
                    commandsReceiver);

                signalManager.ReconnectAlways = true;
                await signalManager.Connect();
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString());
                // Retries the whole set-up after logging, and the next attempt first closes the
                // manager left by the failed one.
                InitSignalR();
            }
        }

        private void InitFirebase()
        {
            
        }

        protected override void OnStop()
        {
            Disconnect();
            base.OnStop();
        }

        protected override void OnShutdown()
        {
            Disconnect();
            base.OnShutdown();
        }

        private void SystemEvents_SessionEnded(object sender, SessionEndedEventArgs e)
        {
            Disconnect();
        }

        private void Disconnect()
        {
            // Teardown runs in the background and discards every exception, so stop, shutdown and
            // session end never wait on it.
            Task.Run(() =>
            {
                try
                {
                    // Both managers are created only after a product key was found, so without one
                    // there is nothing to close.
                    if (GetUsername() != null)
                    {
                        socketManager?.SutdownListener();
                        signalManager?.Close();
                    }
                }
                catch {}
            });
        }

        public static void WriteLog(string log)
        {
            clsUtil.writeerrlog("[POPs Service]\t" + log);
        }

        public static string GetUsername()
        {
            // Null when activation info is missing; it serves as the SignalR user name and gates
            // both start and teardown.
            return ActiviationHelper.GetInfo()?.Product_Key;
        }

        public static void WriteWindowsLog(string message)
        {
            using (var eventLog = new System.Diagnostics.EventLog("Application"))
            {
                eventLog.Source = "POPs Service";
                eventLog.WriteEntry(message);
            }
        }

        /// <summary>
        /// The first call creates and subscribes the notifier, and later calls restart the existing
        /// one.
        /// </summary>
        private void StartNetworkChangeListener()
        {
            if (m_oNotifyAddrChange == null)
            {
                m_oNotifyAddrChange = new CNotifyAddrChange();
                m_oNotifyAddrChange.AddrChangedEvent += OnAddrChangedEvent;
            }
            else
            {
                m_oNotifyAddrChange.Start();
            }
        }

        private void OnAddrChangedEvent(object sender, EventArgs e)
        {
            try
            {
                // While the InitSocket retry loop is still running, a changed address does not
                // start a second listener.
                if(!socketTaskRun)
                    InitSocket();
            }
            catch { }
        }
    }
}
