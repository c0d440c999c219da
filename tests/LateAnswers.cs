using System;
using System.Reflection;
using AppServerBridge.ServiceReference;

namespace AppServerBridge.Tests
{
    // Put in place of a client's channel: passes each call on to the server, then throws as a call whose
    // answer came after its timeout.
    public class LateAnswers : DispatchProxy
    {
        private IAppServerService server;

        public static void Put(AppServerComClient client)
        {
            // This relies on the private field named com. If it is renamed, GetField gives null
            // and Put throws.
            FieldInfo com = typeof(AppServerComClient).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance);
            LateAnswers late = (LateAnswers)Create<IAppServerService, LateAnswers>();
            late.server = (IAppServerService)com.GetValue(client);
            com.SetValue(client, late);
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            // The call goes through first, so the server has acted before the client sees the
            // timeout.
            method.Invoke(server, args);
            throw new TimeoutException("The answer came after the call's timeout");
        }
    }
}
