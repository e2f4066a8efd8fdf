/*
 * Connects managed code to COM connection-point events for three event interfaces. Each sink
 * helper class implements a COM event interface and is the object the COM source calls, and its
 * cookie records that registration with the connection point. Each event provider casts a runtime
 * callable wrapper to IConnectionPointContainer, and its Init finds the one connection point
 * matching its interface ID and creates the list of registered sink helpers. Finalize, called
 * directly or through Dispose, unadvises every listed helper by cookie while holding a lock on the
 * provider, then releases the connection point. Teardown therefore does something only after Init
 * has succeeded.
 */
using System;
using System.Runtime.InteropServices;

namespace ComUtilitiesLib {
    /// <summary>
    /// ClassInterfaceType.None exposes no class interface to COM, so callers reach this object only
    /// through the event interface it implements. FHidden keeps it out of type-library browsers.
    /// This helper stores only a registration cookie.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _ICustManageAppEvents_SinkHelper : _ICustManageAppEvents {
        /// <summary>
        /// Identifies this sink's registration with the connection point, and Finalize passes it to
        /// Unadvise. It stays 0 until something assigns it.
        /// </summary>
        public int m_dwCookie;

        internal _ICustManageAppEvents_SinkHelper() {
            m_dwCookie = 0;
        }
    }

    sealed partial class _ICustManageAppEvents_EventProvider : _ICustManageAppEvents_Event, IDisposable {
        /// <summary>
        /// Holds the source object cast from the wrapper given to the constructor; Init asks it for
        /// the connection point.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Lists the sink helpers whose cookies must be unadvised at teardown. It is null before
        /// Init and again after Finalize.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Is non-null only between a successful Init and Finalize, and Finalize treats it as the
        /// sign that there is anything to release.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        private void Init() {
            // These 16 bytes form the interface ID of the event interface; Guid's byte-array
            // constructor throws unless exactly 16 bytes are given.
            Guid iid = new Guid(new byte[] { 
                0xfd, 0x55, 0xc3, 0xb6, 0x5e, 0x21, 0xa6, 0x40, 0x92, 0xc5, 
                0x56, 0x46, 0x19, 0xb1, 0xfa, 0x86 });
            // A failing HRESULT, for example when the source does not support this interface,
            // surfaces as an exception. The connection point then stays null and the list is never
            // created.
            m_ConnectionPointContainer.FindConnectionPoint(ref iid, out m_ConnectionPoint);
            // The list is created only after the lookup succeeds, so a list exists only when there
            // is a connection point to unadvise from.
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// The cast throws InvalidCastException when the object is not a connection-point
        /// container. The constructor does not run Init, so until Init runs, Finalize has nothing
        /// to release.
        /// </summary>
        public _ICustManageAppEvents_EventProvider(System.Object pRCW) {
            m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)pRCW;
        }

        /// <summary>
        /// Runs the same teardown as Finalize, then suppresses finalization so the runtime does not
        /// repeat it.
        /// </summary>
        public void Dispose() {
            Finalize();
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The lock on the provider keeps concurrent teardown calls from unadvising or releasing
        /// twice. Because both fields are cleared afterwards, any later call finds a null
        /// connection point and does nothing.
        /// </summary>
        public void Finalize() {
            System.Threading.Monitor.Enter(this);
            try {
                if (m_ConnectionPoint != null) {
                    // Each element is cast to this sink helper type, so an entry of any other type
                    // throws InvalidCastException before the connection point is released.
                    foreach (_ICustManageAppEvents_SinkHelper sinkHelper in m_aEventSinkHelpers) {
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    // Drops the wrapper's reference on the connection point now instead of waiting
                    // for garbage collection.
                    Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            } finally {
                // Sits in finally so the lock is released even when Unadvise or ReleaseComObject
                // throws.
                System.Threading.Monitor.Exit(this);
            }
        }
    }

    /// <summary>
    /// Has the same shape and attributes as the first sink helper but serves the bridge event
    /// interface; it also stores only a cookie.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _IManagedAppBridgeEvents_SinkHelper : _IManagedAppBridgeEvents {
        public int m_dwCookie;

        internal _IManagedAppBridgeEvents_SinkHelper() {
            m_dwCookie = 0;
        }
    }

    sealed partial class _IManagedAppBridgeEvents_EventProvider : _IManagedAppBridgeEvents_Event, IDisposable {
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        private System.Collections.ArrayList m_aEventSinkHelpers;
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        private void Init() {
            // Interface ID of the bridge event interface. The lookup and list creation follow the
            // same order and failure rules as the first provider's Init.
            Guid iid = new Guid(new byte[] { 
                0x95, 0xda, 0x39, 0x26, 0x5d, 0xe9, 0xb8, 0x48, 0xa3, 0x79, 
                0x8, 0x3d, 0x2f, 0xa3, 0xe9, 0xbc });
            m_ConnectionPointContainer.FindConnectionPoint(ref iid, out m_ConnectionPoint);
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        public _IManagedAppBridgeEvents_EventProvider(System.Object pRCW) {
            m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)pRCW;
        }

        public void Dispose() {
            Finalize();
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Same teardown as the first provider: it does nothing unless Init succeeded, and
        /// otherwise unadvises each listed cookie under the lock, then releases and clears the
        /// connection point.
        /// </summary>
        public void Finalize() {
            System.Threading.Monitor.Enter(this);
            try {
                if (m_ConnectionPoint != null) {
                    foreach (_IManagedAppBridgeEvents_SinkHelper sinkHelper in m_aEventSinkHelpers) {
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            } finally {
                System.Threading.Monitor.Exit(this);
            }
        }
    }

    /// <summary>
    /// Forwards each COM event method to its matching delegate field. A null field means no
    /// handler, and the event is ignored.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _IUtilManEvents_SinkHelper : _IUtilManEvents {
        /// <summary>
        /// One delegate field exists per event method, and each can be assigned or cleared
        /// independently of the others.
        /// </summary>
        public _IUtilManEvents_FileDownloadExEventHandler m_FileDownloadExDelegate;
        public _IUtilManEvents_OnFileDLProgressEventHandler m_OnFileDLProgressDelegate;
        public _IUtilManEvents_OnFileDLEndDownloadEventHandler m_OnFileDLEndDownloadDelegate;
        public _IUtilManEvents_OnFileDLDownloadErrorEventHandler m_OnFileDLDownloadErrorDelegate;
        public _IUtilManEvents_OnFileDLAuthenticateEventHandler m_OnFileDLAuthenticateDelegate;
        public _IUtilManEvents_OnFileDLBeginningTransactionEventHandler m_OnFileDLBeginningTransactionDelegate;
        public _IUtilManEvents_OnFileDLResponseEventHandler m_OnFileDLResponseDelegate;
        public _IUtilManEvents_OnStartManagedAPPEventHandler m_OnStartManagedAPPDelegate;
        public _IUtilManEvents_OnStartCustManagedAppEventHandler m_OnStartCustManagedAppDelegate;
        public _IUtilManEvents_OnFileDLFileFullyWrittenEventHandler m_OnFileDLFileFullyWrittenDelegate;
        public _IUtilManEvents_ManagedAppBeginningTransactionEventHandler m_ManagedAppBeginningTransactionDelegate;
        public _IUtilManEvents_ManagedAppOnResponseEventHandler m_ManagedAppOnResponseDelegate;
        public _IUtilManEvents_ManagedAppDataFullyReadEventHandler m_ManagedAppDataFullyReadDelegate;
        public _IUtilManEvents_ManagedAppDataFullyAvailableEventHandler m_ManagedAppDataFullyAvailableDelegate;
        public _IUtilManEvents_ManagedAppOperationFailedEventHandler m_ManagedAppOperationFailedDelegate;
        /// <summary>
        /// Cookie from this sink's registration, as in the other helpers; it starts at 0.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// The ref parameters let the handler send values back to the COM caller. A handler that
        /// sets bCancelTransaction to true returns true to the source. With no handler, every ref
        /// argument goes back unchanged.
        /// </summary>
        public void FileDownloadEx(int FileDownloadID, string strServerAddress, string strServerFilePath, string strLocalDirPath, string strLocalFilename, string strUsername, string strPassword, ref bool bCancelTransaction, ref bool bCancelStandard, ref string bstrCompletionResult) {
            if (m_FileDownloadExDelegate != null)
                m_FileDownloadExDelegate(FileDownloadID, strServerAddress, strServerFilePath, strLocalDirPath, strLocalFilename, strUsername, strPassword, ref bCancelTransaction, ref bCancelStandard, ref bstrCompletionResult);
        }

        /// <summary>
        /// Retry goes back to the caller holding whatever the handler leaves in it. If no handler
        /// is attached, it keeps the caller's value.
        /// </summary>
        public void OnFileDLProgress(int FileDownloadID, string strCurrentState, int BytesDownloaded, int BytesTotal, ref bool Retry) {
            if (m_OnFileDLProgressDelegate != null)
                m_OnFileDLProgressDelegate(FileDownloadID, strCurrentState, BytesDownloaded, BytesTotal, ref Retry);
        }

        public void OnFileDLEndDownload(int FileDownloadID, string strResult, string strAdditionalDetails) {
            if (m_OnFileDLEndDownloadDelegate != null)
                m_OnFileDLEndDownloadDelegate(FileDownloadID, strResult, strAdditionalDetails);
        }

        public void OnFileDLDownloadError(int FileDownloadID, string strACTION, string strErrMsg) {
            if (m_OnFileDLDownloadErrorDelegate != null)
                m_OnFileDLDownloadErrorDelegate(FileDownloadID, strACTION, strErrMsg);
        }

        /// <summary>
        /// The handler can overwrite the username and password in place or set CancelDownload, and
        /// the COM caller sees those new values on return.
        /// </summary>
        public void OnFileDLAuthenticate(int FileDownloadID, ref string strUsername, ref string strPassword, ref bool CancelDownload) {
            if (m_OnFileDLAuthenticateDelegate != null)
                m_OnFileDLAuthenticateDelegate(FileDownloadID, ref strUsername, ref strPassword, ref CancelDownload);
        }

        /// <summary>
        /// Three values can come back to the source: a replaced log message, IgnoreMessage and
        /// CancelDownload.
        /// </summary>
        public void OnFileDLBeginningTransaction(int FileDownloadID, string strCurrentState, string strUrl, ref string strLogMessage, ref bool IgnoreMessage, ref bool CancelDownload) {
            if (m_OnFileDLBeginningTransactionDelegate != null)
                m_OnFileDLBeginningTransactionDelegate(FileDownloadID, strCurrentState, strUrl, ref strLogMessage, ref IgnoreMessage, ref CancelDownload);
        }

        public void OnFileDLResponse(int FileDownloadID, string strURL, int dwHttpStatus, string bstrHttpStatusText, ref bool CancelDownload) {
            if (m_OnFileDLResponseDelegate != null)
                m_OnFileDLResponseDelegate(FileDownloadID, strURL, dwHttpStatus, bstrHttpStatusText, ref CancelDownload);
        }

        /// <summary>
        /// ownerWindow and the other by-value arguments reach the handler untouched. Only
        /// pbstrReturn, Cancel and bForceToConfig can carry a result back.
        /// </summary>
        public void OnStartManagedAPP(string strServerURL, string strFileId, string strVersion, string strProductID, object ownerWindow, bool silentMode, ref string pbstrReturn, ref bool Cancel, bool bAllowDialogs, ref bool bForceToConfig) {
            if (m_OnStartManagedAPPDelegate != null)
                m_OnStartManagedAPPDelegate(strServerURL, strFileId, strVersion, strProductID, ownerWindow, silentMode, ref pbstrReturn, ref Cancel, bAllowDialogs, ref bForceToConfig);
        }

        /// <summary>
        /// This method has no ref parameters, so nothing the handler does is returned to the source
        /// through this call.
        /// </summary>
        public void OnStartCustManagedApp(string bstrCurrentState, object pManagedApp) {
            if (m_OnStartCustManagedAppDelegate != null)
                m_OnStartCustManagedAppDelegate(bstrCurrentState, pManagedApp);
        }

        public void OnFileDLFileFullyWritten(int FileDownloadID, string bstrCurrentState, string bstrFullDestPath) {
            if (m_OnFileDLFileFullyWrittenDelegate != null)
                m_OnFileDLFileFullyWrittenDelegate(FileDownloadID, bstrCurrentState, bstrFullDestPath);
        }

        public void ManagedAppBeginningTransaction(string strCurrentState, string strAction, ref string strDetails, ref bool Cancel) {
            if (m_ManagedAppBeginningTransactionDelegate != null)
                m_ManagedAppBeginningTransactionDelegate(strCurrentState, strAction, ref strDetails, ref Cancel);
        }

        public void ManagedAppOnResponse(string strCurrentState, string Action, string strDownloadServerCleared, string strResponseFromHTTPServer, ref bool Cancel) {
            if (m_ManagedAppOnResponseDelegate != null)
                m_ManagedAppOnResponseDelegate(strCurrentState, Action, strDownloadServerCleared, strResponseFromHTTPServer, ref Cancel);
        }

        /// <summary>
        /// This and the next two notifications pass only the current state string, and no result
        /// comes back.
        /// </summary>
        public void ManagedAppDataFullyRead(string strCurrentState) {
            if (m_ManagedAppDataFullyReadDelegate != null)
                m_ManagedAppDataFullyReadDelegate(strCurrentState);
        }

        public void ManagedAppDataFullyAvailable(string strCurrentState) {
            if (m_ManagedAppDataFullyAvailableDelegate != null)
                m_ManagedAppDataFullyAvailableDelegate(strCurrentState);
        }

        public void ManagedAppOperationFailed(string strCurrentState) {
            if (m_ManagedAppOperationFailedDelegate != null)
                m_ManagedAppOperationFailedDelegate(strCurrentState);
        }

        /// <summary>
        /// Starts with no handlers attached and the cookie at 0, so every event method does nothing
        /// until a delegate field is assigned.
        /// </summary>
        internal _IUtilManEvents_SinkHelper() {
            m_dwCookie = 0;
            m_FileDownloadExDelegate = null;
            m_OnFileDLProgressDelegate = null;
            m_OnFileDLEndDownloadDelegate = null;
            m_OnFileDLDownloadErrorDelegate = null;
            m_OnFileDLAuthenticateDelegate = null;
            m_OnFileDLBeginningTransactionDelegate = null;
            m_OnFileDLResponseDelegate = null;
            m_OnStartManagedAPPDelegate = null;
            m_OnStartCustManagedAppDelegate = null;
            m_OnFileDLFileFullyWrittenDelegate = null;
            m_ManagedAppBeginningTransactionDelegate = null;
            m_ManagedAppOnResponseDelegate = null;
            m_ManagedAppDataFullyReadDelegate = null;
            m_ManagedAppDataFullyAvailableDelegate = null;
            m_ManagedAppOperationFailedDelegate = null;
        }
    }
}
