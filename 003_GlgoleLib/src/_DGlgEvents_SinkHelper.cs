/*
 * Receives the control's event calls as an implementation of _DGlgEvents and forwards each one to
 * the delegate field of the same kind. m_dwCookie holds the number that the connection point
 * returned when this sink was advised. Finalize later passes that number to Unadvise to disconnect
 * the sink. A call whose delegate field is null is dropped without error.
 */
namespace GlgoleLib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// One sink per subscribed handler: the control calls it through _DGlgEvents, and only the
    /// delegate of the subscribed kind is set.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    internal sealed class _DGlgEvents_SinkHelper : _DGlgEvents
    {
        /// <summary>
        /// Finalize passes this value to Unadvise, so it has to hold the cookie from Advise before
        /// the provider can disconnect this sink.
        /// </summary>
        public int m_dwCookie;
        public _DGlgEvents_InputEventHandler m_InputDelegate;
        public _DGlgEvents_SelectEventHandler m_SelectDelegate;
        public _DGlgEvents_ReadyEventHandler m_ReadyDelegate;
        public _DGlgEvents_Select2EventHandler m_Select2Delegate;
        public _DGlgEvents_TraceEventHandler m_TraceDelegate;
        public _DGlgEvents_Input2EventHandler m_Input2Delegate;
        public _DGlgEvents_VCallbackEventHandler m_VCallbackDelegate;
        public _DGlgEvents_HCallbackEventHandler m_HCallbackDelegate;
        public _DGlgEvents_Trace2EventHandler m_Trace2Delegate;
        public _DGlgEvents_AlarmEventHandler m_AlarmDelegate;

        /// <summary>
        /// An advised sink is called for every event kind, yet only one delegate field is set per
        /// sink. This null check turns the calls of every other kind into no-ops.
        /// </summary>
        public void Input(object viewport, object message)
        {
            if (m_InputDelegate != null) m_InputDelegate(viewport, message);
        }

        public void Select(object viewport, object selection)
        {
            if (m_SelectDelegate != null) m_SelectDelegate(viewport, selection);
        }

        public void Ready(object viewport)
        {
            if (m_ReadyDelegate != null) m_ReadyDelegate(viewport);
        }

        public void Select2(object viewport, object selection)
        {
            if (m_Select2Delegate != null) m_Select2Delegate(viewport, selection);
        }

        public void Trace(object viewport, object traceInfo)
        {
            if (m_TraceDelegate != null) m_TraceDelegate(viewport, traceInfo);
        }

        public void Input2(object viewport, object message)
        {
            if (m_Input2Delegate != null) m_Input2Delegate(viewport, message);
        }

        public void VCallback(object viewport)
        {
            if (m_VCallbackDelegate != null) m_VCallbackDelegate(viewport);
        }

        public void HCallback(object viewport)
        {
            if (m_HCallbackDelegate != null) m_HCallbackDelegate(viewport);
        }

        public void Trace2(object viewport, object traceInfo)
        {
            if (m_Trace2Delegate != null) m_Trace2Delegate(viewport, traceInfo);
        }

        public void Alarm(object viewport, object message)
        {
            if (m_AlarmDelegate != null) m_AlarmDelegate(viewport, message);
        }
    }
}
