/*
 * Declares the COM-visible contract for a client that is first pointed at an application server
 * and then sends it login, generic data, server date, program path, company, RMT and SQL requests.
 */
using System;
using System.Runtime.InteropServices;

namespace KBeTicsoBD
{
	[Guid("EE0E0181-6C3E-4B63-A978-F98F59C1B7A5"),ComVisible(true)]	
    public interface IKBeTicso
	{
        /// <summary>
        /// Must run before the other members, because the implementation builds its channel here.
        /// </summary>
        void Set_Appserver(string servidor, string puerto);

//-------------------PROGRAMA--------------------
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
			

        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN); 
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

	}
}
