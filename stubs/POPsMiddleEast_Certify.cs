// Stand-in for the maker's licence library POPsMiddleEast_Certify: it always refuses.
using System;
using System.Data;
using System.Net;
using ZENMETOR.Util;

namespace POPsMiddleEast_Certify.Helper
{
    public enum KeyStatus { Valid, InGrace, Invalid }

    public class ActivationInfo
    {
        public string Product_Key { get; set; }
        public KeyStatus Type => KeyStatus.Invalid;
    }

    public static class ActiviationHelper
    {
        static Func<string, DataTable> select;

        public static void Init(string postype, Func<string, DataTable> dbSelect, Func<string, int> dbExec) => select = dbSelect;

        public static ActivationInfo GetInfo()
        {
            var rows = select("SELECT Product_Key FROM Activation").Rows;
            return rows.Count == 0 ? null : new ActivationInfo { Product_Key = rows[0][0].ToString() };
        }
    }

    public static class REST_Helper
    {
        public static IPEndPoint GetSignalREndPoint()
        {
            string host = clsUtil.readini("SIGNALR", "HOST"), port = clsUtil.readini("SIGNALR", "PORT");
            return host == null || port == null ? null : new IPEndPoint(IPAddress.Parse(host), int.Parse(port));
        }
    }
}
