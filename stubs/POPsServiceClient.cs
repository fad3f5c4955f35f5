// Stand-in for the maker's POPsServiceClient library; SignalRManager reaches the relay over plain TCP.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json;
using POPsService;
using POPsService.Models;
using ZENMETOR.Util;

namespace POPsServiceClient
{
    public class FirebaseManager
    {
    }

    public class SocketManager
    {
        private readonly int timeout;
        private readonly CommandsReceiver commandsReceiver;
        private TcpListener listener;

        public bool IsListening { get; private set; }

        public SocketManager(TimeSpan timeout, CommandsReceiver commandsReceiver)
        {
            this.timeout = (int)timeout.TotalMilliseconds;
            this.commandsReceiver = commandsReceiver;
        }

        public async void StartReceiving()
        {
            try
            {
                listener = new TcpListener(IPAddress.Any, int.Parse(clsUtil.readini("SERVICE", "PORT")));
                listener.Start();
                IsListening = true;
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    client.ReceiveTimeout = timeout;
                    _ = Task.Run(() => Answer(client, commandsReceiver));
                }
            }
            catch (Exception ex) when (!(ex is ObjectDisposedException))
            {
                POPsService.POPsService.WriteLog(ex.ToString());
            }
        }

        public void SutdownListener()
        {
            IsListening = false;
            listener?.Stop();
        }

        internal static void Answer(TcpClient client, CommandsReceiver commandsReceiver)
        {
            using (client)
            {
                var reader = new StreamReader(client.GetStream());
                var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                for (string line; (line = reader.ReadLine()) != null;)
                    writer.WriteLine(JsonConvert.SerializeObject(commandsReceiver.ProcessCommand(JsonConvert.DeserializeObject<Request>(line))));
            }
        }
    }

    public class SignalRManager
    {
        private readonly IPEndPoint endpoint;
        private readonly string username;
        private readonly int seconds;
        private readonly CommandsReceiver commandsReceiver;
        private TcpClient client;

        public bool ReconnectAlways { get; set; }

        public SignalRManager(IPEndPoint endpoint, string username, int seconds, CommandsReceiver commandsReceiver)
        {
            this.endpoint = endpoint;
            this.username = username;
            this.seconds = seconds;
            this.commandsReceiver = commandsReceiver;
        }

        public async Task Connect()
        {
            do
            {
                try
                {
                    client = new TcpClient();
                    await client.ConnectAsync(endpoint.Address, endpoint.Port);
                    new StreamWriter(client.GetStream()) { AutoFlush = true }.WriteLine(username);
                    await Task.Run(() => SocketManager.Answer(client, commandsReceiver));
                    throw new IOException("The relay closed the connection");
                }
                catch (Exception ex)
                {
                    if (!ReconnectAlways)
                        return;
                    POPsService.POPsService.WriteLog(ex.ToString());
                }
                await Task.Delay(TimeSpan.FromSeconds(seconds));
            } while (ReconnectAlways);
        }

        public void Close()
        {
            ReconnectAlways = false;
            client?.Close();
        }
    }
}
