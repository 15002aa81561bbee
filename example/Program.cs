/*
 * Logs in to the application server at the host and port given in the first two arguments, with
 * the user and password in the next two. It then runs the SQL statement in the fifth argument,
 * with any further arguments as its values, and prints each returned row tab-separated; if either
 * call returns 1, it prints that message and exits with 1.
 */
using System;
using System.Linq;
using KNmParreBD;

namespace Ejemplo
{
    /// <summary>
    /// Does the COM caller's part: Ejemplo host port user password sql [values...]
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            var parre = new KNmParre();
            parre.Set_Appserver(args[0], args[1]);
            object login;
            string txtError;
            if (parre.ProgramLogin(new object[] { args[2], args[3] }, out login, out txtError) == 1)
            {
                Console.WriteLine(txtError);
                return 1;
            }
            object filas;
            string stError;
            // Skip(4) puts the statement at index 0 and its values after it, all of them strings,
            // because command-line arguments are strings.
            if (parre.EjecutarSQL(args.Skip(4).ToArray<object>(), out filas, out stError) == 1)
            {
                Console.WriteLine(stError);
                return 1;
            }
            foreach (object[] fila in (object[])filas)
            {
                Console.WriteLine(string.Join("\t", fila));
            }
            parre.Dispose();
            return 0;
        }
    }
}
