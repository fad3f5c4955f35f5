// Stand-in for the maker's ZENMETOR.Util library; the POS database is the SQLite file POPs.db.
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace ZENMETOR.Util
{
    public static class clsUtil
    {
        public static string EmpNo;

        internal static string Beside(string file) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);

        public static void SetDomainCulture() => CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;

        public static void setempno(string empno) => EmpNo = empno;

        public static string readini(string section, string key) => File.ReadAllLines(Beside("POPs.ini"))
            .SkipWhile(line => line != "[" + section + "]").Skip(1).TakeWhile(line => !line.StartsWith("["))
            .Where(line => line.StartsWith(key + "=")).Select(line => line.Substring(key.Length + 1)).FirstOrDefault();

        public static void writeerrlog(string log)
        {
            lock (typeof(clsUtil))
                File.AppendAllText(Beside("error.log"), DateTime.Now.ToString("s") + "\t" + log + Environment.NewLine);
        }
    }

    public static class clsConfig
    {
        public static string Lang, PrtLang;

        public static void initLang(string lang, string prtLang)
        {
            Lang = lang;
            PrtLang = prtLang;
        }

        public static string GetPostype() => clsUtil.readini("POS", "TYPE");
    }

    public static class clsDBProcess
    {
        static string Database => "Data Source=" + clsUtil.Beside("POPs.db");

        public static DataTable DBSelect(string sql, bool isLocal)
        {
            var table = new DataTable();
            new SqliteDataAdapter(sql, Database).Fill(table);
            return table;
        }

        public static int DBExec(string sql, bool isLocal)
        {
            using (var connection = new SqliteConnection(Database))
            {
                connection.Open();
                return new SqliteCommand(sql, connection).ExecuteNonQuery();
            }
        }
    }
}
