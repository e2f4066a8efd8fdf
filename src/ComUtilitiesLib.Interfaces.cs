/*
 * Declares the COM interfaces the library reaches through interop: a dual incoming interface for
 * the native CustManageApp object, three IDispatch outgoing interfaces, and for each outgoing
 * interface an _Event interface. Each _Event interface's ComEventInterface attribute names the
 * provider class that turns .NET event subscriptions into connection-point advises. Calls on
 * ICustManageApp go out to the native object. Events of _IUtilManEvents come back through sinks
 * the provider advises, and the delegates here give each of its fifteen methods a matching handler
 * type. Of the outgoing interfaces only _IUtilManEvents has members.
 */
using System.Runtime.InteropServices;

namespace ComUtilitiesLib
{
    /// <summary>
    /// Incoming interface of the native CustManageApp object. Dual: the methods follow the seven
    /// IUnknown and IDispatch slots of its vtable.
    /// </summary>
    [ComImport]
    [Guid("6F173CA1-1AF1-4BEB-8012-AC85B917BEC8")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICustManageApp
    {
        /// <summary>
        /// DispId 1 is what a late-bound caller passes to IDispatch::Invoke, but vtable callers
        /// depend on declaration order, so moving this below DownloadAbortCustomApp would send each
        /// call to the other native slot. data travels as a VARIANT by reference. dataLength is a
        /// count the caller supplies separately: Program passes args[2].Length, and the test passes
        /// 9 for "file body".
        /// </summary>
        [DispId(1)]
        void DownloadCompleteCustomApp([In][MarshalAs(UnmanagedType.BStr)] string sURL,
                                       [In][MarshalAs(UnmanagedType.BStr)] string sMime,
                                       [In][MarshalAs(UnmanagedType.Struct)] ref object data,
                                       [In] int dataLength);
        /// <summary>
        /// The integer code reaches the native method unchanged, as the test's log line shows.
        /// </summary>
        [DispId(2)]
        void DownloadAbortCustomApp([In] int InetErrorCode);
    }

    /// <summary>
    /// Coclass interface: new CustManageApp() creates a CustManageAppClass.
    /// </summary>
    [ComImport]
    [Guid("6F173CA1-1AF1-4BEB-8012-AC85B917BEC8")]
    [CoClass(typeof(CustManageAppClass))]
    public interface CustManageApp : ICustManageApp, _ICustManageAppEvents_Event
    {
    }

    /// <summary>
    /// No methods are declared, so _ICustManageAppEvents_Event has no events to expose for it.
    /// </summary>
    [ComImport]
    [Guid("B6C355FD-215E-40A6-92C5-564619B1FA86")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _ICustManageAppEvents
    {
    }

    /// <summary>
    /// CustManageApp inherits this interface, so an event declared here would also appear on the
    /// coclass interface. While it is empty, the Dispose test shows that a provider made for it
    /// logs nothing.
    /// </summary>
    [ComEventInterface(typeof(_ICustManageAppEvents), typeof(_ICustManageAppEvents_EventProvider))]
    public interface _ICustManageAppEvents_Event
    {
    }

    /// <summary>
    /// Empty like _ICustManageAppEvents. The Dispose test builds its provider over the UtilMan
    /// object and sees no log entry.
    /// </summary>
    [ComImport]
    [Guid("2639DA95-E95D-48B8-A379-083D2FA3E9BC")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IManagedAppBridgeEvents
    {
    }

    [ComEventInterface(typeof(_IManagedAppBridgeEvents), typeof(_IManagedAppBridgeEvents_EventProvider))]
    public interface _IManagedAppBridgeEvents_Event
    {
    }

    /// <summary>
    /// Outgoing interface of the native UtilMan object. Its IID is the one that
    /// _IUtilManEvents_EventProvider.Init looks up.
    /// </summary>
    [ComImport]
    [Guid("D6B43A79-C0FC-4E85-8BB4-6235B81C6CBF")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IUtilManEvents
    {
        /// <summary>
        /// Calls on an IDispatch interface go through Invoke with these DispIds, so the DispId, not
        /// the position, decides which method an incoming call maps to. By the interop defaults,
        /// strings travel as BSTR and bool as VARIANT_BOOL.
        /// </summary>
        [DispId(1)]
        void FileDownloadEx(int FileDownloadID, string strServerAddress, string strServerFilePath, string strLocalDirPath, string strLocalFilename, string strUsername, string strPassword, ref bool bCancelTransaction, ref bool bCancelStandard, ref string bstrCompletionResult);
        /// <summary>
        /// Retry is by reference: a handler that sets it to true hands true back to the raiser. In
        /// the progress test, retried goes from false to true.
        /// </summary>
        [DispId(2)]
        void OnFileDLProgress(int FileDownloadID, string strCurrentState, int BytesDownloaded, int BytesTotal, ref bool Retry);
        [DispId(3)]
        void OnFileDLEndDownload(int FileDownloadID, string strResult, string strAdditionalDetails);
        [DispId(4)]
        void OnFileDLDownloadError(int FileDownloadID, string strACTION, string strErrMsg);
        /// <summary>
        /// A handler may fill in both credentials. In the test, id 7 comes back as "user7" with
        /// "secret", and CancelDownload keeps false when the handler leaves it alone.
        /// </summary>
        [DispId(5)]
        void OnFileDLAuthenticate(int FileDownloadID, ref string strUsername, ref string strPassword, ref bool CancelDownload);
        [DispId(6)]
        void OnFileDLBeginningTransaction(int FileDownloadID, string strCurrentState, string strUrl, ref string strLogMessage, ref bool IgnoreMessage, ref bool CancelDownload);
        [DispId(7)]
        void OnFileDLResponse(int FileDownloadID, string strURL, int dwHttpStatus, string bstrHttpStatusText, ref bool CancelDownload);
        [DispId(8)]
        void OnStartManagedAPP(string strServerURL, string strFileId, string strVersion, string strProductID, object ownerWindow, bool silentMode, ref string pbstrReturn, ref bool Cancel, bool bAllowDialogs, ref bool bForceToConfig);
        /// <summary>
        /// pManagedApp is typed as object. Program's handler casts it to CustManageApp, which asks
        /// for ICustManageApp's IID, and then calls DownloadCompleteCustomApp on it.
        /// </summary>
        [DispId(9)]
        void OnStartCustManagedApp(string bstrCurrentState, object pManagedApp);
        [DispId(10)]
        void OnFileDLFileFullyWritten(int FileDownloadID, string bstrCurrentState, string bstrFullDestPath);
        [DispId(11)]
        void ManagedAppBeginningTransaction(string strCurrentState, string strAction, ref string strDetails, ref bool Cancel);
        [DispId(12)]
        void ManagedAppOnResponse(string strCurrentState, string Action, string strDownloadServerCleared, string strResponseFromHTTPServer, ref bool Cancel);
        [DispId(13)]
        void ManagedAppDataFullyRead(string strCurrentState);
        [DispId(14)]
        void ManagedAppDataFullyAvailable(string strCurrentState);
        [DispId(15)]
        void ManagedAppOperationFailed(string strCurrentState);
    }

    /// <summary>
    /// Each delegate copies its method's parameter list, ref markers included, so assignments a
    /// handler makes to ref parameters flow back to the raiser.
    /// </summary>
    public delegate void _IUtilManEvents_FileDownloadExEventHandler(int FileDownloadID, string strServerAddress, string strServerFilePath, string strLocalDirPath, string strLocalFilename, string strUsername, string strPassword, ref bool bCancelTransaction, ref bool bCancelStandard, ref string bstrCompletionResult);
    public delegate void _IUtilManEvents_OnFileDLProgressEventHandler(int FileDownloadID, string strCurrentState, int BytesDownloaded, int BytesTotal, ref bool Retry);
    public delegate void _IUtilManEvents_OnFileDLEndDownloadEventHandler(int FileDownloadID, string strResult, string strAdditionalDetails);
    public delegate void _IUtilManEvents_OnFileDLDownloadErrorEventHandler(int FileDownloadID, string strACTION, string strErrMsg);
    public delegate void _IUtilManEvents_OnFileDLAuthenticateEventHandler(int FileDownloadID, ref string strUsername, ref string strPassword, ref bool CancelDownload);
    public delegate void _IUtilManEvents_OnFileDLBeginningTransactionEventHandler(int FileDownloadID, string strCurrentState, string strUrl, ref string strLogMessage, ref bool IgnoreMessage, ref bool CancelDownload);
    public delegate void _IUtilManEvents_OnFileDLResponseEventHandler(int FileDownloadID, string strURL, int dwHttpStatus, string bstrHttpStatusText, ref bool CancelDownload);
    public delegate void _IUtilManEvents_OnStartManagedAPPEventHandler(string strServerURL, string strFileId, string strVersion, string strProductID, object ownerWindow, bool silentMode, ref string pbstrReturn, ref bool Cancel, bool bAllowDialogs, ref bool bForceToConfig);
    public delegate void _IUtilManEvents_OnStartCustManagedAppEventHandler(string bstrCurrentState, object pManagedApp);
    public delegate void _IUtilManEvents_OnFileDLFileFullyWrittenEventHandler(int FileDownloadID, string bstrCurrentState, string bstrFullDestPath);
    public delegate void _IUtilManEvents_ManagedAppBeginningTransactionEventHandler(string strCurrentState, string strAction, ref string strDetails, ref bool Cancel);
    public delegate void _IUtilManEvents_ManagedAppOnResponseEventHandler(string strCurrentState, string Action, string strDownloadServerCleared, string strResponseFromHTTPServer, ref bool Cancel);
    public delegate void _IUtilManEvents_ManagedAppDataFullyReadEventHandler(string strCurrentState);
    public delegate void _IUtilManEvents_ManagedAppDataFullyAvailableEventHandler(string strCurrentState);
    public delegate void _IUtilManEvents_ManagedAppOperationFailedEventHandler(string strCurrentState);

    /// <summary>
    /// The events of the native UtilMan object. The runtime finds the provider that wires them to
    /// the object's connection point through the attribute below.
    /// </summary>
    [ComEventInterface(typeof(_IUtilManEvents), typeof(_IUtilManEvents_EventProvider))]
    public interface _IUtilManEvents_Event
    {
        /// <summary>
        /// Each event has the same name as its _IUtilManEvents method. The provider implements
        /// every one explicitly by forwarding to an add_ and remove_ pair of that name.
        /// </summary>
        event _IUtilManEvents_FileDownloadExEventHandler FileDownloadEx;
        event _IUtilManEvents_OnFileDLProgressEventHandler OnFileDLProgress;
        event _IUtilManEvents_OnFileDLEndDownloadEventHandler OnFileDLEndDownload;
        event _IUtilManEvents_OnFileDLDownloadErrorEventHandler OnFileDLDownloadError;
        event _IUtilManEvents_OnFileDLAuthenticateEventHandler OnFileDLAuthenticate;
        event _IUtilManEvents_OnFileDLBeginningTransactionEventHandler OnFileDLBeginningTransaction;
        event _IUtilManEvents_OnFileDLResponseEventHandler OnFileDLResponse;
        event _IUtilManEvents_OnStartManagedAPPEventHandler OnStartManagedAPP;
        event _IUtilManEvents_OnStartCustManagedAppEventHandler OnStartCustManagedApp;
        event _IUtilManEvents_OnFileDLFileFullyWrittenEventHandler OnFileDLFileFullyWritten;
        event _IUtilManEvents_ManagedAppBeginningTransactionEventHandler ManagedAppBeginningTransaction;
        event _IUtilManEvents_ManagedAppOnResponseEventHandler ManagedAppOnResponse;
        event _IUtilManEvents_ManagedAppDataFullyReadEventHandler ManagedAppDataFullyRead;
        event _IUtilManEvents_ManagedAppDataFullyAvailableEventHandler ManagedAppDataFullyAvailable;
        event _IUtilManEvents_ManagedAppOperationFailedEventHandler ManagedAppOperationFailed;
    }
}
