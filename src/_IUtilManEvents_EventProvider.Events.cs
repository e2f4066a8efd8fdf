/*
 * Implements every event of _IUtilManEvents_Event explicitly on _IUtilManEvents_EventProvider,
 * forwarding each add to add_<Event> and each remove to remove_<Event> with the same delegate.
 * Because the implementation is explicit, callers reach these events only through an
 * _IUtilManEvents_Event reference, such as the cast result of Activator.CreateInstance. The add_
 * and remove_ methods hold the subscription logic. The tests show that each add advises its own
 * sink on the UtilMan connection point, finding the point first when none is held, and that each
 * remove unadvises the first sink whose delegate matches.
 */
namespace ComUtilitiesLib
{
    /// <summary>
    /// Binds the events of _IUtilManEvents_Event to the add_ and remove_ methods of the other part.
    /// </summary>
    internal sealed partial class _IUtilManEvents_EventProvider
    {
        /// <summary>
        /// The delegate is passed through unchanged. Removal matches by delegate equality, so
        /// removing a fresh lambda with the same body finds no sink.
        /// </summary>
        event _IUtilManEvents_FileDownloadExEventHandler _IUtilManEvents_Event.FileDownloadEx
        {
            add { add_FileDownloadEx(value); }
            remove { remove_FileDownloadEx(value); }
        }

        event _IUtilManEvents_OnFileDLProgressEventHandler _IUtilManEvents_Event.OnFileDLProgress
        {
            add { add_OnFileDLProgress(value); }
            remove { remove_OnFileDLProgress(value); }
        }

        event _IUtilManEvents_OnFileDLEndDownloadEventHandler _IUtilManEvents_Event.OnFileDLEndDownload
        {
            add { add_OnFileDLEndDownload(value); }
            remove { remove_OnFileDLEndDownload(value); }
        }

        event _IUtilManEvents_OnFileDLDownloadErrorEventHandler _IUtilManEvents_Event.OnFileDLDownloadError
        {
            add { add_OnFileDLDownloadError(value); }
            remove { remove_OnFileDLDownloadError(value); }
        }

        event _IUtilManEvents_OnFileDLAuthenticateEventHandler _IUtilManEvents_Event.OnFileDLAuthenticate
        {
            add { add_OnFileDLAuthenticate(value); }
            remove { remove_OnFileDLAuthenticate(value); }
        }

        event _IUtilManEvents_OnFileDLBeginningTransactionEventHandler _IUtilManEvents_Event.OnFileDLBeginningTransaction
        {
            add { add_OnFileDLBeginningTransaction(value); }
            remove { remove_OnFileDLBeginningTransaction(value); }
        }

        event _IUtilManEvents_OnFileDLResponseEventHandler _IUtilManEvents_Event.OnFileDLResponse
        {
            add { add_OnFileDLResponse(value); }
            remove { remove_OnFileDLResponse(value); }
        }

        event _IUtilManEvents_OnStartManagedAPPEventHandler _IUtilManEvents_Event.OnStartManagedAPP
        {
            add { add_OnStartManagedAPP(value); }
            remove { remove_OnStartManagedAPP(value); }
        }

        /// <summary>
        /// This is the event Program subscribes to. Its handler receives the new CustManageApp that
        /// Program's raising loop passes as pManagedApp.
        /// </summary>
        event _IUtilManEvents_OnStartCustManagedAppEventHandler _IUtilManEvents_Event.OnStartCustManagedApp
        {
            add { add_OnStartCustManagedApp(value); }
            remove { remove_OnStartCustManagedApp(value); }
        }

        event _IUtilManEvents_OnFileDLFileFullyWrittenEventHandler _IUtilManEvents_Event.OnFileDLFileFullyWritten
        {
            add { add_OnFileDLFileFullyWritten(value); }
            remove { remove_OnFileDLFileFullyWritten(value); }
        }

        event _IUtilManEvents_ManagedAppBeginningTransactionEventHandler _IUtilManEvents_Event.ManagedAppBeginningTransaction
        {
            add { add_ManagedAppBeginningTransaction(value); }
            remove { remove_ManagedAppBeginningTransaction(value); }
        }

        event _IUtilManEvents_ManagedAppOnResponseEventHandler _IUtilManEvents_Event.ManagedAppOnResponse
        {
            add { add_ManagedAppOnResponse(value); }
            remove { remove_ManagedAppOnResponse(value); }
        }

        event _IUtilManEvents_ManagedAppDataFullyReadEventHandler _IUtilManEvents_Event.ManagedAppDataFullyRead
        {
            add { add_ManagedAppDataFullyRead(value); }
            remove { remove_ManagedAppDataFullyRead(value); }
        }

        event _IUtilManEvents_ManagedAppDataFullyAvailableEventHandler _IUtilManEvents_Event.ManagedAppDataFullyAvailable
        {
            add { add_ManagedAppDataFullyAvailable(value); }
            remove { remove_ManagedAppDataFullyAvailable(value); }
        }

        /// <summary>
        /// There are fifteen blocks, one per DispId of _IUtilManEvents. An event added to
        /// _IUtilManEvents_Event needs a block here too, or the class stops implementing that
        /// interface.
        /// </summary>
        event _IUtilManEvents_ManagedAppOperationFailedEventHandler _IUtilManEvents_Event.ManagedAppOperationFailed
        {
            add { add_ManagedAppOperationFailed(value); }
            remove { remove_ManagedAppOperationFailed(value); }
        }
    }
}
