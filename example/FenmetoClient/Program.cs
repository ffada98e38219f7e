// The library's example: connects to the Fenmeto server, logs an activity, invokes the adapter
// procedure named on the command line with the parameters given there, and prints each answer.
// Usage: FenmetoClient <adapter> <procedure> [parameters...]
using System;
using System.Linq;
using System.Threading;
using IBM.Fenmeto;

namespace FenmetoClient
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            WLClient client = WLClient.getInstance();
            if (!new PrintingListener("connect").Run(listener => client.connect(listener)))
            {
                return 1;
            }
            client.logActivity("FenmetoClient invoked " + string.Join(" ", args.Take(2)));
            WLProcedureInvocationData invocationData = new WLProcedureInvocationData(args[0], args[1]);
            invocationData.setParameters(args.Skip(2).ToArray<object>());
            return new PrintingListener("invokeProcedure").Run(listener => client.invokeProcedure(invocationData, listener, null)) ? 0 : 1;
        }

        private class PrintingListener : WLResponseListener
        {
            private readonly string call;
            private readonly ManualResetEventSlim answered = new ManualResetEventSlim();
            private bool succeeded;

            public PrintingListener(string call)
            {
                this.call = call;
            }

            // Makes the call and waits for its answer; true when it succeeded.
            public bool Run(Action<WLResponseListener> makeCall)
            {
                makeCall(this);
                if (!answered.Wait(TimeSpan.FromSeconds(30)))
                {
                    Console.WriteLine(call + ": no answer from " + WLClient.getInstance().getConfig().getAppURL());
                }
                return succeeded;
            }

            public void onSuccess(WLResponse response)
            {
                Console.WriteLine(call + ": " + (int)response.getStatus() + " " + response.getResponseText());
                succeeded = true;
                answered.Set();
            }

            public void onFailure(WLFailResponse response)
            {
                Console.WriteLine(call + " failed: " + response.getErrorCode().toString() + " " + response.getErrorMsg() + " " + response.getResponseText());
                answered.Set();
            }
        }
    }
}
