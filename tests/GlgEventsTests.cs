/*
 * Checks the COM event provider for the Glg control the way the runtime builds it. The constructor
 * reads the provider type from the event interface's ComEventInterfaceAttribute and creates it
 * over a GlgControl. The control's Fire methods then raise events into handlers added through the
 * add_ and remove_ methods, and each handler appends a line to received so a test can compare the
 * list with what it fired. The private m_ConnectionPoint field, read by reflection, shows whether
 * the provider holds a connection to the control. xUnit builds a new instance per test, so
 * control, provider and list start fresh each time.
 */
namespace BackEnd.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using GlgoleLib;
    using GlgoleLib.Stubs;
    using Xunit;

    public class GlgEventsTests : IDisposable
    {
        private readonly GlgControl control = new GlgControl();
        private readonly _DGlgEvents_Event events;
        private readonly List<string> received = new List<string>();

        public GlgEventsTests()
        {
            // As the runtime does: the event interface names the provider, which gets the control.
            ComEventInterfaceAttribute attribute = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(
                typeof(_DGlgEvents_Event), typeof(ComEventInterfaceAttribute));
            Assert.Equal(typeof(_DGlgEvents), attribute.SourceInterface);
            // Activator hands control to the provider's constructor, so the provider is built over
            // this control and listens to its events.
            events = (_DGlgEvents_Event)Activator.CreateInstance(attribute.EventProvider, control);
        }

        /// <summary>
        /// Disconnects whatever handlers a test left. After DisposeDisconnectsEveryHandler this is
        /// the second Dispose on the same provider.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)events).Dispose();
        }

        private object ConnectionPoint
        {
            // Null once the last handler is removed or the provider is disposed. Tests compare its
            // identity to tell a kept connection from a new one.
            get { return events.GetType().GetField("m_ConnectionPoint", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(events); }
        }

        /// <summary>
        /// Raises all ten events once, in a fixed order that the first test's expected list
        /// repeats.
        /// </summary>
        private void FireAll()
        {
            control.FireInput("v", "input");
            control.FireSelect("v", "select");
            control.FireReady("v");
            control.FireSelect2("v", "select2");
            control.FireTrace("v", "trace");
            control.FireInput2("v", "input2");
            control.FireVCallback("v");
            control.FireHCallback("v");
            control.FireTrace2("v", "trace2");
            control.FireAlarm("v", "alarm");
        }

        [Fact]
        public void EachEventReachesOnlyTheHandlersOfItsKind()
        {
            // Kept in a variable so the same delegate instance can be removed later.
            _DGlgEvents_InputEventHandler input = (v, m) => received.Add("Input " + v + " " + m);
            events.add_Input(input);
            events.add_Select((v, s) => received.Add("Select " + v + " " + s));
            events.add_Ready(v => received.Add("Ready " + v));
            events.add_Select2((v, s) => received.Add("Select2 " + v + " " + s));
            events.add_Trace((v, t) => received.Add("Trace " + v + " " + t));
            events.add_Input2((v, m) => received.Add("Input2 " + v + " " + m));
            events.add_VCallback(v => received.Add("VCallback " + v));
            events.add_HCallback(v => received.Add("HCallback " + v));
            events.add_Trace2((v, t) => received.Add("Trace2 " + v + " " + t));
            events.add_Alarm((v, m) => received.Add("Alarm " + v + " " + m));

            FireAll();
            Assert.Equal(new[] { "Input v input", "Select v select", "Ready v", "Select2 v select2", "Trace v trace",
                "Input2 v input2", "VCallback v", "HCallback v", "Trace2 v trace2", "Alarm v alarm" }, received);

            // With Input removed, the other nine handlers still get their events: ten fired minus
            // one.
            received.Clear();
            events.remove_Input(input);
            FireAll();
            Assert.Equal(9, received.Count);
            Assert.DoesNotContain("Input v input", received);
        }

        [Fact]
        public void RemovingTheLastHandlerReleasesTheConnectionAndTheNextAddConnectsAgain()
        {
            _DGlgEvents_ReadyEventHandler ready = v => received.Add("Ready");
            _DGlgEvents_AlarmEventHandler alarm = (v, m) => received.Add("Alarm");
            events.add_Ready(ready);
            events.add_Alarm(alarm);
            object connection = ConnectionPoint;
            events.remove_Ready(ready);
            // Alarm still has a handler, so the same connection object must stay.
            Assert.Same(connection, ConnectionPoint);
            events.remove_Alarm(alarm);
            // No handler of any kind remains, so the connection is released.
            Assert.Null(ConnectionPoint);

            events.add_Ready(ready);
            FireAll();
            // FireAll raises all ten events, but only the re-added Ready handler is connected,
            // which shows the new connection is live.
            Assert.Equal(new[] { "Ready" }, received);
        }

        [Fact]
        public void AHandlerAddedTwiceNeedsTwoRemovesAndAnUnknownOneIsIgnored()
        {
            _DGlgEvents_TraceEventHandler trace = (v, t) => received.Add("Trace");
            events.add_Trace(trace);
            // The same delegate added twice is registered twice, so one FireTrace adds two lines.
            events.add_Trace(trace);
            // These lambdas are new delegates equal to nothing added. Removing them changes
            // nothing, even from Select, which has no handler at all.
            events.remove_Trace((v, t) => received.Add("other"));
            events.remove_Select((v, s) => received.Add("other"));
            control.FireTrace("v", "t");
            Assert.Equal(2, received.Count);

            events.remove_Trace(trace);
            control.FireTrace("v", "t");
            Assert.Equal(3, received.Count);
            events.remove_Trace(trace);
            control.FireTrace("v", "t");
            // The second remove takes the last copy, so the count stays at three.
            Assert.Equal(3, received.Count);
        }

        [Fact]
        public void DisposeDisconnectsEveryHandler()
        {
            events.add_Input((v, m) => received.Add("Input"));
            events.add_HCallback(v => received.Add("HCallback"));
            ((IDisposable)events).Dispose();
            // The connection is dropped although two handlers were still added.
            Assert.Null(ConnectionPoint);
            FireAll();
            Assert.Empty(received);
        }
    }
}
