/*
 * Walks GlgoleLib's event path against the stub control. It reads the provider type from the
 * ComEventInterface attribute and creates it with the control, as the runtime would. It then
 * subscribes Input and Ready and fires both. Each handler is then removed and its event fired
 * again, showing that nothing is delivered after removal. The provider is disposed last.
 */
namespace GlgoleLib.Example
{
    using System;
    using System.Runtime.InteropServices;
    using GlgoleLib.Stubs;

    public static class Program
    {
        public static void Main()
        {
            GlgControl control = new GlgControl();

            // The host's part: the runtime creates the provider that the event interface names.
            ComEventInterfaceAttribute attribute = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(
                typeof(_DGlgEvents_Event), typeof(ComEventInterfaceAttribute));
            // Activator passes the control as the provider constructor's only argument.
            _DGlgEvents_Event events = (_DGlgEvents_Event)Activator.CreateInstance(attribute.EventProvider, control);

            _DGlgEvents_InputEventHandler onInput = (viewport, message) => Console.WriteLine("Input: {0} {1}", viewport, message);
            _DGlgEvents_ReadyEventHandler onReady = viewport => Console.WriteLine("Ready: {0}", viewport);
            events.add_Input(onInput);
            events.add_Ready(onReady);

            control.FireInput("viewport", "Activate");
            control.FireReady("viewport");

            events.remove_Input(onInput);
            Console.WriteLine("Input handler removed");
            control.FireInput("viewport", "not delivered");
            control.FireReady("viewport");

            events.remove_Ready(onReady);
            Console.WriteLine("Ready handler removed");
            control.FireReady("not delivered");

            ((IDisposable)events).Dispose();
            Console.WriteLine("Disposed");
        }
    }
}
