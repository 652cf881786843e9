// The COM client's part: creates KFdBanpr by its ProgId, logs in and runs each SQL given.
using System;
using KFdBanprBD;

class Program
{
    static void Main(string[] args)
    {
        // The ProgId must be registered with COM for this late-bound creation to work, and the
        // object must implement IKFdBanpr for the cast to succeed.
        IKFdBanpr banpr = (IKFdBanpr)Microsoft.VisualBasic.Interaction.CreateObject("KFdBanprBD.KFdBanpr");
        // args[0] and args[1] are the server host and port, which the tests pass as "localhost"
        // and the port number.
        banpr.Set_Appserver(args[0], args[1]);
        object dataOut;
        string error;
        int result = banpr.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
        Console.WriteLine("ProgramLogin: " + result + " " + error);
        for (int i = 4; i < args.Length; i++)
        {
            // Each later argument is split on '|'. For example, "INSERT INTO T VALUES (?)|5"
            // becomes {"INSERT INTO T VALUES (?)", "5"}: the SQL text first, then its parameter
            // values, which stay strings.
            result = banpr.EjecutarSQL(Array.ConvertAll(args[i].Split('|'), v => (object)v), out dataOut, out error);
            Console.WriteLine("EjecutarSQL: " + result + " " + error);
            // A null dataOut prints no rows.
            foreach (object row in (object[])dataOut ?? new object[0])
                Console.WriteLine("  " + row);
        }
        ((IDisposable)banpr).Dispose();
    }
}
