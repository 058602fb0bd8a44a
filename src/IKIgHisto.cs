using System;
using System.Runtime.InteropServices;

namespace KIgHistoBD
{
    /// <summary>
    /// COM contract for the methods outside the provider interface; late-bound clients depend on
    /// its GUID, so changing it breaks existing registrations.
    /// </summary>
    [ComVisible(true)]
    [Guid("02152B20-494E-4A89-97EF-B70F758ED38F")]
    public interface IKIgHisto
    {
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// Returns the service's login code; a transport failure is reported through p_txtError
        /// with a 1 result instead of an exception.
        /// </summary>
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
