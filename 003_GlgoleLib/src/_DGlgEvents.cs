/*
 * Declares the dispatch-only event contract that the graphics control raises, plus one delegate
 * type per event with the same parameter list. _DGlgEvents_SinkHelper implements the interface and
 * forwards each call to a delegate of the matching type. _DGlgEvents_Event is how .NET callers add
 * and remove those delegates. Because the interface is IDispatch-based, a caller picks the method
 * by its DispId number, not by its position in the declaration.
 */
namespace GlgoleLib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The control's outgoing event interface; each event hands the viewport object, and Input,
    /// Select, Trace, Alarm and their "2" forms hand one more object.
    /// </summary>
    [ComImport, Guid("51355699-3873-11CF-BA3F-94DE505063C0"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DGlgEvents
    {
        /// <summary>
        /// These DispId numbers must stay as they are, because the control invokes each event by
        /// number; renumbering one would deliver that event to a different method.
        /// </summary>
        [DispId(1)] void Input(object viewport, object message);
        [DispId(2)] void Select(object viewport, object selection);
        [DispId(3)] void Ready(object viewport);
        [DispId(4)] void Select2(object viewport, object selection);
        [DispId(5)] void Trace(object viewport, object traceInfo);
        [DispId(6)] void Input2(object viewport, object message);
        [DispId(7)] void VCallback(object viewport);
        [DispId(8)] void HCallback(object viewport);
        [DispId(9)] void Trace2(object viewport, object traceInfo);
        [DispId(10)] void Alarm(object viewport, object message);
    }

    /// <summary>
    /// Each delegate has exactly the parameters of its interface method, so the sink passes on the
    /// arguments it receives unchanged.
    /// </summary>
    public delegate void _DGlgEvents_InputEventHandler(object viewport, object message);
    public delegate void _DGlgEvents_SelectEventHandler(object viewport, object selection);
    public delegate void _DGlgEvents_ReadyEventHandler(object viewport);
    public delegate void _DGlgEvents_Select2EventHandler(object viewport, object selection);
    public delegate void _DGlgEvents_TraceEventHandler(object viewport, object traceInfo);
    public delegate void _DGlgEvents_Input2EventHandler(object viewport, object message);
    public delegate void _DGlgEvents_VCallbackEventHandler(object viewport);
    public delegate void _DGlgEvents_HCallbackEventHandler(object viewport);
    public delegate void _DGlgEvents_Trace2EventHandler(object viewport, object traceInfo);
    public delegate void _DGlgEvents_AlarmEventHandler(object viewport, object message);
}
