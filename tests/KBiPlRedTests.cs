using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using KBiPlRedBD.Stubs;
using Xunit;

namespace KBiPlRedBD.Tests
{
    public class KBiPlRedTests : System.IDisposable
    {
        private readonly int port;
        private ServiceHost host;

        public KBiPlRedTests()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = AppServer.Host(port);
        }

        public void Dispose()
        {
            host.Abort();
        }

        private KBiPlRed Connect()
        {
            var server = new KBiPlRed();
            ((IKBiPlRed)server).Set_Appserver("localhost", port.ToString());
            return server;
        }

        [Fact]
        public void ProgramLoginLogsInTheUserOrAnswersTheServersError()
        {
            IKBiPlRed server = Connect();
            object dataOut;
            string error;
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            Assert.Equal(1, server.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Equal("The user is missing", error);
        }
    }
}
