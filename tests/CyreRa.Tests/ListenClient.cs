using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace CyreRa.Tests
{
    // A NetStorm-side connection to an agent in listen mode: the first line, then lines both ways.
    public sealed class ListenClient : IDisposable
    {
        private readonly TcpClient client;
        private readonly StreamReader reader;
        public readonly NetworkStream Stream;

        public ListenClient(int port, string firstLine)
        {
            client = new TcpClient();
            for (int tries = 0; ; tries++)
            {
                try { client.Connect(IPAddress.Loopback, port); break; }
                catch (SocketException) when (tries < 100) { System.Threading.Thread.Sleep(200); }
            }
            Stream = client.GetStream();
            reader = new StreamReader(Stream, Encoding.UTF8);
            if (firstLine != null) Send(firstLine);
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Send(string line)
        {
            byte[] b = Encoding.UTF8.GetBytes(line + "\n");
            Stream.Write(b, 0, b.Length);
        }

        // the next line, or null when the agent closed the connection or nothing came within the timeout
        public string ReadLine(int timeoutMs = 15000)
        {
            client.ReceiveTimeout = timeoutMs;
            try { return reader.ReadLine(); }
            catch (IOException) { return null; }
        }

        public void Dispose()
        {
            client.Close();
        }
    }
}
