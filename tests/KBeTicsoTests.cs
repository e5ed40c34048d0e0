using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Xunit;

namespace KBeTicsoBD.Tests
{
    // Runs the stand-in Kactus application server with mono on a free loopback port, with a certificate
    // for localhost that this user's root store trusts while the tests run.
    public class ServidorKactus : IDisposable
    {
        /// <summary>
        /// Static, so every fixture instance passes the same PFX path to the server; it is written
        /// once in the static constructor and deleted at process exit.
        /// </summary>
        private static readonly string pfx = Path.GetTempFileName();
        /// <summary>
        /// Picked once per instance, so Iniciar after Detener starts the new process on the same
        /// port the client is already set to.
        /// </summary>
        public readonly string Port = PuertoLibre();
        private readonly List<string> lineas = new List<string>();
        private Process proceso;

        /// <summary>
        /// The certificate is valid from a day before to a day after now, and it is exported with
        /// an empty password because the server opens the PFX with "".
        /// </summary>
        static ServidorKactus()
        {
            X509Certificate2 certificado;
            using (RSA clave = RSA.Create(2048))
            using (X509Certificate2 propio = new CertificateRequest("CN=localhost", clave, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)))
            {
                File.WriteAllBytes(pfx, propio.ExportPkcs12(Pkcs12ExportPbeParameters.Pkcs12TripleDesSha1, ""));
                // A separate object loaded from the raw bytes stays usable after the using block
                // disposes propio, and it is the same object that is added to the store and later
                // removed.
                certificado = X509CertificateLoader.LoadCertificate(propio.RawData);
            }
            using (X509Store raiz = new X509Store(StoreName.Root, StoreLocation.CurrentUser, OpenFlags.ReadWrite))
                raiz.Add(certificado);
            // Cleanup is tied to process exit rather than Dispose because the one certificate and
            // PFX serve every ServidorKactus instance.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                using (X509Store raiz = new X509Store(StoreName.Root, StoreLocation.CurrentUser, OpenFlags.ReadWrite))
                    raiz.Remove(certificado);
                File.Delete(pfx);
            };
        }

        public ServidorKactus()
        {
            Iniciar();
        }

        /// <summary>
        /// Binding port 0 makes the OS choose a free port, which is read and then released;
        /// SinServidorEsCOMException uses such a port as one with no listener.
        /// </summary>
        public static string PuertoLibre()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            string port = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            return port;
        }

        public void Iniciar()
        {
            // The parent folder of the test output gives the build configuration, e.g. bin/Debug/
            // followed by the framework folder gives Debug, so the server is run from the matching
            // net48 build four folders up.
            string configuracion = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            string exe = Path.Combine(AppContext.BaseDirectory, "../../../../stubs/KBeTicsoWCF/bin", configuracion, "net48/KBeTicsoWCF.exe");
            proceso = Process.Start(new ProcessStartInfo("mono", exe + " " + Port + " " + pfx) { RedirectStandardOutput = true });
            StreamReader salida = proceso.StandardOutput;
            // The server writes this line only after opening its host and starting its public
            // listener, so returning here means connections can be made.
            if (!salida.ReadLine().Contains("escuchando"))
                throw new InvalidOperationException("el servidor no arrancó");
            // Every later server line is collected under the lock until the process's output ends.
            new Thread(() => { string linea; while ((linea = salida.ReadLine()) != null) lock (lineas) lineas.Add(linea); }) { IsBackground = true }.Start();
        }

        public void EsperarLinea(string linea)
        {
            // Nothing pulses lineas, so each Wait returns after its 100 ms timeout, giving about 5
            // seconds in all; Wait releases the lock meanwhile so the reader thread can add lines.
            for (int i = 0; i < 50; i++)
                lock (lineas)
                    if (lineas.Contains(linea))
                        return;
                    else
                        Monitor.Wait(lineas, 100);
            Assert.Fail("el servidor no escribió " + linea);
        }

        public void Detener()
        {
            // Waiting for exit makes sure the old process is gone before Iniciar starts another on
            // the same port.
            proceso.Kill();
            proceso.WaitForExit();
        }

        public void Dispose()
        {
            Detener();
        }
    }

    /// <summary>
    /// xUnit makes a new instance for each fact but passes all of them the one shared
    /// ServidorKactus; the fields below are only targets for out and ref arguments.
    /// </summary>
    public class KBeTicsoTests : IClassFixture<ServidorKactus>
    {
        private readonly ServidorKactus servidor;
        private object datos, owner = "";
        private string error;
        private int registros;

        public KBeTicsoTests(ServidorKactus servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// Logs in as ana with a non-empty password and fails the fact unless the code is 0; datos
        /// and error keep the login's outputs for the caller to check.
        /// </summary>
        private KBeTicso Conectar(string port)
        {
            KBeTicso kactus = new KBeTicso();
            kactus.Set_Appserver("localhost", port);
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "secreto" }, out datos, out error));
            return kactus;
        }

        [Fact]
        public void SetAppserverYProgramLogin()
        {
            using (KBeTicso kactus = Conectar(servidor.Port))
            {
                Assert.Equal("ana", ((object[])datos)[0]);
                Assert.IsType<DateTime>(((object[])datos)[1]);
                Assert.Equal("", error);

                // A rejected login on the same connection returns code 1 with an empty array and
                // the server's message instead of throwing.
                Assert.Equal(1, kactus.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
                Assert.Empty((object[])datos);
                Assert.Equal("Usuario o clave vacíos", error);
            }
            using (KBeTicso ajeno = new KBeTicso())
            {
                ajeno.Set_Appserver("127.0.0.1", servidor.Port);
                // The certificate names only localhost, so connecting by IP address is expected to
                // fail with a message that names 'localhost'.
                Assert.Contains("'localhost'", Assert.Throws<COMException>(() => ajeno.ProgramLogin(new object[] { "ana", "secreto" }, out datos, out error)).Message);
            }
        }

        [Fact]
        public void MidasLee()
        {
            using (KBeTicso kactus = Conectar(servidor.Port))
            {
                object parametros = new object[] { "p1", "p2" };
                int errores;
                // The server keeps providers in a static dictionary in the shared process, so
                // names stored by other facts may also be listed; hence Contains on the split
                // list.
                kactus.AS_ApplyUpdates("dspLectura", new byte[] { 9, 8 }, -1, out errores, ref owner);

                Assert.Contains("dspLectura", ((string)kactus.AS_GetProviderNames()).Split(','));
                Assert.Equal("dspLectura", kactus.AS_GetParams("dspLectura", ref owner));
                // The server sets RecsOut to the length of Params, so the two-element array gives
                // 2, and it puts CommandText in OwnerData.
                Assert.Equal(new byte[] { 9, 8 }, kactus.AS_GetRecords("dspLectura", -1, out registros, 0, "SELECT 1", ref parametros, ref owner));
                Assert.Equal(2, registros);
                Assert.Equal("SELECT 1", owner);
                Assert.Equal("", parametros);
                Assert.Equal("fila", kactus.AS_RowRequest("dspLectura", "fila", 3, ref owner));
                Assert.Equal(3, owner);
                Assert.Equal("a,1", kactus.AS_DataRequest("dspLectura", new object[] { "a", 1 }));
            }
        }

        [Fact]
        public void MidasEscribe()
        {
            using (KBeTicso kactus = Conectar(servidor.Port))
            {
                object parametros = DBNull.Value;
                int errores = -1;
                // The server returns null here, and the test expects DBNull.Value on the COM side;
                // errores starts at -1 to show that the call sets it to 0.
                Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("dspEscritura", new byte[] { 1, 2, 3 }, -1, out errores, ref owner));
                Assert.Equal(0, errores);
                // Returns the delta that AS_ApplyUpdates stored under the same provider name
                // earlier in this fact.
                Assert.Equal(new byte[] { 1, 2, 3 }, kactus.AS_GetRecords("dspEscritura", -1, out registros, 0, "", ref parametros, ref owner));

                kactus.AS_Execute("dspEscritura", "DELETE FROM T", ref parametros, ref owner);
                Assert.Equal("DELETE FROM T", owner);
            }
        }

        [Fact]
        public void ConversionesDeValoresCOM()
        {
            using (KBeTicso kactus = Conectar(servidor.Port))
            {
                object parametros = DBNull.Value;
                // No delta was stored for this name, so the server returns null and the test
                // expects null here, unlike the DBNull that AS_ApplyUpdates gives; RecsOut of 1
                // shows the server got a one-element Params array for DBNull.
                Assert.Null(kactus.AS_GetRecords("dspNinguno", -1, out registros, 0, null, ref parametros, ref owner));
                Assert.Equal(1, registros);
                Assert.Equal("", owner);
                // A single string is likewise expected to reach the server as a one-element array.
                parametros = "solo";
                kactus.AS_GetRecords("dspNinguno", -1, out registros, 0, "", ref parametros, ref owner);
                Assert.Equal(1, registros);
                Assert.Equal("", kactus.AS_DataRequest("dspNinguno", DBNull.Value));
                // Generic echoes its input and returns its length, so 1 and { "" } show what
                // DBNull.Value arrived as.
                Assert.Equal(1, kactus.Generic(DBNull.Value, out datos));
                Assert.Equal(new object[] { "" }, datos);
            }
        }

        [Fact]
        public void Generic()
        {
            using (KBeTicso kactus = Conectar(servidor.Port))
                Assert.Equal(2, kactus.Generic(new object[] { "x", 5 }, out datos));
            // datos is checked after Dispose; the out value set by the call stays in the field.
            Assert.Equal(new object[] { "x", 5 }, datos);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            using (KBeTicso kactus = Conectar(servidor.Port))
                Assert.InRange(kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas()
        {
            using (KBeTicso kactus = Conectar(servidor.Port))
                kactus.ActualizarSalidas("NMPRUEBA");
            // The call returns nothing, so the server's console line is the only sign it arrived.
            servidor.EsperarLinea("ActualizarSalidas NMPRUEBA");
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            using (KBeTicso kactus = Conectar(servidor.Port))
                kactus.BuscarPathProgramaArreglo(new object[] { "NM", "BI" }, "/s", "A", "ana", out datos);
            Assert.Equal(new object[] { "NM.exe /s", "BI.exe /s" }, datos);
        }

        [Fact]
        public void GenerarRMT()
        {
            using (KBeTicso kactus = Conectar(servidor.Port))
                Assert.Equal(3, kactus.GenerarRMT(new object[] { "01", "2026", "12" }));
        }

        [Fact]
        public void AsignaEmpresa()
        {
            using (KBeTicso kactus = Conectar(servidor.Port))
                kactus.AsignaEmpresa(new object[] { "07" });
            servidor.EsperarLinea("AsignaEmpresa 07");
        }

        [Fact]
        public void EjecutarSQL()
        {
            using (KBeTicso kactus = Conectar(servidor.Port))
                Assert.Equal(0, kactus.EjecutarSQL(new object[] { "SELECT 2" }, out datos, out error));
            Assert.Equal(new object[] { "SELECT 2" }, datos);
            Assert.Equal("", error);
        }

        [Fact]
        public void FalloDelServidorEsCOMExceptionConSuTexto()
        {
            using (KBeTicso kactus = new KBeTicso())
            {
                kactus.Set_Appserver("localhost", servidor.Port);
                // No login was made, so the server throws its "Sesión no iniciada" fault, and the
                // test expects that exact text as the COMException message.
                Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => kactus.BuscarFechaServidor()).Message);
            }
        }

        [Fact]
        public void SinServidorEsCOMException()
        {
            KBeTicso kactus = new KBeTicso();
            // A port that was just released has no listener, so both the login and a later call
            // are expected to fail.
            kactus.Set_Appserver("localhost", ServidorKactus.PuertoLibre());
            Assert.Throws<COMException>(() => kactus.ProgramLogin(new object[] { "ana", "secreto" }, out datos, out error));
            Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
        }

        [Fact]
        public void LlamadaTrasDisposeFalla()
        {
            KBeTicso kactus = Conectar(servidor.Port);
            kactus.Dispose();
            // Expects the message to begin with the name of the exception type.
            Assert.StartsWith("System.ObjectDisposedException", Assert.Throws<COMException>(() => kactus.GenerarRMT(new object[] { "01" })).Message);
        }

        [Fact]
        public void RecuperaLaSesionTrasReiniciarElServidor()
        {
            // Its own server lets this fact restart the process without disturbing the shared one.
            using (ServidorKactus propio = new ServidorKactus())
            using (KBeTicso kactus = Conectar(propio.Port))
            {
                propio.Detener();
                propio.Iniciar();
                // The restarted process has no session, so success here expects KBeTicso to log in
                // again by itself.
                Assert.Equal(1, kactus.GenerarRMT(new object[] { "01" }));
                propio.EsperarLinea("ProgramLogin ana");
            }
        }

        [Fact]
        public void ReloginRechazadoEsCOMExceptionConSuTexto()
        {
            using (ServidorKactus propio = new ServidorKactus())
            using (KBeTicso kactus = Conectar(propio.Port))
            {
                // The last login, with an empty password, is rejected; after the restart the fact
                // expects the reconnection to reuse those credentials and the rejection text to
                // become the COMException message.
                Assert.Equal(1, kactus.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
                propio.Detener();
                propio.Iniciar();
                Assert.Equal("Usuario o clave vacíos", Assert.Throws<COMException>(() => kactus.GenerarRMT(new object[] { "01" })).Message);
            }
        }
    }
}
