/*
 * Exercises the interop declarations against objects from the ole32 imports and reads back a text
 * log of the calls they receive. Each test gets a fresh UtilMan object, and the constructor
 * empties the log, so each assertion sees only the entries its own steps produce. Providers are
 * built the way Program builds them, from the ComEventInterface attribute, and Raise acts as the
 * server by walking the point's connections. Log entries are space-separated with a trailing
 * newline, and GUIDs appear in braced uppercase form.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using CONNECTDATA = System.Runtime.InteropServices.ComTypes.CONNECTDATA;
using ComUtilitiesLib;
using Xunit;

/// <summary>
/// Runs the library against the stand-in in stubs/ as the runtime and the native host would join
/// them. One class, so that the tests take turns on the stand-in's log.
/// </summary>
public class ComUtilitiesLibTests
{
    [DllImport("ole32")]
    [return: MarshalAs(UnmanagedType.IUnknown)]
    static extern object CreateUtilMan();

    [DllImport("ole32")]
    static extern IntPtr ole32_log();

    /// <summary>
    /// ToString("B") gives the braced form, and ToUpperInvariant matches the case the log uses for
    /// IIDs.
    /// </summary>
    static readonly string Point = typeof(_IUtilManEvents).GUID.ToString("B").ToUpperInvariant();

    /// <summary>
    /// xUnit creates a new class instance per test, so this field gives each test its own UtilMan
    /// object.
    /// </summary>
    readonly object utilMan = CreateUtilMan();

    public ComUtilitiesLibTests()
    {
        // Discards whatever the log already holds, so the first Log() call in a test starts clean.
        Log();
    }

    /// <summary>What the stand-in logged since the last call.</summary>
    static string Log()
    {
        return Marshal.PtrToStringAnsi(ole32_log());
    }

    /// <summary>Makes the provider of an _..._Event interface for a COM object, as the runtime does.</summary>
    static T Provider<T>(object comObject)
    {
        ComEventInterfaceAttribute attribute = typeof(T).GetCustomAttribute<ComEventInterfaceAttribute>();
        // The COM object goes to the provider's constructor, and the cast to T works because the
        // provider implements the _Event interface.
        return (T)Activator.CreateInstance(attribute.EventProvider, comObject);
    }

    /// <summary>
    /// Raises an event as the server does, on each sink advised on its _IUtilManEvents point. What
    /// the lookup logs is dropped.
    /// </summary>
    void Raise(Action<_IUtilManEvents> raise)
    {
        Guid iid = typeof(_IUtilManEvents).GUID;
        ((IConnectionPointContainer)utilMan).FindConnectionPoint(ref iid, out IConnectionPoint point);
        point.EnumConnections(out IEnumConnections connections);
        CONNECTDATA[] connection;
        // Next returns 0 (S_OK) while it fills the one requested element and a nonzero value once
        // none remain, which ends the loop.
        while (connections.Next(1, connection = new CONNECTDATA[1], IntPtr.Zero) == 0)
        {
            raise((_IUtilManEvents)connection[0].pUnk);
        }
        Marshal.ReleaseComObject(connections);
        Marshal.ReleaseComObject(point);
        Log();
    }

    [Fact]
    public void DownloadCompleteCustomApp_reaches_the_native_object_with_its_values()
    {
        CustManageApp app = new CustManageApp();
        object data = "file body";

        // The fourth argument is the 9 characters of "file body". The log shows each argument
        // arriving in order, with the VARIANT printed as its string.
        app.DownloadCompleteCustomApp("http://host/app.zip", "application/zip", ref data, 9);

        Assert.Equal("DownloadCompleteCustomApp http://host/app.zip application/zip file body 9\n", Log());
    }

    [Fact]
    public void DownloadAbortCustomApp_reaches_the_native_object_with_its_code()
    {
        CustManageApp app = new CustManageApp();

        app.DownloadAbortCustomApp(-2146697211);

        Assert.Equal("DownloadAbortCustomApp -2146697211\n", Log());
    }

    [Fact]
    public void Handlers_share_one_point_get_the_raised_arguments_and_give_back_ref_values()
    {
        _IUtilManEvents_Event events = Provider<_IUtilManEvents_Event>(utilMan);
        List<string> progress = new List<string>();
        events.OnFileDLProgress += (int id, string state, int done, int total, ref bool retry) =>
        {
            progress.Add(id + " " + state + " " + done + "/" + total);
            retry = true;
        };
        events.OnFileDLAuthenticate += (int id, ref string username, ref string password, ref bool cancel) =>
        {
            username = "user" + id;
            password = "secret";
        };
        // There is one FindConnectionPoint, then one Advise per handler. The second handler reuses
        // the point found for the first, and cookies 1 and 2 mark the two sinks.
        Assert.Equal($"FindConnectionPoint {Point}\nAdvise {Point} 1\nAdvise {Point} 2\n", Log());

        bool retried = false, cancelled = false;
        string name = "", word = "";
        Raise(sink =>
        {
            // retried starts as false, and the handler's retry = true comes back through the ref
            // argument.
            sink.OnFileDLProgress(7, "receiving", 10, 20, ref retried);
            sink.OnFileDLAuthenticate(7, ref name, ref word, ref cancelled);
        });

        Assert.Equal(new[] { "7 receiving 10/20" }, progress);
        Assert.True(retried);
        Assert.Equal("user7", name);
        Assert.Equal("secret", word);
        Assert.False(cancelled);
        ((IDisposable)events).Dispose();
    }

    [Fact]
    public void Remove_unadvises_the_first_match_and_the_last_sink_of_any_event_releases_the_point()
    {
        _IUtilManEvents_Event events = Provider<_IUtilManEvents_Event>(utilMan);
        _IUtilManEvents_ManagedAppDataFullyReadEventHandler handler = state => { };
        _IUtilManEvents_ManagedAppDataFullyAvailableEventHandler other = state => { };
        events.ManagedAppDataFullyRead -= handler;
        events.ManagedAppDataFullyAvailable += other;
        events.ManagedAppDataFullyRead += handler;
        // Adding the same delegate twice advises two sinks, cookies 2 and 3, after cookie 1 for
        // other.
        events.ManagedAppDataFullyRead += handler;
        Log();
        // A new lambda is a different delegate from handler, so no sink matches and nothing is
        // unadvised.
        events.ManagedAppDataFullyRead -= state => { };
        Assert.Equal("", Log());

        events.ManagedAppDataFullyRead -= handler;
        Assert.Equal($"Unadvise {Point} 2\n", Log());
        // The second removal of the same delegate takes the next match, cookie 3.
        events.ManagedAppDataFullyRead -= handler;
        Assert.Equal($"Unadvise {Point} 3\n", Log());
        events.ManagedAppDataFullyAvailable -= other;
        // The point is released only when the last sink goes, even though that sink belongs to a
        // different event.
        Assert.Equal($"Unadvise {Point} 1\nreleased {Point}\n", Log());

        events.ManagedAppDataFullyRead += handler;
        // Adding again after the release looks the point up again, and the cookie continues at 4
        // instead of restarting.
        Assert.Equal($"FindConnectionPoint {Point}\nAdvise {Point} 4\n", Log());
        ((IDisposable)events).Dispose();
    }

    [Fact]
    public void Dispose_unadvises_every_sink_and_releases_the_point_once()
    {
        _IUtilManEvents_Event events = Provider<_IUtilManEvents_Event>(utilMan);
        events.OnFileDLEndDownload += (id, result, details) => { };
        events.OnFileDLDownloadError += (id, action, message) => { };
        Log();

        ((IDisposable)events).Dispose();
        // Sinks are unadvised in the order they were added, and the point is released once.
        Assert.Equal($"Unadvise {Point} 1\nUnadvise {Point} 2\nreleased {Point}\n", Log());

        ((IDisposable)events).Dispose();
        ((IDisposable)Provider<_ICustManageAppEvents_Event>(new CustManageApp())).Dispose();
        ((IDisposable)Provider<_IManagedAppBridgeEvents_Event>(utilMan)).Dispose();
        // A second Dispose, and providers that never had a subscription, log nothing.
        Assert.Equal("", Log());
    }
}
