/*
 * Drives one service instance end to end, with both ports read from POPs.ini: a local listener
 * plays the relay that the service dials out to, and a TcpClient dials the service's own port. The
 * test expects that port to be closed before the service work starts and open after an address
 * change is signalled. It expects commands sent through the relay and through the port to share
 * one database, and both connections to close on Stop.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Xunit;
using ZENMETOR.Util;

public class ServiceTests
{
    static int Port(string section) => int.Parse(clsUtil.readini(section, "PORT"));

    static TcpClient Service() => new TcpClient("127.0.0.1", Port("SERVICE"));

    static void Call(object service, string method, params object[] args) =>
        service.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);

    /// <summary>
    /// Writes a request only when a command is given, inserting sql unescaped into the JSON, then
    /// reads one reply line.
    /// </summary>
    static string Ask(TcpClient client, string command = null, string sql = null)
    {
        if (command != null)
            new StreamWriter(client.GetStream()) { AutoFlush = true }.WriteLine("{\"CommandName\":\"" + command + "\",\"CommandData\":[\"" + sql + "\"]}");
        return new StreamReader(client.GetStream()).ReadLine();
    }

    [Fact]
    public void ServiceAnswersCommandsOnlyBehindItsLicence()
    {
        clsDBProcess.DBExec("DROP TABLE IF EXISTS Activation;" + File.ReadAllText("POPs.sql") + "INSERT INTO Activation VALUES ('KEY-1')", true);
        var relay = new TcpListener(IPAddress.Loopback, Port("SIGNALR"));
        relay.Start();
        var service = new POPsService.POPsService();
        service.OnDebug();
        Thread.Sleep(2000);
        Assert.Throws<SocketException>(Service);

        Call(service, "BeginServiceWork");
        var relayed = relay.AcceptTcpClient();
        // The service is expected to announce itself to the relay with the key stored in
        // Activation.
        Assert.Equal("KEY-1", Ask(relayed));
        Assert.Equal("{\"CommandProcessError\":false,\"CommandResult\":1}", Ask(relayed, "DBExec", "INSERT INTO Activation VALUES ('KEY-2')"));
        Thread.Sleep(10500);
        Call(service, "OnAddrChangedEvent", null, null);
        Thread.Sleep(500);
        var client = Service();
        Assert.Contains("KEY-2", Ask(client, "DBSelect", "SELECT * FROM Activation"));
        // Print matches neither handled command name, so an error flag is expected.
        Assert.Contains("\"CommandProcessError\":true", Ask(client, "Print"));

        Thread.Sleep(10500);
        service.Stop();
        Assert.Null(Ask(relayed));
        relay.Stop();
        Assert.Throws<SocketException>(Service);
    }
}
