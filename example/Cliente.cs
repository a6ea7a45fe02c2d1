// Does the part of the desktop client that COM would host: signs in through KNmPasal, prints the
// server's date and runs one SQL statement.
// Use: Cliente.exe HOST PORT USER PASSWORD SQL [VALUE ...]
using System;
using System.Linq;
using KNmPasalBD;

namespace Cliente
{
    public static class Cliente
    {
        public static int Main(string[] args)
        {
            KNmPasal pasal = new KNmPasal();
            pasal.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            if (pasal.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine(pasal.BuscarFechaServidor());
            if (pasal.EjecutarSQL(args.Skip(4).ToArray<object>(), out datos, out error) == 0)
            {
                foreach (object fila in (object[])datos)
                {
                    Console.WriteLine(fila is object[] ? string.Join("\t", (object[])fila) : fila);
                }
            }
            else
            {
                Console.WriteLine(error);
            }
            pasal.Dispose();
            return 0;
        }
    }
}
