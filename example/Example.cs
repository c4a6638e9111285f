// The COM client's part: creates a KBiPlRed and calls it through IKBiPlRed and IAppServer.
// Arguments: app server host, port, user.
using System;
using KBiPlRedBD;
using Midas;

public static class Example
{
    public static int Main(string[] args)
    {
        var kbiPlRed = new KBiPlRed();
        // client and appServer are the same object seen through its two interfaces, so the login
        // made through client also holds for the calls made through appServer.
        IKBiPlRed client = kbiPlRed;
        IAppServer appServer = kbiPlRed;
        client.Set_Appserver(args[0], args[1]);
        object dataOut;
        string error;
        // A result of 1 means the login failed, and error then holds the server's text.
        if (client.ProgramLogin(new object[] { args[2] }, out dataOut, out error) == 1)
        {
            Console.WriteLine(error);
            return 1;
        }
        Console.WriteLine("Logged in as " + ((object[])dataOut)[0]);
        Console.WriteLine("Server date: " + client.BuscarFechaServidor());
        int errorCount, recsOut;
        // A DBNull.Value parameter reaches the server as a single item.
        object ownerData = null, parameters = DBNull.Value;
        appServer.AS_ApplyUpdates("Example", new byte[] { 1, 2, 3 }, 0, out errorCount, ref ownerData);
        var packet = (byte[])appServer.AS_GetRecords("Example", -1, out recsOut, 0, null, ref parameters, ref ownerData);
        Console.WriteLine("Packet back: " + BitConverter.ToString(packet));
        Console.WriteLine("Providers: " + appServer.AS_GetProviderNames());
        // Calls made after Dispose raise COMException.
        kbiPlRed.Dispose();
        return 0;
    }
}
