// Does what the Delphi client of Kactus does with KBeTicsoBD.KBeTicso: connects, logs in, and calls each
// Kactus and MIDAS member once through the interfaces that COM hands it.
// dotnet run --project example -- SERVER PORT USER PASSWORD
using System;
using System.Runtime.InteropServices;
using KBeTicsoBD;
using Midas;

namespace Ejemplo
{
    public static class Program
    {
        /// <summary>
        /// Prints the label and the call's result through Texto; a COMException is printed instead
        /// so one failing member does not stop the rest, while any other exception still ends the
        /// program.
        /// </summary>
        private static void Llamar(string nombre, Func<object> llamada)
        {
            try
            {
                Console.WriteLine(nombre + ": " + Texto(llamada()));
            }
            catch (COMException ex)
            {
                Console.WriteLine(nombre + ": COMException " + ex.Message);
            }
        }

        /// <summary>
        /// Bytes print as hex pairs, e.g. {1,2,3} gives "bytes 01-02-03"; object arrays print
        /// recursively, e.g. {"a",1} gives "[a, 1]"; anything else goes through Convert.ToString,
        /// which gives "" for null.
        /// </summary>
        private static string Texto(object valor)
        {
            if (valor is byte[])
                return "bytes " + BitConverter.ToString((byte[])valor);
            if (valor is object[])
                return "[" + string.Join(", ", Array.ConvertAll((object[])valor, Texto)) + "]";
            return valor is DBNull ? "DBNull" : Convert.ToString(valor);
        }

        public static int Main(string[] args)
        {
            KBeTicso objeto = new KBeTicso();
            // Both interface variables refer to this one object, so the MIDAS calls go through the
            // same instance that logged in.
            IKBeTicso kactus = objeto;
            IAppServer midas = objeto;
            // owner and parametros are overwritten by the ref calls; codigo starts at -1 so a
            // login that throws still counts as failed.
            object datos = null, owner = "", parametros = DBNull.Value;
            string error = null;
            int errores = 0, registros = 0, codigo = -1;

            // Needs four arguments (server, port, user, password); with fewer, an uncaught
            // IndexOutOfRangeException ends the program.
            kactus.Set_Appserver(args[0], args[1]);
            // The lambda stores the code as a side effect while Llamar prints it.
            Llamar("ProgramLogin", () => codigo = kactus.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error));
            Console.WriteLine("  datos: " + Texto(datos) + "  error: " + error);
            // Exit code 1 covers both a rejected login and one that threw.
            if (codigo != 0)
            {
                objeto.Dispose();
                return 1;
            }

            // errores is read inside the same lambda, after the call has set it.
            Llamar("AS_ApplyUpdates", () => Texto(midas.AS_ApplyUpdates("dspClientes", new byte[] { 1, 2, 3 }, -1, out errores, ref owner)) + "  ErrorCount: " + errores);
            Llamar("AS_GetProviderNames", () => midas.AS_GetProviderNames());
            Llamar("AS_GetParams", () => midas.AS_GetParams("dspClientes", ref owner));
            Llamar("AS_GetRecords", () => Texto(midas.AS_GetRecords("dspClientes", -1, out registros, 0, "SELECT * FROM CLIENTES", ref parametros, ref owner))
                + "  RecsOut: " + registros + "  OwnerData: " + owner);
            Llamar("AS_RowRequest", () => midas.AS_RowRequest("dspClientes", "fila 1", 2, ref owner) + "  OwnerData: " + owner);
            Llamar("AS_DataRequest", () => midas.AS_DataRequest("dspClientes", new object[] { "a", 1 }));
            // AS_Execute returns nothing, so the lambda returns a string for Llamar to print;
            // ActualizarSalidas and AsignaEmpresa are handled the same way.
            Llamar("AS_Execute", () => { midas.AS_Execute("dspClientes", "DELETE FROM CLIENTES", ref parametros, ref owner); return "OwnerData: " + owner; });
            Llamar("Generic", () => kactus.Generic(new object[] { "consulta", 7 }, out datos) + "  datos: " + Texto(datos));
            Llamar("BuscarFechaServidor", () => kactus.BuscarFechaServidor());
            Llamar("ActualizarSalidas", () => { kactus.ActualizarSalidas("NMNOMINA"); return "hecho"; });
            // The user name from the command line is passed as the user code.
            Llamar("BuscarPathProgramaArreglo", () => { kactus.BuscarPathProgramaArreglo(new object[] { "NMNOMINA", "BIBLIO" }, "/s", "A", args[2], out datos); return datos; });
            Llamar("GenerarRMT", () => kactus.GenerarRMT(new object[] { "01", "2026", "12" }));
            Llamar("AsignaEmpresa", () => { kactus.AsignaEmpresa(new object[] { "01" }); return "hecho"; });
            Llamar("EjecutarSQL", () => kactus.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error) + "  datos: " + Texto(datos) + "  error: " + error);
            objeto.Dispose();
            return 0;
        }
    }
}
