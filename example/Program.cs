/*
 * Logs in to the application server given on the command line and prints the server date and the
 * provider names. It then fetches every row of one table and prints each row tab-separated. The
 * table is EMPLEADOS unless a fifth argument names another.
 */
using System;
using System.Data;
using System.IO;
using KNmRictsBD;

namespace Example
{
    /// <summary>
    /// Does the legacy caller's part: Example.exe host:port service user password [provider].
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            KNmRicts knmricts = new KNmRicts();
            knmricts.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            // A return of 1 means the login was refused; the server's text is printed and the exit
            // code is 1.
            if (knmricts.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine(knmricts.BuscarFechaServidor());
            Console.WriteLine(knmricts.AS_GetProviderNames());
            int registros;
            object parametros = DBNull.Value;
            object propietario = null;
            DataTable tabla = new DataTable();
            // Count -1 asks for every record. The packet comes back as XML, which ReadXml turns
            // back into rows.
            tabla.ReadXml(new StringReader((string)knmricts.AS_GetRecords(args.Length > 4 ? args[4] : "EMPLEADOS", -1, out registros, 0, "", ref parametros, ref propietario)));
            foreach (DataRow fila in tabla.Rows)
                Console.WriteLine(string.Join("\t", fila.ItemArray));
            knmricts.Dispose();
            return 0;
        }
    }
}
