// Stand-in for the Kactus application server, not the real one: it hosts the IAppServerService contract
// over net.tcp so that AppServerComClient can be run here. Every answer is computed from what the call
// sends; rows applied with AS_ApplyUpdates are kept in memory for the life of the process.
// Run with mono: mono AppServer.exe PORT
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;
using AppServerBridge.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServerService : IAppServerService
    {
        private static readonly Dictionary<string, List<object>> rows = new Dictionary<string, List<object>>();
        private string user;

        private void Call(string operation, params object[] arguments)
        {
            Console.WriteLine(operation + " user=" + (user ?? "none") + " " + Show(arguments));
            if (user == null && operation != "ProgramLogin")
            {
                throw new FaultException("No session is open: log in first");
            }
        }

        private static string Show(object value)
        {
            object[] items = value as object[];
            if (items != null)
            {
                return "[" + string.Join(",", items.Select(Show)) + "]";
            }
            if (value is string)
            {
                return "\"" + value + "\"";
            }
            return value == null ? "null" : value.ToString();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("ProgramLogin", pDataIN);
            string name = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(name))
            {
                pDataOUT = new object[0];
                pStError = "A user is required to log in";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (rows)
            {
                if (!rows.ContainsKey(ProviderName))
                {
                    rows[ProviderName] = new List<object>();
                }
                rows[ProviderName].Add(Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object[] records;
            lock (rows)
            {
                List<object> kept;
                records = rows.TryGetValue(ProviderName, out kept) ? kept.ToArray() : new object[0];
            }
            if (Count != -1 && Count < records.Length)
            {
                records = records.Take(Count).ToArray();
            }
            RecsOut = records.Length;
            return records;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            lock (rows)
            {
                return string.Join(",", rows.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName, OwnerData);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public int ManageTransaction(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Call("ManageTransaction", pDataIn);
            pDataOut = pDataIn;
            pStError = "";
            return 0;
        }
    }

    // Mono's dispatcher ignores [ServiceKnownType] on synchronous operations: this serializer knows object[].
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        public KnownTypesBehavior(OperationDescription operation) : base(operation)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, new List<Type>(knownTypes) { typeof(object[]) });
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, new List<Type>(knownTypes) { typeof(object[]) });
        }
    }

    // Under Mono a fault reaches a net.tcp client only when it is built here, answering the request's MessageId.
    public class FaultBehavior : IServiceBehavior, IErrorHandler
    {
        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(this);
            }
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
        {
        }

        public void Validate(ServiceDescription description, ServiceHostBase host)
        {
        }

        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message), null);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            string address = "net.tcp://localhost:" + args[0] + "/";
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), address);
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation));
            }
            host.Description.Behaviors.Add(new FaultBehavior());
            host.Open();
            Console.WriteLine("AppServer stand-in listening on " + address);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
