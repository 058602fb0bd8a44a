// Stand-in for the KIgHisto application server: it is not the real server, which holds providers
// and a database that can't be had here. It answers each call of IKIgHistoWCF from what the call
// sends and from what it holds in memory, so that every call of KIgHisto can run.
// Start: mono KIgHistoServer.exe PORT USER=PASSWORD [USER=PASSWORD ...]
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Xml;
using KIgHistoBD.ServiceReference;

namespace KIgHistoServer
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class Server : IKIgHistoWCF
    {
        static readonly Dictionary<string, string> Users = new Dictionary<string, string>();
        static readonly Dictionary<string, List<byte[]>> Providers = new Dictionary<string, List<byte[]>>();
        static readonly List<object[]> Rmts = new List<object[]>();

        string user;
        object company;

        static void Main(string[] args)
        {
            foreach (string pair in args.Skip(1))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                Users[parts[0]] = parts[1];
            }
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
            ServiceHost host = new ServiceHost(typeof(Server), new Uri("net.tcp://127.0.0.1:" + args[0] + "/"));
            host.AddServiceEndpoint(typeof(IKIgHistoWCF), binding, typeof(IKIgHistoWCF).Name);
            host.Open();
            Console.WriteLine("KIgHistoServer listening on " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        void RequireUser()
        {
            if (user == null)
                throw new FaultException("No user has logged in on this session");
        }

        static List<byte[]> Provider(string name, bool create)
        {
            lock (Providers)
            {
                List<byte[]> packets;
                if (!Providers.TryGetValue(name, out packets))
                {
                    if (!create)
                        throw new FaultException("Provider " + name + " does not exist");
                    Providers[name] = packets = new List<byte[]>();
                }
                return packets;
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            RequireUser();
            List<byte[]> packets = Provider(ProviderName, true);
            lock (packets)
                packets.Add((byte[])Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RequireUser();
            List<byte[]> packets = Provider(ProviderName, false);
            lock (packets)
            {
                byte[][] taken = (Count > 0 ? packets.Take(Count) : packets).ToArray();
                RecsOut = taken.Length;
                return taken.SelectMany(p => p).ToArray();
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            RequireUser();
            return string.Join(";", Data);
        }

        public object AS_GetProviderNames()
        {
            RequireUser();
            lock (Providers)
                return string.Join(";", Providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            RequireUser();
            List<byte[]> packets = Provider(ProviderName, false);
            lock (packets)
                return packets.Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            RequireUser();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            RequireUser();
            List<byte[]> packets = Provider(ProviderName, true);
            lock (packets)
                packets.Add(Encoding.UTF8.GetBytes(CommandText));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = (string)pDataIN[0];
            string password;
            if (Users.TryGetValue(name, out password) && password == (string)pDataIN[1])
            {
                user = name;
                pDataOUT = new object[] { name };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Login refused for user " + name;
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            RequireUser();
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            RequireUser();
            Console.WriteLine(user + " left program " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            RequireUser();
            pDataOUT = pArrPrograma.Select(p => (object)("programs/" + p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            RequireUser();
            lock (Rmts)
            {
                Rmts.Add(pDataIN);
                return Rmts.Count;
            }
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            RequireUser();
            company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            RequireUser();
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }
    }
}
