/*
 * Gives .NET callers an add and a remove method for each of the ten control events. The
 * ComEventInterface attribute ties this interface to the source interface _DGlgEvents and to the
 * provider class that does the work. A caller creates the provider for the control, casts it to
 * this interface and adds a delegate. Removing that same delegate later stops its calls.
 */
namespace GlgoleLib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The .NET side of _DGlgEvents: the runtime's COM event support creates the provider named
    /// here, passing the control, and each add/remove pair connects one event kind.
    /// </summary>
    [ComVisible(false), ComEventInterface(typeof(_DGlgEvents), typeof(_DGlgEvents_EventProvider))]
    public interface _DGlgEvents_Event
    {
        /// <summary>
        /// Pass remove the same delegate object that add received, as the example does by keeping
        /// each handler in a variable.
        /// </summary>
        void add_Input(_DGlgEvents_InputEventHandler handler);
        void remove_Input(_DGlgEvents_InputEventHandler handler);
        void add_Select(_DGlgEvents_SelectEventHandler handler);
        void remove_Select(_DGlgEvents_SelectEventHandler handler);
        void add_Ready(_DGlgEvents_ReadyEventHandler handler);
        void remove_Ready(_DGlgEvents_ReadyEventHandler handler);
        void add_Select2(_DGlgEvents_Select2EventHandler handler);
        void remove_Select2(_DGlgEvents_Select2EventHandler handler);
        void add_Trace(_DGlgEvents_TraceEventHandler handler);
        void remove_Trace(_DGlgEvents_TraceEventHandler handler);
        void add_Input2(_DGlgEvents_Input2EventHandler handler);
        void remove_Input2(_DGlgEvents_Input2EventHandler handler);
        void add_VCallback(_DGlgEvents_VCallbackEventHandler handler);
        void remove_VCallback(_DGlgEvents_VCallbackEventHandler handler);
        void add_HCallback(_DGlgEvents_HCallbackEventHandler handler);
        void remove_HCallback(_DGlgEvents_HCallbackEventHandler handler);
        void add_Trace2(_DGlgEvents_Trace2EventHandler handler);
        void remove_Trace2(_DGlgEvents_Trace2EventHandler handler);
        void add_Alarm(_DGlgEvents_AlarmEventHandler handler);
        void remove_Alarm(_DGlgEvents_AlarmEventHandler handler);
    }
}
