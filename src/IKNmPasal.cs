using System;
using KNmPasalBD;
using System.Runtime.InteropServices;




namespace KNmPasalBD
{
    [Guid("30596D0F-C2CF-4475-AF10-932BEC6A9CA2")]
    [ComVisible(true)]
    public interface IKNmPasal
    {

        /// <summary>
        /// Declaracion de Métodos GENERALES
        /// </summary>
        void Set_Appserver(string valueA, string valueB);

        /// <summary>
        /// Método para pasar la autenticación de los usuarios
        /// </summary>
        /// <returns>Retorna... Cod validación: 1= Error q está en p_txtError. 0= Todo Correcto.</returns>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        /// <summary>
        /// Generic passthrough. The return code comes from the service.
        /// </summary>
        int Generic(object pDataIN, out object pDataOUT);

        /// <summary>
        /// Returns the server's date, not the client's.
        /// </summary>
        DateTime BuscarFechaServidor();

        /// <summary>
        /// Método para buscar Act las Salidas del Sistema
        /// </summary>
        void ActualizarSalidas(String pStCodProg);

        /// <summary>
        /// Método para buscar el Path del Programa dependiendo del Codigo de Programa &
        /// Rellenar Arreglo como un String
        /// </summary>
        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua,
                                                String pStCodUsua, out Object pDataOUT);

        /// <summary>
        /// Input must be an object array.
        /// </summary>
        int GenerarRMT(Object pDataIN);

        void AsignaEmpresa(Object pDataIN);

        /// <summary>
        /// Returns the service's result code. Error text comes back in pStError.
        /// </summary>
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }
}
