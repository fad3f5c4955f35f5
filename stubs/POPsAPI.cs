// Stand-in for the maker's POPsAPI library.
using POPsAPI.Common;

namespace POPsAPI
{
    public static class Initializer
    {
        public static ApiConfig Config;

        public static void Init(ApiConfig config, bool isOnline, OrdCommon ordCommon, object owner) => Config = config;

        public class ApiConfig
        {
            public int DpTimeout { get; set; }
        }
    }
}

namespace POPsAPI.Common
{
    public class OrdCommon
    {
    }
}
