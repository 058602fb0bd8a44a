// Does the client program's part: loads KIgHisto, points it at the application server, logs in,
// then, once the login is accepted, asks for the server's date and its providers.
// Run: mono KIgHistoClient.exe HOST PORT USER PASSWORD
using System;
using KIgHistoBD;

namespace KIgHistoClient
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (KIgHisto server = new KIgHisto())
            {
                server.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                int code = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                Console.WriteLine("Login: " + code + " " + error);
                if (code != 0)
                    return;
                Console.WriteLine("Server date: " + server.BuscarFechaServidor());
                Console.WriteLine("Providers: " + server.AS_GetProviderNames());
            }
        }
    }
}
