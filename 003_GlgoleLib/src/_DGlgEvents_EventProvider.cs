/*
 * Lets managed code subscribe delegates to events raised by a COM object through the COM
 * connection-point protocol. The constructor keeps the object as a connection-point container. The
 * first subscription of any kind looks up the connection point for the _DGlgEvents interface and
 * creates the shared helper list. Every add_ method creates a new _DGlgEvents_SinkHelper, advises
 * it on the connection point, stores the returned cookie and the one delegate it carries, and
 * appends it to the list. Every remove_ method finds the first helper holding an equal delegate of
 * its kind, unadvises it by cookie, and releases the connection point once the list is emptied, so
 * the next add starts over.
 */
namespace GlgoleLib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// _DGlgEvents_EventProvider
    /// </summary>
    internal sealed partial class _DGlgEvents_EventProvider : _DGlgEvents_Event, System.IDisposable
    {
        /// <summary>
        /// Set only by the constructor; Init asks it for the connection point, so it must be
        /// non-null before the first add of any kind.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Helpers for every event kind share this one list. It is null until the first add and is
        /// set back to null when the last helper is removed, which is how remove_ methods tell that
        /// nothing is subscribed.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null both before the first add and after the last remove; add_ methods treat null as the
        /// signal to call Init.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Called under the lock by add_ methods only, and only while the connection point is null.
        /// A failing FindConnectionPoint surfaces as an exception before either field is assigned,
        /// so the connection point stays null and the next add tries Init again.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tempConnectionPoint = null;
            // The GUID comes from the type's Guid metadata, so the lookup asks for whatever
            // interface identity _DGlgEvents declares.
            System.Guid tempGUID = typeof(_DGlgEvents).GUID;
            m_ConnectionPointContainer.FindConnectionPoint(ref tempGUID, out tempConnectionPoint);
            m_ConnectionPoint = tempConnectionPoint;
            // The list is created here rather than in the constructor, so a provider whose last
            // handler was removed gets a fresh empty list on its next add.
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Each call opens its own advise connection. Adding the same handler twice yields two
        /// helpers, two cookies and two calls per event, and each needs its own remove.
        /// </summary>
        public void add_Input(_DGlgEvents_InputEventHandler handler)
        {
            // The add_ and remove_ methods all lock the same instance, so Init, the list and the
            // connection point are never changed by two of them at once.
            lock (this)
            {
                // True on the first add and again after the last remove released the connection
                // point.
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _DGlgEvents_SinkHelper eventSinkHelper = new _DGlgEvents_SinkHelper();
                int cookie = 0;

                // Advise runs before the helper is stored, so if it throws, the list is unchanged
                // and no cookie is kept.
                m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
                // The cookie is the only key Unadvise accepts, so it must stay with the helper
                // until removal.
                eventSinkHelper.m_dwCookie = cookie;
                // Only this delegate field is set; the helper's other event fields stay null,
                // which is what lets remove_ methods of other kinds skip it.
                eventSinkHelper.m_InputDelegate = handler;
                m_aEventSinkHelpers.Add(eventSinkHelper);
            }
        }

        /// <summary>
        /// Does nothing when nothing is subscribed or when no helper holds an equal handler. For a
        /// handler added twice, one call removes only the first match.
        /// </summary>
        public void remove_Input(_DGlgEvents_InputEventHandler handler)
        {
            lock (this)
            {
                // A null list means no handler of any kind is subscribed, and the connection point
                // is null as well, so there is nothing to unadvise.
                if (null != m_aEventSinkHelpers)
                {
                    // Count is read before removal, so it still includes the helper about to be
                    // removed.
                    int len = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < len; i++)
                    {
                        _DGlgEvents_SinkHelper eventSinkHelper = (_DGlgEvents_SinkHelper) m_aEventSinkHelpers[i];
                        // Delegate equality compares target and method, so a new delegate built
                        // from the same method and object matches the one that was added.
                        if ((null != eventSinkHelper.m_InputDelegate) && (eventSinkHelper.m_InputDelegate.Equals(handler)))
                        {
                            // The loop breaks right after RemoveAt, so it never reads an index
                            // shifted by the removal.
                            m_aEventSinkHelpers.RemoveAt(i);
                            // The helper leaves the list before Unadvise runs; if Unadvise throws,
                            // the helper is already gone from the list.
                            m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                            // len is the count before removal, so this holds only when the removed
                            // helper was the last one of any kind. Example: with an Input and a
                            // Trace handler subscribed, len is 2, so removing Input keeps the
                            // connection point; a later remove_Trace sees len 1 and releases it.
                            if (len <= 1)
                            {
                                // Releasing and then nulling both fields returns the provider to
                                // its state before Init, and the next add_ of any kind looks up
                                // the connection point again.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            // Stops after the first match, so one call removes at most one
                            // subscription.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as add_Input, but the handler goes into the helper's Select field.
        /// </summary>
        public void add_Select(_DGlgEvents_SelectEventHandler handler)
        {
            lock (this)
            {
                // Shares the connection point with every other event kind, so a Select
                // subscription reuses a connection opened by an earlier add of any kind.
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _DGlgEvents_SinkHelper eventSinkHelper = new _DGlgEvents_SinkHelper();
                int cookie = 0;

                m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
                eventSinkHelper.m_dwCookie = cookie;
                eventSinkHelper.m_SelectDelegate = handler;
                m_aEventSinkHelpers.Add(eventSinkHelper);
            }
        }

        /// <summary>
        /// Matches only helpers whose Select delegate equals handler; helpers made for other kinds
        /// hold null there and are skipped.
        /// </summary>
        public void remove_Select(_DGlgEvents_SelectEventHandler handler)
        {
            lock (this)
            {
                if (null != m_aEventSinkHelpers)
                {
                    int len = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < len; i++)
                    {
                        _DGlgEvents_SinkHelper eventSinkHelper = (_DGlgEvents_SinkHelper) m_aEventSinkHelpers[i];
                        if ((null != eventSinkHelper.m_SelectDelegate) && (eventSinkHelper.m_SelectDelegate.Equals(handler)))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                            // As in remove_Input, the connection point is released only when this
                            // was the last helper of any kind.
                            if (len <= 1)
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
        }

        /// <summary>
        /// Same steps as add_Input, but the handler goes into the helper's Ready field.
        /// </summary>
        public void add_Ready(_DGlgEvents_ReadyEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _DGlgEvents_SinkHelper eventSinkHelper = new _DGlgEvents_SinkHelper();
                int cookie = 0;

                m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
                eventSinkHelper.m_dwCookie = cookie;
                eventSinkHelper.m_ReadyDelegate = handler;
                m_aEventSinkHelpers.Add(eventSinkHelper);
            }
        }

        /// <summary>
        /// Matches only helpers whose Ready delegate equals handler; the shared list and release
        /// rule are the same as in remove_Input.
        /// </summary>
        public void remove_Ready(_DGlgEvents_ReadyEventHandler handler)
        {
            lock (this)
            {
                if (null != m_aEventSinkHelpers)
                {
                    int len = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < len; i++)
                    {
                        _DGlgEvents_SinkHelper eventSinkHelper = (_DGlgEvents_SinkHelper) m_aEventSinkHelpers[i];
                        if ((null != eventSinkHelper.m_ReadyDelegate) && (eventSinkHelper.m_ReadyDelegate.Equals(handler)))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                            if (len <= 1)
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
        }

        /// <summary>
        /// Same steps as add_Input, but the handler goes into the helper's Select2 field, which is
        /// separate from Select, so a Select handler never matches here.
        /// </summary>
        public void add_Select2(_DGlgEvents_Select2EventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _DGlgEvents_SinkHelper eventSinkHelper = new _DGlgEvents_SinkHelper();
                int cookie = 0;

                m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
                eventSinkHelper.m_dwCookie = cookie;
                eventSinkHelper.m_Select2Delegate = handler;
                m_aEventSinkHelpers.Add(eventSinkHelper);
            }
        }

        /// <summary>
        /// Matches only on the Select2 field; a handler subscribed through add_Select is not found
        /// here even if it is the same delegate object.
        /// </summary>
        public void remove_Select2(_DGlgEvents_Select2EventHandler handler)
        {
            lock (this)
            {
                if (null != m_aEventSinkHelpers)
                {
                    int len = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < len; i++)
                    {
                        _DGlgEvents_SinkHelper eventSinkHelper = (_DGlgEvents_SinkHelper) m_aEventSinkHelpers[i];
                        if ((null != eventSinkHelper.m_Select2Delegate) && (eventSinkHelper.m_Select2Delegate.Equals(handler)))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                            if (len <= 1)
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
        }

        /// <summary>
        /// Same steps as add_Input, but the handler goes into the helper's Trace field.
        /// </summary>
        public void add_Trace(_DGlgEvents_TraceEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _DGlgEvents_SinkHelper eventSinkHelper = new _DGlgEvents_SinkHelper();
                int cookie = 0;

                m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
                eventSinkHelper.m_dwCookie = cookie;
                eventSinkHelper.m_TraceDelegate = handler;
                m_aEventSinkHelpers.Add(eventSinkHelper);
            }
        }

        /// <summary>
        /// Matches only on the Trace field; the connection point is released once the list would be
        /// empty.
        /// </summary>
        public void remove_Trace(_DGlgEvents_TraceEventHandler handler)
        {
            lock (this)
            {
                if (null != m_aEventSinkHelpers)
                {
                    int len = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < len; i++)
                    {
                        _DGlgEvents_SinkHelper eventSinkHelper = (_DGlgEvents_SinkHelper) m_aEventSinkHelpers[i];
                        if ((null != eventSinkHelper.m_TraceDelegate) && (eventSinkHelper.m_TraceDelegate.Equals(handler)))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                            if (len <= 1)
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
        }

        /// <summary>
        /// Same steps as add_Input, but the handler goes into the helper's Input2 field, kept apart
        /// from Input.
        /// </summary>
        public void add_Input2(_DGlgEvents_Input2EventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _DGlgEvents_SinkHelper eventSinkHelper = new _DGlgEvents_SinkHelper();
                int cookie = 0;

                m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
                eventSinkHelper.m_dwCookie = cookie;
                eventSinkHelper.m_Input2Delegate = handler;
                m_aEventSinkHelpers.Add(eventSinkHelper);
            }
        }

        /// <summary>
        /// Matches only on the Input2 field; an Input handler of equal value is skipped.
        /// </summary>
        public void remove_Input2(_DGlgEvents_Input2EventHandler handler)
        {
            lock (this)
            {
                if (null != m_aEventSinkHelpers)
                {
                    int len = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < len; i++)
                    {
                        _DGlgEvents_SinkHelper eventSinkHelper = (_DGlgEvents_SinkHelper) m_aEventSinkHelpers[i];
                        if ((null != eventSinkHelper.m_Input2Delegate) && (eventSinkHelper.m_Input2Delegate.Equals(handler)))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                            if (len <= 1)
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
        }

        /// <summary>
        /// Same steps as add_Input, but the handler goes into the helper's VCallback field.
        /// </summary>
        public void add_VCallback(_DGlgEvents_VCallbackEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _DGlgEvents_SinkHelper eventSinkHelper = new _DGlgEvents_SinkHelper();
                int cookie = 0;

                m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
                eventSinkHelper.m_dwCookie = cookie;
                eventSinkHelper.m_VCallbackDelegate = handler;
                m_aEventSinkHelpers.Add(eventSinkHelper);
            }
        }

        /// <summary>
        /// Matches only on the VCallback field, removing the first equal handler and releasing the
        /// connection point if no helpers remain.
        /// </summary>
        public void remove_VCallback(_DGlgEvents_VCallbackEventHandler handler)
        {
            lock (this)
            {
                if (null != m_aEventSinkHelpers)
                {
                    int len = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < len; i++)
                    {
                        _DGlgEvents_SinkHelper eventSinkHelper = (_DGlgEvents_SinkHelper) m_aEventSinkHelpers[i];
                        if ((null != eventSinkHelper.m_VCallbackDelegate) && (eventSinkHelper.m_VCallbackDelegate.Equals(handler)))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                            if (len <= 1)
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
        }

        /// <summary>
        /// Same steps as add_Input, but the handler goes into the helper's HCallback field.
        /// </summary>
        public void add_HCallback(_DGlgEvents_HCallbackEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _DGlgEvents_SinkHelper eventSinkHelper = new _DGlgEvents_SinkHelper();
                int cookie = 0;

                m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
                eventSinkHelper.m_dwCookie = cookie;
                eventSinkHelper.m_HCallbackDelegate = handler;
                m_aEventSinkHelpers.Add(eventSinkHelper);
            }
        }

        /// <summary>
        /// Matches only on the HCallback field; VCallback helpers hold null here and are skipped.
        /// </summary>
        public void remove_HCallback(_DGlgEvents_HCallbackEventHandler handler)
        {
            lock (this)
            {
                if (null != m_aEventSinkHelpers)
                {
                    int len = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < len; i++)
                    {
                        _DGlgEvents_SinkHelper eventSinkHelper = (_DGlgEvents_SinkHelper) m_aEventSinkHelpers[i];
                        if ((null != eventSinkHelper.m_HCallbackDelegate) && (eventSinkHelper.m_HCallbackDelegate.Equals(handler)))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                            if (len <= 1)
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
        }

        /// <summary>
        /// Same steps as add_Input, but the handler goes into the helper's Trace2 field, separate
        /// from Trace.
        /// </summary>
        public void add_Trace2(_DGlgEvents_Trace2EventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _DGlgEvents_SinkHelper eventSinkHelper = new _DGlgEvents_SinkHelper();
                int cookie = 0;

                m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
                eventSinkHelper.m_dwCookie = cookie;
                eventSinkHelper.m_Trace2Delegate = handler;
                m_aEventSinkHelpers.Add(eventSinkHelper);
            }
        }

        /// <summary>
        /// Matches only on the Trace2 field; the release rule counts helpers of every kind, not
        /// just Trace2.
        /// </summary>
        public void remove_Trace2(_DGlgEvents_Trace2EventHandler handler)
        {
            lock (this)
            {
                if (null != m_aEventSinkHelpers)
                {
                    int len = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < len; i++)
                    {
                        _DGlgEvents_SinkHelper eventSinkHelper = (_DGlgEvents_SinkHelper) m_aEventSinkHelpers[i];
                        if ((null != eventSinkHelper.m_Trace2Delegate) && (eventSinkHelper.m_Trace2Delegate.Equals(handler)))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                            if (len <= 1)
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
        }

        /// <summary>
        /// Same steps as add_Input, but the handler goes into the helper's Alarm field.
        /// </summary>
        public void add_Alarm(_DGlgEvents_AlarmEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _DGlgEvents_SinkHelper eventSinkHelper = new _DGlgEvents_SinkHelper();
                int cookie = 0;

                m_ConnectionPoint.Advise(eventSinkHelper, out cookie);
                eventSinkHelper.m_dwCookie = cookie;
                eventSinkHelper.m_AlarmDelegate = handler;
                m_aEventSinkHelpers.Add(eventSinkHelper);
            }
        }

        /// <summary>
        /// Matches only on the Alarm field; removing the last subscription of any kind releases the
        /// connection point here as in the other remove_ methods.
        /// </summary>
        public void remove_Alarm(_DGlgEvents_AlarmEventHandler handler)
        {
            lock (this)
            {
                if (null != m_aEventSinkHelpers)
                {
                    int len = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < len; i++)
                    {
                        _DGlgEvents_SinkHelper eventSinkHelper = (_DGlgEvents_SinkHelper) m_aEventSinkHelpers[i];
                        if ((null != eventSinkHelper.m_AlarmDelegate) && (eventSinkHelper.m_AlarmDelegate.Equals(handler)))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                            if (len <= 1)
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
        }

        /// <summary>
        /// The cast throws InvalidCastException if the object does not expose
        /// IConnectionPointContainer. A null container is accepted here but makes the first add
        /// fail inside Init with a NullReferenceException. No connection point is looked up until
        /// the first add.
        /// </summary>
        public _DGlgEvents_EventProvider(object container)
        {
            m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer) container);
        }

        /// <summary>
        /// Runs the finalizer body directly and then tells the garbage collector to skip it, so
        /// that body runs at Dispose time and not a second time on collection.
        /// </summary>
        public void Dispose()
        {
            this.Finalize();
            System.GC.SuppressFinalize(this);
        }
    }
}
