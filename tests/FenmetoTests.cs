/*
 * These tests run the client library's connect, procedure invocation, activity logging and global
 * header jobs against a server replacement started once in the static constructor. They then read
 * back what that server recorded: headers, provisioned devices and activities. WLClient is a
 * shared singleton, and Connected connects it only while it is not initialized, so most tests
 * reuse one session. Listener turns the callback answer into a value awaited for up to 20 seconds,
 * and Invoke builds the invocation data, connects if needed and waits for the reply. One test
 * replaces the static server with a restarted one, which later tests then use.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using IBM.Fenmeto;
using Microsoft.Phone.Info;
using Xunit;

namespace Tests
{
    // The library's jobs, through WLClient against the Fenmeto server replacement, started once
    // for the run. The tests of this class run one after another.
    public class FenmetoTests
    {
        /// <summary>
        /// The properties file is read from the test output folder, and the server and its
        /// restarted replacement are both built from it.
        /// </summary>
        private static readonly string propertiesPath = Path.Combine(AppContext.BaseDirectory, "wlclient.properties");
        /// <summary>
        /// Not readonly, because the restart test assigns a new server here.
        /// </summary>
        private static FenmetoServer.Server server = new FenmetoServer.Server(propertiesPath);

        static FenmetoTests()
        {
            server.Start();
        }

        private class Listener : WLResponseListener
        {
            private readonly TaskCompletionSource<WLResponse> answer = new TaskCompletionSource<WLResponse>();

            /// <summary>
            /// Success and failure complete the same task; TrySetResult keeps the first answer and
            /// ignores any later one.
            /// </summary>
            public void onSuccess(WLResponse response) => answer.TrySetResult(response);

            public void onFailure(WLFailResponse response) => answer.TrySetResult(response);

            public WLResponse Answer()
            {
                // Fails the test instead of waiting forever when no callback arrives.
                Assert.True(answer.Task.Wait(TimeSpan.FromSeconds(20)), "no answer in time");
                return answer.Task.Result;
            }
        }

        // A response whose text is read for JSON as the library reads a server's reply.
        private class ResponseText : WLResponse
        {
            public ResponseText(string text) : base(HttpStatusCode.OK, text, new WLRequestOptions())
            {
                // Runs the library's JSON parsing on the text, as it does for a server reply.
                responseTextToJSON(text);
            }
        }

        private static WLClient Connected()
        {
            WLClient client = WLClient.getInstance();
            // Skipping connect when already initialized avoids a second connect, which the library
            // refuses while one is in progress.
            if (!client.isInitialized)
            {
                var listener = new Listener();
                client.connect(listener);
                listener.Answer();
            }
            return client;
        }

        private static WLResponse Invoke(string adapter, string procedure, params object[] parameters)
        {
            var invocationData = new WLProcedureInvocationData(adapter, procedure);
            invocationData.setParameters(parameters);
            var listener = new Listener();
            Connected().invokeProcedure(invocationData, listener, null);
            return listener.Answer();
        }

        [Fact]
        public void ConfigGivesTheAppUrlFromTheShippedProperties()
        {
            // The URL is composed from the shipped properties: host, port, context, app BackEnd
            // and environment windowsphone8.
            Assert.Equal("http://127.0.0.1:10080/fenmeto/apps/services/api/BackEnd/windowsphone8/", WLConfig.getWLConfig().getAppURL());
        }

        [Fact]
        public void ConnectAnswersTheAntiXsrfChallengeAndRefusesASecondConnectMeanwhile()
        {
            WLClient client = WLClient.getInstance();
            var listener = new Listener();
            client.connect(listener);
            // The second connect comes before the first has answered, so it is refused at once.
            var refused = Assert.Throws<FenmetoException>(() => client.connect(new Listener()));
            Assert.Equal("Cannot connect while a connect is already in progress.", refused.Message);

            Assert.Equal(HttpStatusCode.OK, listener.Answer().getStatus());
            Assert.True(client.isInitialized);
            // The server's instance id coming back in the WL-Instance-Id header shows the
            // anti-XSRF challenge was answered.
            Assert.Equal(server.InstanceId, server.LastHeaders["WL-Instance-Id"]);
        }

        [Fact]
        public void AStoppedServerGivesAFailureAndARestartedOneIsChallengedAnew()
        {
            Connected();
            server.Stop();
            var listener = new Listener();
            WLClient.getInstance().connect(listener);
            // Assert.Same works because error codes are shared instances; a stopped server yields
            // a WLFailResponse with UNRESPONSIVE_HOST.
            Assert.Same(WLErrorCode.UNRESPONSIVE_HOST, Assert.IsType<WLFailResponse>(listener.Answer()).getErrorCode());

            server = new FenmetoServer.Server(propertiesPath);
            server.Start();
            listener = new Listener();
            WLClient.getInstance().connect(listener);
            Assert.Equal(HttpStatusCode.OK, listener.Answer().getStatus());
            // The new server has its own instance id, so seeing it in the header shows the client
            // answered a fresh challenge.
            Assert.Equal(server.InstanceId, server.LastHeaders["WL-Instance-Id"]);
        }

        [Fact]
        public void ConnectAnswersTheDeviceNoProvisioningChallengeWithTheServersToken()
        {
            Connected();
            // The device id is the Base64 text of the DeviceUniqueId bytes, the key under which
            // the server records provisioning.
            string deviceId = Convert.ToBase64String((byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId"));
            var answer = server.ProvisionedDevices[deviceId];
            Assert.NotNull(answer["token"]);
            Assert.Equal("BackEnd", answer["app"]["id"].GetValue<string>());
            Assert.Equal(deviceId, answer["device"]["id"].GetValue<string>());
        }

        [Fact]
        public void InvokeProcedureGivesTheComputedResult()
        {
            var result = Assert.IsType<WLProcedureInvocationResult>(Invoke("Calculator", "add", 2, "3.5"));
            Assert.True(result.isSuccessful());
            // Mixed parameters are added by the server: 2 plus "3.5" gives a sum of 5.5.
            Assert.Equal(5.5, result.getResult().Value<double>("sum"));
        }

        [Fact]
        public void AnUnsuccessfulProcedureGivesProcedureErrorAndItsErrors()
        {
            var failure = Assert.IsType<WLProcedureInvocationFailResponse>(Invoke("Calculator", "mul", 2));
            Assert.Same(WLErrorCode.PROCEDURE_ERROR, failure.getErrorCode());
            // Calculator.mul is unknown to the server, so the failure carries PROCEDURE_ERROR and
            // the server's error list.
            Assert.Equal(new[] { "Unknown procedure Calculator.mul" }, failure.getProcedureInvocationErrors());
        }

        [Fact]
        public void AnHttpErrorGivesTheErrorCodeAndMessageOfItsBody()
        {
            var failure = Assert.IsType<WLProcedureInvocationFailResponse>(Invoke(null, "add"));
            Assert.Equal(HttpStatusCode.BadRequest, failure.getStatus());
            Assert.Equal("BAD_REQUEST", failure.getErrorCode().toString());
            // A null adapter is rejected with 400, and the error code and message come from the
            // response body.
            Assert.Equal("The request names no adapter or procedure.", failure.getErrorMsg());
        }

        [Fact]
        public void ABodyWithoutAJsonObjectGivesNoResultAndNoErrors()
        {
            var options = new WLRequestOptions();
            Assert.False(new WLProcedureInvocationResult(new WLResponse(HttpStatusCode.OK, "Service Unavailable", options)).isSuccessful());
            Assert.Empty(new WLProcedureInvocationFailResponse(new WLResponse(HttpStatusCode.NotFound, "<h1>Not Found</h1>", options)).getProcedureInvocationErrors());
            // Bodies without a parseable JSON object are handled without throwing: plain text is
            // not successful, HTML gives an empty error list, and truncated JSON gives a null
            // response JSON.
            Assert.Null(new ResponseText("Error {code: 5").getResponseJSON());
        }

        [Fact]
        public void LogActivityReachesTheServer()
        {
            // The Guid makes the activity unique, so an entry from another test cannot satisfy the
            // check.
            string activity = "activity " + Guid.NewGuid();
            Connected().logActivity(activity);
            var waited = Stopwatch.StartNew();
            // logActivity takes no listener, so the server's record is polled every 50 ms for up
            // to 20 seconds.
            while (!server.Activities.Contains(activity) && waited.Elapsed < TimeSpan.FromSeconds(20))
            {
                Thread.Sleep(50);
            }
            Assert.Contains(activity, server.Activities);
        }

        [Fact]
        public void AGlobalHeaderGoesWithEveryRequestUntilRemoved()
        {
            WLClient client = Connected();
            client.addGlobalHeader("X-Test", "on");
            Invoke("Calculator", "add");
            Assert.Equal("on", server.LastHeaders["X-Test"]);

            client.removeGlobalHeader("X-Test");
            Invoke("Calculator", "add");
            // Once removed, the header is absent from the next request and the lookup gives null.
            Assert.Null(server.LastHeaders["X-Test"]);
        }

        [Fact]
        public void CallsAreRefusedBeforeConnectAndWithoutWhatTheyNeed()
        {
            WLClient client = Connected();
            var invocationData = new WLProcedureInvocationData("Calculator", "add");
            // These refusals apply even to a connected client.
            Assert.Equal("Cannot log a null activity.", Assert.Throws<FenmetoException>(() => client.logActivity(null)).Message);
            Assert.Equal("Cannot invoke a procedure without a response listener.",
                Assert.Throws<FenmetoException>(() => client.invokeProcedure(invocationData, null, null)).Message);

            // Marking the shared client unconnected exercises the before-connect checks without
            // disconnecting, and the finally block sets it back so later tests do not reconnect.
            client.isInitialized = false;
            try
            {
                Assert.Equal("Cannot log an activity before the client is connected.",
                    Assert.Throws<FenmetoException>(() => client.logActivity("early")).Message);
                Assert.Equal("Cannot invoke a procedure before the client is connected.",
                    Assert.Throws<FenmetoException>(() => client.invokeProcedure(invocationData, new Listener(), null)).Message);
            }
            finally
            {
                client.isInitialized = true;
            }
        }
    }
}
