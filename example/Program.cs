// Does what the COM host does with KNmPlcoc: Example <host> <port> <user> <password> [sql ...].
// Each sql argument is the SQL, then its values for @p1, @p2, ..., all separated by '|'.
using System;
using KNmPlcocBD;

namespace Example
{
    public class Program
    {
        public static int Main(string[] args)
        {
            var kn = new KNmPlcoc();
            kn.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            if (kn.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine(kn.BuscarFechaServidor());
            for (int i = 4; i < args.Length; i++)
            {
                if (kn.EjecutarSQL(Array.ConvertAll<string, object>(args[i].Split('|'), s => s), out datos, out error) == 1) Console.WriteLine(error);
                else foreach (object[] fila in (object[])datos) Console.WriteLine(string.Join(" | ", fila));
            }
            kn.Dispose();
            return 0;
        }
    }
}
