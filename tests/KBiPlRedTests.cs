using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KBiPlRedBD.Stubs;
using Midas;
using Xunit;

namespace KBiPlRedBD.Tests
{
    public class KBiPlRedTests : IDisposable
    {
        /// <summary>
        /// The lost-connection tests expect this text at the end of the COMException message from
        /// calls that do not log in again.
        /// </summary>
        private const string IdleMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        private readonly int port;
        /// <summary>
        /// This field is not readonly because LoginAndLoseConnection replaces it with a fresh host
        /// on the same port.
        /// </summary>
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
            // Abort cuts open sessions without waiting. xUnit builds a new instance for each test,
            // so each test gets its own host.
            host.Abort();
        }

        private KBiPlRed Connect()
        {
            var server = new KBiPlRed();
            ((IKBiPlRed)server).Set_Appserver("localhost", port.ToString());
            return server;
        }

        private KBiPlRed Login(string user)
        {
            var server = Connect();
            object dataOut;
            string error;
            ((IKBiPlRed)server).ProgramLogin(new object[] { user }, out dataOut, out error);
            return server;
        }

        // Logs in, then drops every session of the app server: the next call meets a lost connection.
        private KBiPlRed LoginAndLoseConnection(string user)
        {
            var server = Login(user);
            host.Abort();
            host = AppServer.Host(port);
            return server;
        }

        [Fact]
        public void ProgramLoginLogsInTheUserOrAnswersTheServersErrorAndANewSetAppserverDropsTheOldChannel()
        {
            IKBiPlRed server = Connect();
            object dataOut;
            string error;
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            Assert.Equal(1, server.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Equal("The user is missing", error);
            server.Set_Appserver("localhost", port.ToString());
            Assert.Single(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections(), c => c.RemoteEndPoint.Port == port && c.State == TcpState.Established);
        }

        [Fact]
        public void AppliedUpdatesComeBackAsRecordsAndAmongTheProviderNames()
        {
            IAppServer server = Login("ana");
            var packet = new byte[] { 1, 2, 3 };
            int errorCount, recsOut;
            object ownerData = null, parameters = new object[] { "a", "b", "c" };
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("Customers", packet, 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            // AS_GetRecords returns what AS_ApplyUpdates stored under the same provider name, here
            // the three bytes.
            Assert.Equal(packet, server.AS_GetRecords("Customers", -1, out recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Contains("Customers", ((string)server.AS_GetProviderNames()).Split('|'));
        }

        [Fact]
        public void GetRecordsSendsAScalarOrDBNullParamsAsOneItemAndResetsTheCallersParams()
        {
            IAppServer server = Login("ana");
            int errorCount, recsOut;
            object ownerData = null, parameters = new object[] { "a", "b", "c" };
            server.AS_ApplyUpdates("Orders", new byte[] { 4 }, 0, out errorCount, ref ownerData);
            server.AS_GetRecords("Orders", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(3, recsOut);
            Assert.Equal("", parameters);
            parameters = 5;
            // A scalar 5, and below it DBNull.Value, each arrive as a one-item array, so RecsOut
            // is 1 for both.
            server.AS_GetRecords("Orders", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(1, recsOut);
            parameters = DBNull.Value;
            server.AS_GetRecords("Orders", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(1, recsOut);
        }

        [Fact]
        public void ProviderRequestsReachTheServerWithTheirValues()
        {
            IAppServer server = Login("ana");
            object ownerData = "owner", parameters = "p";
            Assert.Equal("Items|owner", server.AS_GetParams("Items", ref ownerData));
            Assert.Equal("Items|row|2", server.AS_RowRequest("Items", "row", 2, ref ownerData));
            Assert.Equal("Items|x|y", server.AS_DataRequest("Items", new object[] { "x", "y" }));
            server.AS_Execute("Items", "delete", ref parameters, ref ownerData);
            Assert.Equal("Items|delete|p", parameters);
        }

        [Fact]
        public void DataRequestAndGenericSendDBNullAsOneEmptyItemAndRejectOtherScalarsUnwrapped()
        {
            var server = Login("ana");
            object dataOut;
            Assert.Equal("Items|", ((IAppServer)server).AS_DataRequest("Items", DBNull.Value));
            // Generic wraps DBNull the same way: one item comes back, and it reads as an empty
            // string in dataOut.
            Assert.Equal(1, ((IKBiPlRed)server).Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
            // Any other scalar, whether an int or a string, makes the client throw
            // InvalidCastException instead of wrapping it.
            Assert.Throws<InvalidCastException>(() => ((IAppServer)server).AS_DataRequest("Items", 5));
            Assert.Throws<InvalidCastException>(() => ((IKBiPlRed)server).Generic("x", out dataOut));
        }

        [Fact]
        public void GenericAnswersItsOutArrayAndResult()
        {
            IKBiPlRed server = Login("ana");
            object dataOut;
            Assert.Equal(2, server.Generic(new object[] { "a", 7 }, out dataOut));
            Assert.Equal(new object[] { "a", 7 }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServersDate()
        {
            IKBiPlRed server = Login("ana");
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasAndAsignaEmpresaReachTheServerForTheUser()
        {
            IKBiPlRed server = Login("ana");
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                server.ActualizarSalidas("PRG01");
                server.AsignaEmpresa(new object[] { "E1", "E2" });
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("ActualizarSalidas ana PRG01", output.ToString());
            Assert.Contains("AsignaEmpresa ana E1|E2", output.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArregloAnswersOnePathPerProgram()
        {
            IKBiPlRed server = Login("ana");
            object dataOut;
            server.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "prm", "T", "U", out dataOut);
            // Each program gets its own entry: P1 with prm, T and U gives P1|prm|T|U.
            Assert.Equal(new object[] { "P1|prm|T|U", "P2|prm|T|U" }, (object[])dataOut);
        }

        [Fact]
        public void GenerarRMTAnswersTheServersResult()
        {
            IKBiPlRed server = Login("ana");
            Assert.Equal(3, server.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQLAnswersItsOutArrayErrorTextAndResult()
        {
            IKBiPlRed server = Login("ana");
            object dataOut;
            string error;
            Assert.Equal(0, server.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "select 1" }, (object[])dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void AServerFaultReachesTheCallerAsACOMExceptionWithItsText()
        {
            IAppServer server = Connect();
            var e = Assert.Throws<COMException>(() => server.AS_GetProviderNames());
            Assert.Contains("AS_GetProviderNames", e.Message);
        }

        [Fact]
        public void ACallAfterDisposeRaisesACOMException()
        {
            var server = Login("ana");
            server.Dispose();
            // After Dispose the client raises COMException instead of answering.
            Assert.Throws<COMException>(() => ((IKBiPlRed)server).BuscarFechaServidor());
        }

        [Fact]
        public void OnALostConnectionEjecutarSQLLogsInAgainAndOthersRaiseACOMException()
        {
            object dataOut, ownerData = null, parameters = "p";
            string error;
            Assert.Equal(0, ((IKBiPlRed)LoginAndLoseConnection("ana")).EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "select 1" }, (object[])dataOut);
            // Generic and BuscarFechaServidor do not log in again: their COMException ends with
            // IdleMessage.
            Assert.EndsWith(IdleMessage, Assert.Throws<COMException>(() => ((IKBiPlRed)LoginAndLoseConnection("ana")).Generic(new object[] { 1 }, out dataOut)).Message);
            Assert.EndsWith(IdleMessage, Assert.Throws<COMException>(() => ((IKBiPlRed)LoginAndLoseConnection("ana")).BuscarFechaServidor()).Message);
            // AS_Execute also raises COMException, and its message is not checked.
            Assert.Throws<COMException>(() => ((IAppServer)LoginAndLoseConnection("ana")).AS_Execute("Items", "x", ref parameters, ref ownerData));
            // ProgramLogin still answers 0 for the user, but its error text is not empty after the
            // lost connection.
            Assert.Equal(0, ((IKBiPlRed)LoginAndLoseConnection("ana")).ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void AReplayedLoginThatAnswersOneRaisesTheServersError()
        {
            object dataOut;
            string error;
            IKBiPlRed server = LoginAndLoseConnection("");
            var e = Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal("The user is missing", e.Message);
        }
    }
}
