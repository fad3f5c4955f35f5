// Stand-in for the maker's Iphlpapi wrapper.
using System;
using System.Net.NetworkInformation;

namespace Iphlpapi
{
    public class CNotifyAddrChange
    {
        public event EventHandler AddrChangedEvent;

        public CNotifyAddrChange() => Start();

        public void Start()
        {
            NetworkChange.NetworkAddressChanged -= OnAddrChanged;
            NetworkChange.NetworkAddressChanged += OnAddrChanged;
        }

        void OnAddrChanged(object sender, EventArgs e) => AddrChangedEvent?.Invoke(this, e);
    }
}
