/*
 * Connects .NET event handlers to a COM object's connection point for one source interface. Each
 * add_ method runs Init when no connection point is held, then gives the handler its own sink
 * helper, advises that sink and keeps it with its cookie in a list. Each remove_ method unadvises
 * and drops the first sink whose delegate for that event equals the handler, and releases the
 * connection point when that sink was the last. Dispose and Finalize unadvise whatever is left.
 * Every one of these locks the instance with Monitor, which guards the shared connection point and
 * sink list.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace ComUtilitiesLib
{
    // BEGIN Event Sourcing specific code

    internal sealed partial class _IUtilManEvents_EventProvider
        : _IUtilManEvents_Event, IDisposable
    {
        /// <summary>
        /// The object passed to the constructor, cast once there; Init is its only user, asking it
        /// for the connection point each time the provider goes from no subscribers to one.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// One connection point is shared by all fifteen events. It is null until the first
        /// handler of any event is added, and null again after the last sink is removed. Add
        /// methods test it to decide whether Init must run.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// One sink helper per successful Advise, in the order added, each holding its cookie and
        /// one handler. Init creates it, and it is set back to null together with
        /// m_ConnectionPoint, so a held connection point comes with a list to add to.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;

        /// <summary>
        /// Called only by the add methods, under the lock and only while m_ConnectionPoint is null;
        /// it looks up the connection point for the event interface and starts an empty sink list.
        /// </summary>
        void Init()
        {
            // These sixteen bytes are the interface ID handed to FindConnectionPoint; Guid(byte[])
            // throws unless it gets exactly sixteen.
            Guid iid = new Guid(new byte[] {
                 0x79, 0x3A, 0xB4, 0xD6,
                 0xFC, 0xC0, 0x85, 0x4E,
                 0x8B, 0xB4, 0x62, 0x35,
                 0xB8, 0x1C, 0x6C, 0xBF
             });

            // This ComTypes method has no PreserveSig, so a failing HRESULT comes back as an
            // exception rather than a null connection point.
            m_ConnectionPointContainer.FindConnectionPoint(ref iid, out m_ConnectionPoint);
            // Created only after FindConnectionPoint returns, so if the lookup throws no list is
            // made, the calling add method stops, and its finally still releases the lock.
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Subscribes one FileDownloadEx handler. Every call makes a new COM subscription, even for
        /// a handler already added, so adding the same handler twice advises two sinks, each
        /// needing its own remove.
        /// </summary>
        public void add_FileDownloadEx(_IUtilManEvents_FileDownloadExEventHandler handler)
        {
            // Locking on this instance serializes every add, remove and Finalize call, so the null
            // test, Init and the list update below happen as one step.
            Monitor.Enter(this);
            try
            {
                // A null connection point means nothing is subscribed to any event, so the first
                // subscription, or the first after the last removal, looks it up again.
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                // A sink helper serves one subscription: only the delegate field for this event is
                // set on it, which lets the remove methods tell sinks of different events apart by
                // which field is non-null.
                _IUtilManEvents_SinkHelper newSink = new
                _IUtilManEvents_SinkHelper();
                int cookie;

                // Advise hands the sink to the COM object and returns the cookie that identifies
                // this subscription; if it throws, the sink never reaches the list.
                m_ConnectionPoint.Advise(newSink, out cookie);
                // Kept on the sink because Unadvise, in the remove methods and in Finalize, needs
                // it to end exactly this subscription.
                newSink.m_dwCookie = cookie;
                newSink.m_FileDownloadExDelegate = handler;
                // Added last, so a listed sink is always one that Advise accepted.
                m_aEventSinkHelpers.Add(newSink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Unsubscribes one FileDownloadEx handler: the loop finds the first sink whose
        /// FileDownloadEx delegate equals it, drops that sink and unadvises its cookie. A handler
        /// that was never added, or a call with nothing subscribed, changes nothing.
        /// </summary>
        public void remove_FileDownloadEx(_IUtilManEvents_FileDownloadExEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                // Null before the first add and after the last removal, in which case there is
                // nothing to search.
                if (m_aEventSinkHelpers != null)
                {
                    // cnt is read once and not updated by RemoveAt, which is why the loop breaks
                    // right after removing; cnt == 1 then means the removed sink was the only one.
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < cnt; index++)
                    {
                        _IUtilManEvents_SinkHelper sinkHelper = (_IUtilManEvents_SinkHelper)m_aEventSinkHelpers[index];

                        // Sinks made for other events have this field null, so the null test skips
                        // them without calling Equals. Delegate equality compares target and
                        // method, so a freshly built delegate for the same method and object
                        // matches the one added.
                        if (sinkHelper.m_FileDownloadExDelegate != null && sinkHelper.m_FileDownloadExDelegate.Equals(handler))
                        {
                            // The sink leaves the list before Unadvise; if Unadvise throws, the
                            // sink is already out of the list while the connection point stays
                            // held.
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            // Example: with sinks [A, B] cnt is 2, so removing A leaves [B] and
                            // keeps the connection point; removing B next sees cnt 1, releases the
                            // connection point and nulls both fields, so the next add runs Init.
                            if (cnt == 1)
                            {
                                // ReleaseComObject drops the runtime callable wrapper's reference
                                // to the connection point now rather than at garbage collection.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }

                            // Only the first match is removed, so a handler added twice needs two
                            // remove calls; going on with the stale cnt could index past the
                            // shortened list.
                            break;
                        }
                    }
                }
            }
            finally
            {
                // Exit in finally releases the lock even when Unadvise or ReleaseComObject throws.
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same subscription path as add_FileDownloadEx, storing the handler in the progress field;
        /// progress and FileDownloadEx subscriptions share one connection point and one list.
        /// </summary>
        public void add_OnFileDLProgress(_IUtilManEvents_OnFileDLProgressEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                // With a handler for any other event already added, the connection point is held
                // and this goes straight to Advise.
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IUtilManEvents_SinkHelper newSink = new
                _IUtilManEvents_SinkHelper();
                int cookie;

                m_ConnectionPoint.Advise(newSink, out cookie);
                newSink.m_dwCookie = cookie;
                newSink.m_OnFileDLProgressDelegate = handler;
                m_aEventSinkHelpers.Add(newSink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Trace: list [FileDownloadEx sink, progress sink P], removing P's handler: index 0 has a
        /// null progress field and is skipped, index 1 matches, cnt is 2, so only P is unadvised
        /// and the connection point stays.
        /// </summary>
        public void remove_OnFileDLProgress(_IUtilManEvents_OnFileDLProgressEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < cnt; index++)
                    {
                        _IUtilManEvents_SinkHelper sinkHelper = (_IUtilManEvents_SinkHelper)m_aEventSinkHelpers[index];

                        // A handler added for a different event never matches here, because only
                        // this event's field is compared.
                        if (sinkHelper.m_OnFileDLProgressDelegate != null && sinkHelper.m_OnFileDLProgressDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (cnt == 1)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }

                            break;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Subscribes an end-of-download handler; several handlers for this event each get their
        /// own sink and cookie rather than being combined into one delegate.
        /// </summary>
        public void add_OnFileDLEndDownload(_IUtilManEvents_OnFileDLEndDownloadEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IUtilManEvents_SinkHelper newSink = new
                _IUtilManEvents_SinkHelper();
                int cookie;

                // Advise runs while the lock is held, so another thread adding or removing waits
                // until the cookie and handler are stored and the sink is listed.
                m_ConnectionPoint.Advise(newSink, out cookie);
                newSink.m_dwCookie = cookie;
                newSink.m_OnFileDLEndDownloadDelegate = handler;
                m_aEventSinkHelpers.Add(newSink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void remove_OnFileDLEndDownload(_IUtilManEvents_OnFileDLEndDownloadEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    // The search starts from the oldest sink, so of two equal handlers the one
                    // added first is removed first.
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < cnt; index++)
                    {
                        _IUtilManEvents_SinkHelper sinkHelper = (_IUtilManEvents_SinkHelper)m_aEventSinkHelpers[index];

                        if (sinkHelper.m_OnFileDLEndDownloadDelegate != null && sinkHelper.m_OnFileDLEndDownloadDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (cnt == 1)
                            {
                                // The connection point is released only when the list empties;
                                // sinks of any other event keep it held.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }

                            break;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Subscribes a download-error handler. A null handler is stored as given, but the remove
        /// methods skip null fields, so such a sink stays advised until Finalize.
        /// </summary>
        public void add_OnFileDLDownloadError(_IUtilManEvents_OnFileDLDownloadErrorEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IUtilManEvents_SinkHelper newSink = new
                _IUtilManEvents_SinkHelper();
                int cookie;

                // The cookie is copied to the sink before the sink is listed, so no listed sink
                // lacks its cookie.
                m_ConnectionPoint.Advise(newSink, out cookie);
                newSink.m_dwCookie = cookie;
                newSink.m_OnFileDLDownloadErrorDelegate = handler;
                m_aEventSinkHelpers.Add(newSink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Removes the first download-error sink whose delegate equals handler, unadvising it with
        /// its stored cookie.
        /// </summary>
        public void remove_OnFileDLDownloadError(_IUtilManEvents_OnFileDLDownloadErrorEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < cnt; index++)
                    {
                        _IUtilManEvents_SinkHelper sinkHelper = (_IUtilManEvents_SinkHelper)m_aEventSinkHelpers[index];

                        if (sinkHelper.m_OnFileDLDownloadErrorDelegate != null && sinkHelper.m_OnFileDLDownloadErrorDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            // Because the count was read before RemoveAt, a list that held one
                            // sink is now empty, and the connection point is released here.
                            if (cnt == 1)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }

                            break;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Subscribes an authentication handler; the steps match add_FileDownloadEx apart from the
        /// delegate field that is set.
        /// </summary>
        public void add_OnFileDLAuthenticate(_IUtilManEvents_OnFileDLAuthenticateEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IUtilManEvents_SinkHelper newSink = new
                _IUtilManEvents_SinkHelper();
                int cookie;

                // Each Advise call adds a separate subscription on the COM side, matched by one
                // list entry once the next lines run.
                m_ConnectionPoint.Advise(newSink, out cookie);
                newSink.m_dwCookie = cookie;
                newSink.m_OnFileDLAuthenticateDelegate = handler;
                m_aEventSinkHelpers.Add(newSink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Equals on a multicast handler compares whole invocation lists, so a combined delegate
        /// only matches one with the same members in the same order.
        /// </summary>
        public void remove_OnFileDLAuthenticate(_IUtilManEvents_OnFileDLAuthenticateEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < cnt; index++)
                    {
                        _IUtilManEvents_SinkHelper sinkHelper = (_IUtilManEvents_SinkHelper)m_aEventSinkHelpers[index];

                        if (sinkHelper.m_OnFileDLAuthenticateDelegate != null && sinkHelper.m_OnFileDLAuthenticateDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            // Unadvise ends only the subscription with this cookie; other
                            // authentication handlers, and handlers for other events, stay
                            // advised.
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (cnt == 1)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }

                            break;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Subscribes a beginning-transaction handler on the shared connection point, looking it up
        /// first if this is the first subscription of any event.
        /// </summary>
        public void add_OnFileDLBeginningTransaction(_IUtilManEvents_OnFileDLBeginningTransactionEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IUtilManEvents_SinkHelper newSink = new
                _IUtilManEvents_SinkHelper();
                int cookie;

                m_ConnectionPoint.Advise(newSink, out cookie);
                newSink.m_dwCookie = cookie;
                newSink.m_OnFileDLBeginningTransactionDelegate = handler;
                m_aEventSinkHelpers.Add(newSink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Removes one beginning-transaction subscription; with none at all the list is null and
        /// the method returns without touching m_ConnectionPoint.
        /// </summary>
        public void remove_OnFileDLBeginningTransaction(_IUtilManEvents_OnFileDLBeginningTransactionEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < cnt; index++)
                    {
                        _IUtilManEvents_SinkHelper sinkHelper = (_IUtilManEvents_SinkHelper)m_aEventSinkHelpers[index];

                        if (sinkHelper.m_OnFileDLBeginningTransactionDelegate != null && sinkHelper.m_OnFileDLBeginningTransactionDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            // cnt counts sinks of every event, so the release happens only when
                            // this was the last subscription of any kind.
                            if (cnt == 1)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }

                            break;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Subscribes a response handler. Between the null test and the list add no other add or
        /// remove can run, so two threads adding their first handlers at once cannot both call
        /// Init.
        /// </summary>
        public void add_OnFileDLResponse(_IUtilManEvents_OnFileDLResponseEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IUtilManEvents_SinkHelper newSink = new
                _IUtilManEvents_SinkHelper();
                int cookie;

                m_ConnectionPoint.Advise(newSink, out cookie);
                newSink.m_dwCookie = cookie;
                newSink.m_OnFileDLResponseDelegate = handler;
                m_aEventSinkHelpers.Add(newSink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Unsubscribes a response handler; the search, removal and release follow
        /// remove_FileDownloadEx, differing only in the delegate field compared.
        /// </summary>
        public void remove_OnFileDLResponse(_IUtilManEvents_OnFileDLResponseEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < cnt; index++)
                    {
                        _IUtilManEvents_SinkHelper sinkHelper = (_IUtilManEvents_SinkHelper)m_aEventSinkHelpers[index];

                        if (sinkHelper.m_OnFileDLResponseDelegate != null && sinkHelper.m_OnFileDLResponseDelegate.Equals(handler))
                        {
                            // Removing by index keeps the remaining sinks in order, so later
                            // searches still find the oldest match first.
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (cnt == 1)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }

                            break;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Subscribes a start handler with the same sink-per-subscription steps; the sink carries
        /// this event's delegate only.
        /// </summary>
        public void add_OnStartManagedAPP(_IUtilManEvents_OnStartManagedAPPEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IUtilManEvents_SinkHelper newSink = new
                _IUtilManEvents_SinkHelper();
                int cookie;

                // If this Advise throws right after Init, m_ConnectionPoint and an empty list stay
                // set, so later adds reuse them and a remove finds nothing.
                m_ConnectionPoint.Advise(newSink, out cookie);
                newSink.m_dwCookie = cookie;
                newSink.m_OnStartManagedAPPDelegate = handler;
                m_aEventSinkHelpers.Add(newSink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Returns without effect when the handler is not found; no exception marks a missing
        /// subscription.
        /// </summary>
        public void remove_OnStartManagedAPP(_IUtilManEvents_OnStartManagedAPPEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < cnt; index++)
                    {
                        _IUtilManEvents_SinkHelper sinkHelper = (_IUtilManEvents_SinkHelper)m_aEventSinkHelpers[index];

                        if (sinkHelper.m_OnStartManagedAPPDelegate != null && sinkHelper.m_OnStartManagedAPPDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            // Example: list [S] where S holds this handler: cnt 1, RemoveAt leaves
                            // [], Unadvise ends S's subscription, then the connection point is
                            // released and both fields become null.
                            if (cnt == 1)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }

                            break;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Subscribes the custom managed app start event, with its own sink and cookie per call.
        /// </summary>
        public void add_OnStartCustManagedApp(_IUtilManEvents_OnStartCustManagedAppEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IUtilManEvents_SinkHelper newSink = new
                _IUtilManEvents_SinkHelper();
                int cookie;

                // A failing HRESULT from Advise comes back as an exception from the ComTypes
                // interface, leaving the list unchanged.
                m_ConnectionPoint.Advise(newSink, out cookie);
                newSink.m_dwCookie = cookie;
                newSink.m_OnStartCustManagedAppDelegate = handler;
                m_aEventSinkHelpers.Add(newSink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Unsubscribes one custom-app start handler, keeping the connection point while any other
        /// sink remains.
        /// </summary>
        public void remove_OnStartCustManagedApp(_IUtilManEvents_OnStartCustManagedAppEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < cnt; index++)
                    {
                        _IUtilManEvents_SinkHelper sinkHelper = (_IUtilManEvents_SinkHelper)m_aEventSinkHelpers[index];

                        if (sinkHelper.m_OnStartCustManagedAppDelegate != null && sinkHelper.m_OnStartCustManagedAppDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (cnt == 1)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }

                            break;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Subscribes a file-fully-written handler; the lock, the Init on demand and the
        /// Advise-then-list order are the same as in every add method here.
        /// </summary>
        public void add_OnFileDLFileFullyWritten(_IUtilManEvents_OnFileDLFileFullyWrittenEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IUtilManEvents_SinkHelper newSink = new
                _IUtilManEvents_SinkHelper();
                int cookie;

                m_ConnectionPoint.Advise(newSink, out cookie);
                newSink.m_dwCookie = cookie;
                newSink.m_OnFileDLFileFullyWrittenDelegate = handler;
                // The list holds the only reference this provider keeps to the sink, which remove
                // and Finalize use to find its cookie.
                m_aEventSinkHelpers.Add(newSink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Trace with three sinks [X, W, Y] where W holds the handler: index 0 is skipped, index 1
        /// matches, cnt 3 leaves [X, Y] and the connection point stays.
        /// </summary>
        public void remove_OnFileDLFileFullyWritten(_IUtilManEvents_OnFileDLFileFullyWrittenEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < cnt; index++)
                    {
                        _IUtilManEvents_SinkHelper sinkHelper = (_IUtilManEvents_SinkHelper)m_aEventSinkHelpers[index];

                        if (sinkHelper.m_OnFileDLFileFullyWrittenDelegate != null && sinkHelper.m_OnFileDLFileFullyWrittenDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (cnt == 1)
                            {
                                // Released only after Unadvise, so the cookie is ended through a
                                // connection point that is still held.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }

                            break;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Subscribes a managed-app beginning-transaction handler; each call yields one more list
        /// entry and one more COM subscription.
        /// </summary>
        public void add_ManagedAppBeginningTransaction(_IUtilManEvents_ManagedAppBeginningTransactionEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IUtilManEvents_SinkHelper newSink = new
                _IUtilManEvents_SinkHelper();
                int cookie;

                m_ConnectionPoint.Advise(newSink, out cookie);
                newSink.m_dwCookie = cookie;
                newSink.m_ManagedAppBeginningTransactionDelegate = handler;
                m_aEventSinkHelpers.Add(newSink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Unsubscribes one managed-app beginning-transaction handler; after Dispose the list is
        /// null and this does nothing.
        /// </summary>
        public void remove_ManagedAppBeginningTransaction(_IUtilManEvents_ManagedAppBeginningTransactionEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < cnt; index++)
                    {
                        _IUtilManEvents_SinkHelper sinkHelper = (_IUtilManEvents_SinkHelper)m_aEventSinkHelpers[index];

                        if (sinkHelper.m_ManagedAppBeginningTransactionDelegate != null && sinkHelper.m_ManagedAppBeginningTransactionDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            // Only a list that held a single sink triggers release; two equal
                            // handlers need two calls before the connection point goes.
                            if (cnt == 1)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }

                            break;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Subscribes a managed-app response handler; after Dispose, the next add runs Init and
        /// advises afresh on the same container.
        /// </summary>
        public void add_ManagedAppOnResponse(_IUtilManEvents_ManagedAppOnResponseEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IUtilManEvents_SinkHelper newSink = new
                _IUtilManEvents_SinkHelper();
                int cookie;

                m_ConnectionPoint.Advise(newSink, out cookie);
                newSink.m_dwCookie = cookie;
                newSink.m_ManagedAppOnResponseDelegate = handler;
                m_aEventSinkHelpers.Add(newSink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Removes the oldest managed-app response sink whose delegate equals handler.
        /// </summary>
        public void remove_ManagedAppOnResponse(_IUtilManEvents_ManagedAppOnResponseEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < cnt; index++)
                    {
                        _IUtilManEvents_SinkHelper sinkHelper = (_IUtilManEvents_SinkHelper)m_aEventSinkHelpers[index];

                        if (sinkHelper.m_ManagedAppOnResponseDelegate != null && sinkHelper.m_ManagedAppOnResponseDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (cnt == 1)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }

                            break;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Subscribes a data-fully-read handler with its own sink, advised before the sink is
        /// listed.
        /// </summary>
        public void add_ManagedAppDataFullyRead(_IUtilManEvents_ManagedAppDataFullyReadEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IUtilManEvents_SinkHelper newSink = new
                _IUtilManEvents_SinkHelper();
                int cookie;

                m_ConnectionPoint.Advise(newSink, out cookie);
                newSink.m_dwCookie = cookie;
                newSink.m_ManagedAppDataFullyReadDelegate = handler;
                m_aEventSinkHelpers.Add(newSink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Unsubscribes one data-fully-read handler; sinks for other events are passed over by the
        /// null field test.
        /// </summary>
        public void remove_ManagedAppDataFullyRead(_IUtilManEvents_ManagedAppDataFullyReadEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < cnt; index++)
                    {
                        _IUtilManEvents_SinkHelper sinkHelper = (_IUtilManEvents_SinkHelper)m_aEventSinkHelpers[index];

                        if (sinkHelper.m_ManagedAppDataFullyReadDelegate != null && sinkHelper.m_ManagedAppDataFullyReadDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (cnt == 1)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }

                            break;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Subscribes a data-fully-available handler; the first subscription overall fetches the
        /// connection point from the container.
        /// </summary>
        public void add_ManagedAppDataFullyAvailable(_IUtilManEvents_ManagedAppDataFullyAvailableEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IUtilManEvents_SinkHelper newSink = new
                _IUtilManEvents_SinkHelper();
                int cookie;

                m_ConnectionPoint.Advise(newSink, out cookie);
                newSink.m_dwCookie = cookie;
                newSink.m_ManagedAppDataFullyAvailableDelegate = handler;
                m_aEventSinkHelpers.Add(newSink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Unsubscribes one data-fully-available handler, releasing the connection point if its
        /// sink was the last one left.
        /// </summary>
        public void remove_ManagedAppDataFullyAvailable(_IUtilManEvents_ManagedAppDataFullyAvailableEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < cnt; index++)
                    {
                        _IUtilManEvents_SinkHelper sinkHelper = (_IUtilManEvents_SinkHelper)m_aEventSinkHelpers[index];

                        if (sinkHelper.m_ManagedAppDataFullyAvailableDelegate != null && sinkHelper.m_ManagedAppDataFullyAvailableDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (cnt == 1)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }

                            break;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Subscribes an operation-failed handler, under the same lock as every other subscription
        /// change.
        /// </summary>
        public void add_ManagedAppOperationFailed(_IUtilManEvents_ManagedAppOperationFailedEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IUtilManEvents_SinkHelper newSink = new
                _IUtilManEvents_SinkHelper();
                int cookie;

                m_ConnectionPoint.Advise(newSink, out cookie);
                newSink.m_dwCookie = cookie;
                newSink.m_ManagedAppOperationFailedDelegate = handler;
                m_aEventSinkHelpers.Add(newSink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Unsubscribes one operation-failed handler; the lock is held across Unadvise and the
        /// possible release.
        /// </summary>
        public void remove_ManagedAppOperationFailed(_IUtilManEvents_ManagedAppOperationFailedEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < cnt; index++)
                    {
                        _IUtilManEvents_SinkHelper sinkHelper = (_IUtilManEvents_SinkHelper)m_aEventSinkHelpers[index];

                        if (sinkHelper.m_ManagedAppOperationFailedDelegate != null && sinkHelper.m_ManagedAppOperationFailedDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (cnt == 1)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }

                            break;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Only stores the container; no COM call happens until the first add. The cast throws when
        /// the object lacks IConnectionPointContainer, so construction fails rather than the first
        /// subscription.
        /// </summary>
        public _IUtilManEvents_EventProvider(object container)
        {
            m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)container;
        }

        /// <summary>
        /// Runs the teardown in Finalize, then GC.SuppressFinalize takes the object off the
        /// finalization queue. Subscriptions can still be made afterwards; an add then starts over
        /// with Init.
        /// </summary>
        public void Dispose()
        {
            Finalize();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unadvises every sink still advised and releases the connection point, as the remove
        /// methods do for one sink. With nothing subscribed, or a second time, it does nothing.
        /// </summary>
        public void Finalize()
        {
            // Same lock as the add and remove methods, so teardown cannot interleave with a
            // subscription change.
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint != null)
                {
                    // The loop does not change the list, so the enumeration stays valid; if an
                    // Unadvise throws, the rest stay advised and both fields keep their values.
                    foreach (_IUtilManEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
                    {
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    // Released once for all sinks, after every cookie has been unadvised.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                    // Nulling both fields returns the provider to its unsubscribed state, so a
                    // later add runs Init again.
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
    }

    // END Event Sourcing specific code
}
