using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using ComUtilitiesLib;
using CONNECTDATA = System.Runtime.InteropServices.ComTypes.CONNECTDATA;

/// <summary>
/// Reports a download to the CustManageApp that UtilMan hands over when it starts one. This program
/// plays the runtime's part, and the stand-in in stubs/ plays the native host and server.
/// </summary>
static class Program
{
    [DllImport("ole32")]
    [return: MarshalAs(UnmanagedType.IUnknown)]
    static extern object CreateUtilMan();

    [DllImport("ole32")]
    static extern IntPtr ole32_log();

    static int Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.Error.WriteLine("usage: Example.exe URL MIME-TYPE DATA");
            return 2;
        }

        object utilMan = CreateUtilMan();
        ComEventInterfaceAttribute attribute = typeof(_IUtilManEvents_Event).GetCustomAttribute<ComEventInterfaceAttribute>();
        _IUtilManEvents_Event events = (_IUtilManEvents_Event)Activator.CreateInstance(attribute.EventProvider, utilMan);
        _IUtilManEvents_OnStartCustManagedAppEventHandler handler = (state, managedApp) =>
        {
            object data = args[2];
            ((CustManageApp)managedApp).DownloadCompleteCustomApp(args[0], args[1], ref data, args[2].Length);
        };
        events.OnStartCustManagedApp += handler;

        // The native UtilMan raises the event on each connection of its _IUtilManEvents point.
        Guid iid = typeof(_IUtilManEvents).GUID;
        ((IConnectionPointContainer)utilMan).FindConnectionPoint(ref iid, out IConnectionPoint point);
        point.EnumConnections(out IEnumConnections connections);
        CONNECTDATA[] connection;
        while (connections.Next(1, connection = new CONNECTDATA[1], IntPtr.Zero) == 0)
        {
            ((_IUtilManEvents)connection[0].pUnk).OnStartCustManagedApp("downloaded", new CustManageApp());
        }
        Marshal.ReleaseComObject(connections);
        Marshal.ReleaseComObject(point);

        events.OnStartCustManagedApp -= handler;
        ((IDisposable)events).Dispose();
        Console.Write(Marshal.PtrToStringAnsi(ole32_log()));
        return 0;
    }
}
