// Stand-in for the Kactus application server: hosts IKBeTicsoWCF over net.tcp with TLS, one service instance
// per session, so that KBeTicso's calls can run here. Each answer is computed from the call's input.
// Run by Mono: mono KBeTicsoWCF.exe PORT CERTIFICATE.pfx
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KBeTicsoBD.ServiceReference;

namespace KBeTicsoWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class ServidorKactus : IKBeTicsoWCF
    {
        private static readonly Dictionary<string, object> proveedores = new Dictionary<string, object>();
        private string usuario;

        private void Llamada(string texto)
        {
            Console.WriteLine(texto);
            if (usuario == null)
                throw new FaultException("Sesión no iniciada");
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Llamada("AS_ApplyUpdates " + ProviderName);
            lock (proveedores)
                proveedores[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Llamada("AS_GetRecords " + ProviderName);
            RecsOut = Params == null ? 0 : Params.Length;
            OwnerData = CommandText;
            object datos;
            lock (proveedores)
                proveedores.TryGetValue(ProviderName, out datos);
            return datos;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Llamada("AS_DataRequest " + ProviderName);
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Llamada("AS_GetProviderNames");
            lock (proveedores)
                return string.Join(",", proveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Llamada("AS_GetParams " + ProviderName);
            return ProviderName;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Llamada("AS_RowRequest " + ProviderName);
            OwnerData = RequestType;
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Llamada("AS_Execute " + ProviderName);
            OwnerData = CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : null;
            string clave = pDataIN != null && pDataIN.Length > 1 ? Convert.ToString(pDataIN[1]) : null;
            Console.WriteLine("ProgramLogin " + user);
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(clave))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave vacíos";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { user, DateTime.Now };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Llamada("Generic");
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Llamada("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Llamada("ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Llamada("BuscarPathProgramaArreglo");
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
                pDataOUT[i] = pArrPrograma[i] + ".exe " + pStParams;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Llamada("GenerarRMT");
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Llamada("AsignaEmpresa " + pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Llamada("EjecutarSQL");
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }

    // Mono's faults carry no RelatesTo, so Microsoft's WCF client can't match them to their request:
    // this builds each fault from the exception's message and relates it to the request.
    public class ManejadorErrores : IServiceBehavior, IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message),
                "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }

    // Mono's net.tcp listener offers no TLS upgrade: this takes each session on the public port, answers the
    // framing protocol's upgrade request, runs TLS with the certificate and relays the session to the service.
    public static class FrenteTls
    {
        public static void Atender(TcpListener frente, X509Certificate2 certificado, int puertoInterno)
        {
            while (true)
            {
                TcpClient cliente = frente.AcceptTcpClient();
                new Thread(() => Sesion(cliente, certificado, puertoInterno)) { IsBackground = true }.Start();
            }
        }

        private static void Sesion(TcpClient cliente, X509Certificate2 certificado, int puertoInterno)
        {
            using (cliente)
            using (TcpClient servicio = new TcpClient())
            {
                try
                {
                    NetworkStream red = cliente.GetStream();
                    MemoryStream preambulo = new MemoryStream();
                    int registro;
                    // Version (0), mode (1), via (2) and encoding (3) records go on to the service; a session
                    // that ends its preamble without the upgrade request (9) is closed.
                    while ((registro = red.ReadByte()) != 9)
                    {
                        if (registro < 0 || registro > 3)
                            return;
                        preambulo.WriteByte((byte)registro);
                        Copiar(red, preambulo, registro == 0 ? 2 : registro == 2 ? LeerTamano(red, preambulo) : 1);
                    }
                    Copiar(red, Stream.Null, LeerTamano(red, Stream.Null));
                    red.WriteByte(10);
                    SslStream tls = new SslStream(red);
                    tls.AuthenticateAsServer(certificado);
                    servicio.Connect(IPAddress.Loopback, puertoInterno);
                    NetworkStream interno = servicio.GetStream();
                    preambulo.WriteTo(interno);
                    new Thread(() => Relevar(interno, tls)) { IsBackground = true }.Start();
                    tls.CopyTo(interno);
                }
                catch (Exception)
                {
                }
            }
        }

        private static void Relevar(Stream origen, Stream destino)
        {
            try
            {
                origen.CopyTo(destino);
            }
            catch (Exception)
            {
            }
            destino.Close();
        }

        private static int LeerTamano(Stream red, Stream copia)
        {
            int tamano = 0, b;
            for (int desplazamiento = 0; ; desplazamiento += 7)
            {
                if ((b = red.ReadByte()) < 0)
                    throw new EndOfStreamException();
                copia.WriteByte((byte)b);
                tamano |= (b & 0x7F) << desplazamiento;
                if (b < 0x80)
                    return tamano;
            }
        }

        private static void Copiar(Stream red, Stream copia, int largo)
        {
            byte[] bytes = new byte[largo];
            for (int leidos = 0, n; leidos < largo; leidos += n)
                if ((n = red.Read(bytes, leidos, largo - leidos)) == 0)
                    throw new EndOfStreamException();
            copia.Write(bytes, 0, largo);
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            string direccion = "net.tcp://localhost:" + args[0] + "/IKBeTicsoWCF";
            X509Certificate2 certificado = new X509Certificate2(args[1], "");
            TcpListener frente = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puertoInterno = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            ServiceHost host = new ServiceHost(typeof(ServidorKactus));
            host.AddServiceEndpoint(typeof(IKBeTicsoWCF), new NetTcpBinding(SecurityMode.None), direccion,
                new Uri("net.tcp://localhost:" + puertoInterno + "/IKBeTicsoWCF"));
            host.Description.Behaviors.Add(new ManejadorErrores());
            host.Open();
            frente.Start();
            Console.WriteLine("Servidor Kactus escuchando en " + direccion);
            FrenteTls.Atender(frente, certificado, puertoInterno);
        }
    }
}
