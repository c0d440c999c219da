using System;
using System.Runtime.InteropServices;
using Xunit;

namespace AppServerBridge.Tests
{
    /// <summary>
    /// IClassFixture makes xUnit build one StandIn before the first test of this class, pass it to
    /// every test instance's constructor, and dispose it after the last test.
    /// </summary>
    public class AppServerComClientTests : IClassFixture<StandIn>
    {
        private readonly StandIn server;

        public AppServerComClientTests(StandIn server)
        {
            this.server = server;
        }

        private static AppServerComClient LoggedIn(StandIn standIn, string user)
        {
            AppServerComClient client = new AppServerComClient();
            client.Set_Appserver("localhost", standIn.Port);
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { user }, out dataOut, out error));
            return client;
        }

        [Fact]
        public void Set_Appserver_reaches_the_server_at_host_and_port()
        {
            using (AppServerComClient client = LoggedIn(server, "connect-user"))
            {
                server.WaitFor("ProgramLogin user=none [\"connect-user\"]");
            }
        }

        [Fact]
        public void ProgramLogin_returns_0_and_the_server_data()
        {
            using (AppServerComClient client = new AppServerComClient())
            {
                client.Set_Appserver("localhost", server.Port);
                object dataOut;
                string error;
                Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
                Assert.Equal(new object[] { "ana" }, dataOut);
                Assert.Equal("", error);
            }
        }

        [Fact]
        public void ProgramLogin_without_a_user_returns_1_and_the_error_text()
        {
            using (AppServerComClient client = new AppServerComClient())
            {
                client.Set_Appserver("localhost", server.Port);
                object dataOut;
                string error;
                Assert.Equal(1, client.ProgramLogin(new object[] { "" }, out dataOut, out error));
                Assert.Equal("A user is required to log in", error);
            }
        }

        [Fact]
        public void AS_ApplyUpdates_answers_DBNull_for_a_null_answer()
        {
            using (AppServerComClient client = LoggedIn(server, "ana"))
            {
                object ownerData = null;
                int errorCount;
                Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("apply", new object[] { "1", "Ana" }, 0, out errorCount, ref ownerData));
                Assert.Equal(0, errorCount);
                server.WaitFor("AS_ApplyUpdates user=ana [\"apply\",[\"1\",\"Ana\"],0,null]");
            }
        }

        [Fact]
        public void AS_ApplyUpdates_that_times_out_is_not_applied_again()
        {
            using (AppServerComClient client = LoggedIn(server, "ana"))
            {
                object ownerData = null;
                object parameters = DBNull.Value;
                int errorCount;
                int recsOut;
                // From here each call on the client's channel reaches the server and then throws
                // TimeoutException, as if its answer came late.
                LateAnswers.Put(client);
                Assert.Throws<COMException>(() => client.AS_ApplyUpdates("timeout", new object[] { "1", "Ana" }, 0, out errorCount, ref ownerData));
                Assert.Equal(new object[] { new object[] { "1", "Ana" } }, client.AS_GetRecords("timeout", -1, out recsOut, 0, null, ref parameters, ref ownerData));
            }
        }

        [Fact]
        public void AS_GetRecords_fetches_the_applied_rows_and_honours_Count()
        {
            using (AppServerComClient client = LoggedIn(server, "ana"))
            {
                object ownerData = null;
                object parameters = DBNull.Value;
                int errorCount;
                int recsOut;
                // Two applies leave two rows in order: Count -1 gives both with RecsOut 2, and
                // Count 1 gives only the first with RecsOut 1.
                client.AS_ApplyUpdates("records", new object[] { "1", "Ana" }, 0, out errorCount, ref ownerData);
                client.AS_ApplyUpdates("records", new object[] { "2", "Berta" }, 0, out errorCount, ref ownerData);
                Assert.Equal(new object[] { new object[] { "1", "Ana" }, new object[] { "2", "Berta" } }, client.AS_GetRecords("records", -1, out recsOut, 0, null, ref parameters, ref ownerData));
                Assert.Equal(2, recsOut);
                Assert.Equal(new object[] { new object[] { "1", "Ana" } }, client.AS_GetRecords("records", 1, out recsOut, 0, null, ref parameters, ref ownerData));
                Assert.Equal(1, recsOut);
            }
        }

        [Fact]
        public void AS_GetRecords_sends_null_CommandText_as_empty_DBNull_Params_as_empty_and_wraps_one_value()
        {
            using (AppServerComClient client = LoggedIn(server, "ana"))
            {
                object ownerData = null;
                object parameters = DBNull.Value;
                int recsOut;
                client.AS_GetRecords("convert-null", -1, out recsOut, 0, null, ref parameters, ref ownerData);
                // The log shows the null CommandText arriving as "" and the DBNull Params as [""],
                // and the ref parameters come back to the host as "".
                server.WaitFor("AS_GetRecords user=ana [\"convert-null\",-1,0,\"\",[\"\"],null]");
                Assert.Equal("", parameters);
                // A single value that is not an array is expected to reach the server wrapped in
                // one, as ["7"].
                parameters = "7";
                client.AS_GetRecords("convert-one", -1, out recsOut, 0, "sql", ref parameters, ref ownerData);
                server.WaitFor("AS_GetRecords user=ana [\"convert-one\",-1,0,\"sql\",[\"7\"],null]");
            }
        }

        [Fact]
        public void AS_GetProviderNames_names_the_providers_with_rows()
        {
            using (AppServerComClient client = LoggedIn(server, "ana"))
            {
                object ownerData = null;
                int errorCount;
                client.AS_ApplyUpdates("names", new object[] { "1" }, 0, out errorCount, ref ownerData);
                Assert.Contains("names", ((string)client.AS_GetProviderNames()).Split(','));
            }
        }

        [Fact]
        public void AS_DataRequest_sends_DBNull_as_an_empty_string()
        {
            using (AppServerComClient client = LoggedIn(server, "ana"))
            {
                Assert.Equal(new object[] { "" }, client.AS_DataRequest("data", DBNull.Value));
                Assert.Equal(new object[] { "a", "b" }, client.AS_DataRequest("data", new object[] { "a", "b" }));
            }
        }

        [Fact]
        public void AS_GetParams_answers_the_server_params()
        {
            using (AppServerComClient client = LoggedIn(server, "ana"))
            {
                object ownerData = "owner";
                Assert.Equal("owner", client.AS_GetParams("params", ref ownerData));
            }
        }

        [Fact]
        public void AS_RowRequest_answers_the_server_row()
        {
            using (AppServerComClient client = LoggedIn(server, "ana"))
            {
                object ownerData = null;
                Assert.Equal(new object[] { "1", "Ana" }, client.AS_RowRequest("rows", new object[] { "1", "Ana" }, 2, ref ownerData));
            }
        }

        [Fact]
        public void AS_Execute_reaches_the_server()
        {
            using (AppServerComClient client = LoggedIn(server, "ana"))
            {
                object parameters = "p";
                object ownerData = null;
                client.AS_Execute("execute", "update x", ref parameters, ref ownerData);
                server.WaitFor("AS_Execute user=ana [\"execute\",\"update x\",\"p\",null]");
            }
        }

        [Fact]
        public void Generic_sends_DBNull_as_an_empty_string()
        {
            using (AppServerComClient client = LoggedIn(server, "ana"))
            {
                object dataOut;
                Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "" }, dataOut);
                Assert.Equal(2, client.Generic(new object[] { "a", "b" }, out dataOut));
                Assert.Equal(new object[] { "a", "b" }, dataOut);
            }
        }

        [Fact]
        public void BuscarFechaServidor_answers_the_server_date()
        {
            using (AppServerComClient client = LoggedIn(server, "ana"))
            {
                Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void ActualizarSalidas_reaches_the_server()
        {
            using (AppServerComClient client = LoggedIn(server, "ana"))
            {
                client.ActualizarSalidas("PRG-EXIT");
                server.WaitFor("ActualizarSalidas user=ana [\"PRG-EXIT\"]");
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_answers_the_server_paths()
        {
            using (AppServerComClient client = LoggedIn(server, "ana"))
            {
                object dataOut;
                client.BuscarPathProgramaArreglo(new object[] { "PRG1", "PRG2" }, "params", "A", "ana", out dataOut);
                Assert.Equal(new object[] { "PRG1", "PRG2" }, dataOut);
            }
        }

        [Fact]
        public void GenerarRMT_answers_the_server_result()
        {
            using (AppServerComClient client = LoggedIn(server, "ana"))
            {
                Assert.Equal(3, client.GenerarRMT(new object[] { "a", "b", "c" }));
            }
        }

        [Fact]
        public void AsignaEmpresa_reaches_the_server()
        {
            using (AppServerComClient client = LoggedIn(server, "ana"))
            {
                client.AsignaEmpresa(new object[] { "EMP-7" });
                server.WaitFor("AsignaEmpresa user=ana [\"EMP-7\"]");
            }
        }

        [Fact]
        public void EjecutarSQL_answers_the_server_result()
        {
            using (AppServerComClient client = LoggedIn(server, "ana"))
            {
                object dataOut;
                string error;
                Assert.Equal(0, client.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
                Assert.Equal(new object[] { "select 1" }, dataOut);
                Assert.Equal("", error);
            }
        }

        [Fact]
        public void EjecutarSQL_that_times_out_is_not_executed_again()
        {
            using (AppServerComClient client = LoggedIn(server, "ana"))
            {
                object dataOut;
                string error;
                // As in the apply timeout test, the call reaches the server before the
                // delayed-answer exception is thrown.
                LateAnswers.Put(client);
                Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "insert 2" }, out dataOut, out error));
                server.WaitFor("EjecutarSQL user=ana [\"insert 2\"]");
            }
        }

        [Fact]
        public void ManageTransaction_answers_the_server_result()
        {
            using (AppServerComClient client = LoggedIn(server, "ana"))
            {
                object dataOut;
                string error;
                Assert.Equal(0, client.ManageTransaction(new object[] { "commit" }, out dataOut, out error));
                Assert.Equal(new object[] { "commit" }, dataOut);
                Assert.Equal("", error);
            }
        }

        [Fact]
        public void A_server_fault_reaches_the_host_as_a_COMException_with_its_message()
        {
            using (AppServerComClient client = new AppServerComClient())
            {
                client.Set_Appserver("localhost", server.Port);
                COMException error = Assert.Throws<COMException>(() => client.BuscarFechaServidor());
                Assert.Equal("No session is open: log in first", error.Message);
            }
        }

        [Fact]
        public void After_the_session_drops_a_call_reconnects_logs_in_again_and_retries()
        {
            StandIn first = new StandIn();
            string port = first.Port;
            using (AppServerComClient client = LoggedIn(first, "recover-user"))
            {
                first.Dispose();
                using (StandIn second = new StandIn(port))
                {
                    object ownerData = null;
                    object parameters = DBNull.Value;
                    int recsOut;
                    // The new process starts with an empty row dictionary, so the empty answer
                    // shows the call was served by it.
                    Assert.Equal(new object[0], client.AS_GetRecords("recover", -1, out recsOut, 0, null, ref parameters, ref ownerData));
                    second.WaitFor("ProgramLogin user=none [\"recover-user\"]");
                    second.WaitFor("AS_GetRecords user=recover-user [\"recover\"");
                }
            }
        }

        [Fact]
        public void Dispose_closes_the_channel()
        {
            // There is no using block because Dispose itself is under test, and any later call
            // must fail as a COMException.
            AppServerComClient client = LoggedIn(server, "ana");
            client.Dispose();
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        }
    }
}
