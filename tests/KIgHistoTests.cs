using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace KIgHistoBD.Tests
{
    public class KIgHistoTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;

        /// <summary>
        /// xUnit passes in the single ServerFixture it creates for this class, so every test talks
        /// to the same server process.
        /// </summary>
        public KIgHistoTests(ServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void ProgramLogin_AcceptsKnownUserAndRefusesWrongPassword()
        {
            using (KIgHisto client = server.Connect())
            {
                object dataOut;
                string error;
                // ana with secreto is the user the fixture starts the server with, so the stub
                // returns 0 and puts the name alone in the out data.
                Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
                Assert.Equal(new object[] { "ana" }, (object[])dataOut);
                // A wrong password gives 1 and the stub's text "Login refused for user ana", which
                // contains "refused".
                Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "otra" }, out dataOut, out error));
                Assert.Contains("refused", error);
            }
        }

        [Fact]
        public void ApplyUpdates_ThenGetRecordsReturnsWhatWasApplied()
        {
            using (KIgHisto client = server.Login())
            {
                // Larger than the default quotas of a WCF binding allow.
                byte[] packet = new byte[20000];
                packet[0] = 1;
                int errors;
                object owner = "";
                // The stub returns null here, and the client hands it back as DBNull.Value.
                Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("Apply", packet, 0, out errors, ref owner));
                client.AS_ApplyUpdates("Apply", new byte[] { 3 }, 0, out errors, ref owner);
                Assert.Equal(0, errors);

                int recsOut;
                object parameters = "single";
                // A Count of 0 takes every packet, so the result is the 20000 bytes followed by 3,
                // 20001 bytes in all, from 2 packets; the ref parameters value comes back as "".
                Assert.Equal(packet.Concat(new byte[] { 3 }), (byte[])client.AS_GetRecords("Apply", 0, out recsOut, 0, null, ref parameters, ref owner));
                Assert.Equal(2, recsOut);
                Assert.Equal("", parameters);

                parameters = DBNull.Value;
                // A Count of 1 keeps only the first packet, the 20000-byte one; DBNull.Value
                // passed in also comes back as "".
                Assert.Equal(packet, client.AS_GetRecords("Apply", 1, out recsOut, 0, "", ref parameters, ref owner));
                Assert.Equal(1, recsOut);
                Assert.Equal("", parameters);
            }
        }

        [Fact]
        public void ProviderCalls_ReachTheProvider()
        {
            using (KIgHisto client = server.Login())
            {
                int count;
                object owner = "";
                // Creates the provider "Provider" on the server with one packet, so the calls
                // below find it.
                client.AS_ApplyUpdates("Provider", new byte[] { 7 }, 0, out count, ref owner);
                Assert.Contains("Provider", ((string)client.AS_GetProviderNames()).Split(';'));
                // The stub answers AS_GetParams with the provider's packet count, 1 after the
                // single apply.
                Assert.Equal(1, client.AS_GetParams("Provider", ref owner));
                Assert.Equal("row", client.AS_RowRequest("Provider", "row", 0, ref owner));

                object parameters = "";
                // AS_Execute stores the UTF-8 bytes of the command as a further packet after the
                // {7} one.
                client.AS_Execute("Provider", "DELETE", ref parameters, ref owner);
                byte[] records = (byte[])client.AS_GetRecords("Provider", 0, out count, 0, "", ref parameters, ref owner);
                // Skipping byte 0, which is the 7 from the earlier apply, leaves exactly the
                // command text.
                Assert.Equal("DELETE", Encoding.UTF8.GetString(records, 1, records.Length - 1));

                // Items are joined with ';', so a and b give "a;b", and DBNull.Value gives "".
                Assert.Equal("a;b", client.AS_DataRequest("Provider", new object[] { "a", "b" }));
                Assert.Equal("", client.AS_DataRequest("Provider", DBNull.Value));
            }
        }

        [Fact]
        public void Generic_ReturnsItemsAfterSessionUserAndCompany()
        {
            using (KIgHisto client = server.Login())
            {
                // The company is kept in this client's session, and Generic puts it second in its
                // out data.
                client.AsignaEmpresa(new object[] { "EMP1" });
                object dataOut;
                // The stub returns the item count, 2, and lists the session user and company ahead
                // of the items.
                Assert.Equal(2, client.Generic(new object[] { "a", 5 }, out dataOut));
                Assert.Equal(new object[] { "ana", "EMP1", "a", 5 }, (object[])dataOut);
                // DBNull.Value arrives at the server as one empty-string item, so the count is 1.
                Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "ana", "EMP1", "" }, (object[])dataOut);
            }
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsServerClock()
        {
            using (KIgHisto client = server.Login())
            {
                // Server and test share the machine's clock, so one minute either side absorbs the
                // call's delay.
                Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void ActualizarSalidas_ReachesTheServer()
        {
            using (KIgHisto client = server.Login())
            {
                client.ActualizarSalidas("P01");
                // Output is the server's redirected stdout past its startup line, where
                // ActualizarSalidas prints user and program.
                Task<string> line = server.Output.ReadLineAsync();
                // The 5-second wait bounds the read, so a missing line fails the test instead of
                // hanging it.
                Assert.True(line.Wait(5000));
                Assert.Equal("ana left program P01", line.Result);
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_GivesOnePathForEachProgram()
        {
            using (KIgHisto client = server.Login())
            {
                object dataOut;
                client.BuscarPathProgramaArreglo(new object[] { "P01", "P02" }, "-x", "A", "ana", out dataOut);
                // In the stub only the program list and the params string shape each path; the
                // user type and user code play no part.
                Assert.Equal(new object[] { "programs/P01.exe -x", "programs/P02.exe -x" }, (object[])dataOut);
            }
        }

        [Fact]
        public void GenerarRMT_NumbersFollowEachOther()
        {
            using (KIgHisto client = server.Login())
            {
                // GenerarRMT returns the list's length after the add, and that list is shared by
                // all sessions, so only the step between two calls is checked.
                int first = client.GenerarRMT(new object[] { "r1" });
                Assert.Equal(first + 1, client.GenerarRMT(new object[] { "r2" }));
            }
        }

        [Fact]
        public void EjecutarSQL_ReturnsOutDataAndErrorText()
        {
            using (KIgHisto client = server.Login())
            {
                object dataOut;
                string error;
                // The stub echoes the items back and returns their count, 2.
                Assert.Equal(2, client.EjecutarSQL(new object[] { "SELECT 1", 4 }, out dataOut, out error));
                Assert.Equal(new object[] { "SELECT 1", 4 }, (object[])dataOut);
                Assert.Equal("", error);
            }
        }

        [Fact]
        public void Errors_ReachTheCallerAsComException()
        {
            using (KIgHisto client = server.Connect())
            {
                object dataOut;
                string error;
                // Connect does no login, so RequireUser's fault comes back with its text inside
                // the COMException message.
                Assert.Contains("No user has logged in", Assert.Throws<COMException>(() => client.Generic(new object[] { "a" }, out dataOut)).Message);
                client.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error);
                int recsOut;
                object parameters = "", owner = "";
                // GetRecords never creates a provider, so an unknown name faults with "Provider
                // Missing does not exist".
                Assert.Contains("Provider Missing does not exist", Assert.Throws<COMException>(() => client.AS_GetRecords("Missing", 0, out recsOut, 0, "", ref parameters, ref owner)).Message);
                // A plain string where an array of items is expected also ends in a COMException.
                Assert.Throws<COMException>(() => client.EjecutarSQL("SELECT 1", out dataOut, out error));
            }
            using (KIgHisto client = new KIgHisto())
            {
                // With Set_Appserver never called, the call fails and the NullReferenceException
                // text is carried in the COMException.
                Assert.Contains("NullReferenceException", Assert.Throws<COMException>(() => client.BuscarFechaServidor()).Message);
            }
        }

        [Fact]
        public void ServerRestart_RetryingCallsReconnectAndOthersReport()
        {
            // All five sessions belong to the old server process and break when it is killed.
            KIgHisto records = server.Login(), sql = server.Login(), request = server.Login(), login = server.Login(), apply = server.Login();
            // The new process starts with no providers, no RMTs and no sessions; only the user
            // list from its arguments is back.
            server.Restart();
            int count;
            object owner = "", parameters = "", dataOut;
            string error;
            // Kept open until the end: under Mono, a session closed just before a reconnect can
            // make the restarted server drop that reconnect.
            KIgHisto writer = server.Login();
            writer.AS_ApplyUpdates("Restart", new byte[] { 9 }, 0, out count, ref owner);

            // Calls that change data reconnect but are not sent again, as they may already have run.
            Assert.Throws<COMException>(() => apply.AS_ApplyUpdates("Restart", new byte[] { 5 }, 0, out count, ref owner));
            // This call succeeds on the new server, where RequireUser needs a login, so the
            // reconnect also logs the session in again. The result {9} without 5 shows that
            // apply's packet never reached the server.
            Assert.Equal(new byte[] { 9 }, records.AS_GetRecords("Restart", 0, out count, 0, "", ref parameters, ref owner));
            Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            // The failed call still left a new connection behind, so the same call now runs and
            // echoes its one item.
            Assert.Equal(1, sql.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])dataOut);
            // AS_DataRequest is not sent again either; the broken session yields a COMException
            // with the text the test matches.
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => request.AS_DataRequest("Restart", DBNull.Value)).Message);
            // ProgramLogin on the broken session does not throw; it reports the failure as 1 with
            // a non-empty error, although these credentials are valid.
            Assert.Equal(1, login.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.NotEmpty(error);
            foreach (KIgHisto client in new[] { writer, records, sql, request, login, apply })
                client.Dispose();
        }
    }
}
