/*
 * Models a block of IPv4 addresses that is searched for appliances, and runs that search. Each of
 * the four address setters parses its strings into a first and last address, stores them as 32-bit
 * integers and keeps the strings so that Export and the XML constructor round-trip them. ScanAsync
 * walks the integer range on a thread-pool thread. It probes each address with a short TCP connect
 * and then a GetDeviceID command, and passes every result and progress step back through the
 * Dispatcher, where Appliances and the bound properties change. AbortScan or Dispose stop the walk
 * between addresses.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
using System.Xml;
using SELLELIN.valreNo.EditModel.Comm;

namespace SELLELIN.valreNo.EditModel.ManagerObjects
{
    /// <summary>
    /// How a subnet's addresses are given.
    /// </summary>
    public enum SubnetAddressMode
    {
        Single,
        Range,
        Cidr,
        Mask
    }

    /// <summary>
    /// A part of the network the manager browses for appliances: a single address (octets may be
    /// '*'), an address range, a CIDR block or a network address with its mask. ScanAsync asks every
    /// address for its device ID on the command port and lists the appliances that answer.
    /// </summary>
    public class Subnet : INotifyPropertyChanged, IDisposable
    {
        /// <summary>The appliance's command port.</summary>
        public const int CommandPort = 4221;

        /// <summary>How long a closed or silent address is waited for.</summary>
        private const int ProbeTimeoutMs = 500;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Thread that owns Appliances and the property events; when null, Scan's updates run
        /// directly on the worker thread.
        /// </summary>
        private readonly Dispatcher m_dispatcher;
        private readonly ICommandFactory m_cmdFactory;
        private uint m_start;
        private uint m_end;
        /// <summary>
        /// Volatile so that the worker's loop sees the write made by AbortScan on another thread.
        /// </summary>
        private volatile bool m_abort;

        private string m_name;
        private bool m_displayName;
        private SubnetAddressMode m_mode;
        private string m_address;
        private string m_secondAddress;
        private bool m_scanning;
        private double m_scanProgress;

        public Subnet(Dispatcher dispatcher, ICommandFactory cmdFactory, IConfigObjectFactory factory)
        {
            m_dispatcher = dispatcher;
            m_cmdFactory = cmdFactory;
            Appliances = new ObservableCollection<ApplianceImage>();
        }

        public Subnet(Dispatcher dispatcher, XmlElement elem, ICommandFactory cmdFactory, IConfigObjectFactory factory)
            : this(dispatcher, cmdFactory, factory)
        {
            Name = elem.GetAttribute("Name");
            DisplayName = elem.GetAttribute("DisplayName") == "True";
            string first = elem.GetAttribute("Address");
            string second = elem.GetAttribute("SecondAddress");
            // Enum.Parse throws on a missing or unknown AddressMode, and the setters throw on bad
            // addresses, so a malformed element fails the whole load.
            switch ((SubnetAddressMode)Enum.Parse(typeof(SubnetAddressMode), elem.GetAttribute("AddressMode")))
            {
                case SubnetAddressMode.Single: SetSingleAddress(first); break;
                case SubnetAddressMode.Range: SetAddressRange(first, second); break;
                case SubnetAddressMode.Cidr: SetCidrSubnet(first); break;
                case SubnetAddressMode.Mask: SetMaskSubnet(first, second); break;
            }
            // Saved appliances are restored without being probed.
            foreach (XmlElement applElem in elem.SelectNodes("Appliance"))
            {
                Appliances.Add(new ApplianceImage(cmdFactory, applElem));
            }
        }

        public XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("Subnet");
            elem.SetAttribute("Name", Name ?? "");
            // bool.ToString gives "True" or "False", which the XML constructor compares with
            // "True".
            elem.SetAttribute("DisplayName", DisplayName.ToString());
            elem.SetAttribute("AddressMode", AddressMode.ToString());
            elem.SetAttribute("Address", AddressString ?? "");
            // Only Range and Mask take two strings, so only they save SecondAddress.
            if (IsSecondAddressString)
                elem.SetAttribute("SecondAddress", SecondAddressString);
            foreach (ApplianceImage image in Appliances)
            {
                elem.AppendChild(image.Export(doc));
            }
            return elem;
        }

        #region Properties

        public string Name
        {
            get { return m_name; }
            set { m_name = value; OnPropertyChanged("Name"); }
        }

        /// <summary>
        /// Whether the subnet is shown by its name rather than its addresses.
        /// </summary>
        public bool DisplayName
        {
            get { return m_displayName; }
            set { m_displayName = value; OnPropertyChanged("DisplayName"); }
        }

        public SubnetAddressMode AddressMode
        {
            get { return m_mode; }
        }

        /// <summary>
        /// The address as given: single/wildcard address, first address of a range, "address/prefix",
        /// or the network mask.
        /// </summary>
        public string AddressString
        {
            get { return m_address; }
        }

        /// <summary>
        /// Last address of a range, or the network address of a mask subnet.
        /// </summary>
        public string SecondAddressString
        {
            get { return m_secondAddress; }
        }

        public bool IsSecondAddressString
        {
            get { return m_mode == SubnetAddressMode.Range || m_mode == SubnetAddressMode.Mask; }
        }

        /// <summary>
        /// The appliances found by the last scan (or saved with the subnet).
        /// </summary>
        public ObservableCollection<ApplianceImage> Appliances { get; private set; }

        public bool Scanning
        {
            get { return m_scanning; }
            private set { m_scanning = value; OnPropertyChanged("Scanning"); }
        }

        /// <summary>
        /// Percentage (0-100) of the addresses scanned.
        /// </summary>
        public double ScanProgress
        {
            get { return m_scanProgress; }
            private set { m_scanProgress = value; OnPropertyChanged("ScanProgress"); }
        }

        #endregion

        #region Addresses

        /// <summary>
        /// Each setter parses before it stores anything, so an invalid address throws and leaves
        /// the previous mode, strings and range in place.
        /// </summary>
        public void SetSingleAddress(string address)
        {
            IPAddress start, end;
            GetSingleAddress(address, out start, out end);
            SetRange(SubnetAddressMode.Single, address, null, start, end);
        }

        public void SetAddressRange(string first, string last)
        {
            IPAddress start, end;
            GetAddressRange(first, last, out start, out end);
            SetRange(SubnetAddressMode.Range, first, last, start, end);
        }

        public void SetCidrSubnet(string cidr)
        {
            IPAddress start, end;
            GetCidrSubnet(cidr, out start, out end);
            SetRange(SubnetAddressMode.Cidr, cidr, null, start, end);
        }

        public void SetMaskSubnet(string mask, string network)
        {
            IPAddress start, end;
            GetMaskSubnet(mask, network, out start, out end);
            SetRange(SubnetAddressMode.Mask, mask, network, start, end);
        }

        private void SetRange(SubnetAddressMode mode, string first, string second, IPAddress start, IPAddress end)
        {
            m_mode = mode;
            m_address = first;
            m_secondAddress = second;
            m_start = ToUInt(start);
            m_end = ToUInt(end);
            OnPropertyChanged("AddressMode");
            OnPropertyChanged("AddressString");
            OnPropertyChanged("SecondAddressString");
            OnPropertyChanged("IsSecondAddressString");
        }

        /// <summary>
        /// One address, or with '*' octets every address those octets can take ("10.0.*.*").
        /// </summary>
        public static void GetSingleAddress(string address, out IPAddress start, out IPAddress end)
        {
            string[] octets = (address ?? "").Trim().Split('.');
            if (octets.Length != 4)
                throw new ArgumentException("'" + address + "' is not an IPv4 address");
            byte[] low = new byte[4];
            byte[] high = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                if (octets[i] == "*")
                {
                    low[i] = 0;
                    high[i] = 255;
                }
                else
                {
                    // NumberStyles.None allows digits only; a sign, inner space or value over 255
                    // makes byte.Parse throw.
                    low[i] = high[i] = byte.Parse(octets[i], NumberStyles.None, CultureInfo.InvariantCulture);
                }
            }
            start = new IPAddress(low);
            end = new IPAddress(high);
        }

        public static void GetAddressRange(string first, string last, out IPAddress start, out IPAddress end)
        {
            start = ParseV4(first);
            end = ParseV4(last);
            // Reversed ranges throw; equal addresses give a range of one address.
            if (ToUInt(start) > ToUInt(end))
                throw new ArgumentException("The first address of the range is above the last");
        }

        /// <summary>
        /// "a.b.c.d/n": every address of the block (network and broadcast addresses included).
        /// </summary>
        public static void GetCidrSubnet(string cidr, out IPAddress start, out IPAddress end)
        {
            string[] parts = (cidr ?? "").Split('/');
            if (parts.Length != 2)
                throw new ArgumentException("'" + cidr + "' is not in address/prefix form");
            int prefix = int.Parse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture);
            if (prefix < 0 || prefix > 32)
                throw new ArgumentException("The prefix length must be 0 to 32");
            uint mask = prefix == 0 ? 0u : uint.MaxValue << (32 - prefix);
            uint network = ToUInt(ParseV4(parts[0])) & mask;
            start = FromUInt(network);
            end = FromUInt(network | ~mask);
        }

        public static void GetMaskSubnet(string mask, string network, out IPAddress start, out IPAddress end)
        {
            uint m = ToUInt(ParseV4(mask));
            // A valid mask is ones followed by zeros.
            if ((~m & (~m + 1)) != 0)
                throw new ArgumentException("'" + mask + "' is not a network mask");
            // The mask argument comes first; host bits of the network address are cleared.
            uint net = ToUInt(ParseV4(network)) & m;
            start = FromUInt(net);
            end = FromUInt(net | ~m);
        }

        public static long CalculateNumAddresses(IPAddress start, IPAddress end)
        {
            // Computed in long so that the full space gives 4294967296 instead of wrapping in
            // uint.
            return (long)ToUInt(end) - ToUInt(start) + 1;
        }

        private static IPAddress ParseV4(string address)
        {
            IPAddress ip;
            // The family check rejects IPv6 text that TryParse accepts.
            if (!IPAddress.TryParse((address ?? "").Trim(), out ip) || ip.AddressFamily != AddressFamily.InterNetwork)
                throw new ArgumentException("'" + address + "' is not an IPv4 address");
            return ip;
        }

        private static uint ToUInt(IPAddress ip)
        {
            byte[] b = ip.GetAddressBytes();
            // Big-endian packing makes integer order match address order, which the range checks
            // and the scan loop rely on.
            return ((uint)b[0] << 24) | ((uint)b[1] << 16) | ((uint)b[2] << 8) | b[3];
        }

        private static IPAddress FromUInt(uint value)
        {
            return new IPAddress(new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
        }

        #endregion

        #region Scan

        /// <summary>
        /// Scans the subnet's addresses on a worker thread; the appliances found replace the list.
        /// </summary>
        public void ScanAsync()
        {
            // A call made while a scan is running is ignored.
            if (Scanning)
                return;
            m_abort = false;
            Scanning = true;
            ScanProgress = 0;
            // Cleared before the worker starts, so results from an earlier scan never mix with new
            // ones.
            Appliances.Clear();
            // Copies are used so that a setter called during the scan does not change the range
            // being walked.
            uint start = m_start, end = m_end;
            ThreadPool.QueueUserWorkItem(state => Scan(start, end));
        }

        public void AbortScan()
        {
            m_abort = true;
        }

        private void Scan(uint start, uint end)
        {
            long total = (long)end - start + 1;
            long done = 0;
            for (long addr = start; addr <= end && !m_abort; addr++)
            {
                ApplianceImage image = Probe(FromUInt((uint)addr));
                done++;
                // Example: the 3rd of 256 addresses gives 1.171875.
                double progress = 100.0 * done / total;
                // image and progress are declared inside the loop, so each queued action captures
                // its own values.
                OnDispatcher(() =>
                {
                    if (image != null)
                        Appliances.Add(image);
                    ScanProgress = progress;
                });
            }
            // Queued after every update, so with a dispatcher Scanning turns false only after the
            // last result is shown; this also happens after an abort.
            OnDispatcher(() => Scanning = false);
        }

        /// <summary>
        /// Asks one address for its device ID; null when nothing answers as an appliance.
        /// </summary>
        private ApplianceImage Probe(IPAddress ip)
        {
            using (TcpClient probe = new TcpClient())
            {
                try
                {
                    IAsyncResult ar = probe.BeginConnect(ip, CommandPort, null, null);
                    // A plain TCP connect, bounded by ProbeTimeoutMs, first tests whether anything
                    // listens on the port before the heavier command client is built.
                    if (!ar.AsyncWaitHandle.WaitOne(ProbeTimeoutMs) || !probe.Connected)
                        return null;
                    probe.EndConnect(ar);
                }
                catch (SocketException)
                {
                    return null;
                }
            }

            // A second connection carries the GetDeviceID command itself.
            SslNetCommClient client = new SslNetCommClient(ip.ToString(), CommandPort, m_cmdFactory, null, null);
            try
            {
                if (!client.Connect())
                    return null;
                GetDeviceIDResponse resp = client.SendCommand(new GetDeviceIDCommand()) as GetDeviceIDResponse;
                if (resp == null)
                    return null;
                // The "as" cast yields null for any other response type, which is handled above.
                return new ApplianceImage(m_cmdFactory, ip, CommandPort, resp.DeviceID, resp.ComputerName, resp.YFVersion, resp.BFVersion);
            }
            catch (Exception)
            {
                // Any failure during connect or the command counts as "no appliance here".
                return null;
            }
            finally
            {
                // Runs in every case, including when Connect returned false.
                client.Disconnect();
            }
        }

        private void OnDispatcher(Action action)
        {
            // BeginInvoke queues the action without waiting, so the worker does not block on the
            // UI thread.
            if (m_dispatcher != null)
                m_dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
            else
                action();
        }

        #endregion

        public void Dispose()
        {
            // Only requests the stop: the current probe finishes, and updates already queued still
            // run.
            AbortScan();
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
