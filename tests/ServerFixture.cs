using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using KIgHistoBD;

namespace KIgHistoBD.Tests
{
    /// <summary>
    /// Runs the stand-in application server as its own process on a free loopback port, with the
    /// user ana=secreto.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public readonly string Port;
        private Process server;

        public ServerFixture()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start();
        }

        /// <summary>What the server prints after its first line.</summary>
        public StreamReader Output
        {
            get { return server.StandardOutput; }
        }

        private void Start()
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "KIgHistoServer.exe " + Port + " ana=secreto");
            info.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            server = Process.Start(info);
            // The server prints one line once it listens.
            server.StandardOutput.ReadLine();
        }

        public void Restart()
        {
            server.Kill();
            server.WaitForExit();
            Start();
        }

        public KIgHisto Connect()
        {
            // Mono's net.tcp listener now and then drops a connection that arrives while it
            // starts or closes another session; a pause before each new client keeps clear of it.
            Thread.Sleep(150);
            KIgHisto client = new KIgHisto();
            client.Set_Appserver("127.0.0.1", Port);
            return client;
        }

        public KIgHisto Login()
        {
            KIgHisto client = Connect();
            object dataOut;
            string error;
            client.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error);
            return client;
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
        }
    }
}
