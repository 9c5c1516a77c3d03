// Stand-in for the ActiveX graphics control whose outgoing _DGlgEvents GlgoleLib connects to;
// that control and Windows COM are not on this machine. It hands out its connection point as a
// real COM wrapper, as COM does, keeps the advised sinks by cookie and fires each event kind into
// every sink through _DGlgEvents.
namespace GlgoleLib.Stubs
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    public class GlgControl : IConnectionPointContainer
    {
        private const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);
        private readonly EventConnectionPoint connectionPoint = new EventConnectionPoint();

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != typeof(_DGlgEvents).GUID)
            {
                throw new COMException("The control has no connection point for " + riid, CONNECT_E_NOCONNECTION);
            }
            IntPtr unknown = Marshal.GetComInterfaceForObject(connectionPoint, typeof(IConnectionPoint));
            ppCP = (IConnectionPoint)Marshal.GetTypedObjectForIUnknown(unknown, typeof(ConnectionPointWrapper));
            Marshal.Release(unknown);
        }

        /// <summary>
        /// This stub throws NotImplementedException, whereas a COM connection point container
        /// returns an enumerator over its points.
        /// </summary>
        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            throw new NotImplementedException();
        }

        public void FireInput(object viewport, object message) { Fire(sink => sink.Input(viewport, message)); }
        public void FireSelect(object viewport, object selection) { Fire(sink => sink.Select(viewport, selection)); }
        public void FireReady(object viewport) { Fire(sink => sink.Ready(viewport)); }
        public void FireSelect2(object viewport, object selection) { Fire(sink => sink.Select2(viewport, selection)); }
        public void FireTrace(object viewport, object traceInfo) { Fire(sink => sink.Trace(viewport, traceInfo)); }
        public void FireInput2(object viewport, object message) { Fire(sink => sink.Input2(viewport, message)); }
        public void FireVCallback(object viewport) { Fire(sink => sink.VCallback(viewport)); }
        public void FireHCallback(object viewport) { Fire(sink => sink.HCallback(viewport)); }
        public void FireTrace2(object viewport, object traceInfo) { Fire(sink => sink.Trace2(viewport, traceInfo)); }
        public void FireAlarm(object viewport, object message) { Fire(sink => sink.Alarm(viewport, message)); }

        private void Fire(Action<_DGlgEvents> call)
        {
            foreach (_DGlgEvents sink in connectionPoint.Sinks())
            {
                call(sink);
            }
        }

        [ComImport, Guid("3C1A6E02-7F41-4B8E-9D57-2A0E51C4B7D3")]
        private class ConnectionPointWrapper
        {
        }

        [ClassInterface(ClassInterfaceType.None)]
        private class EventConnectionPoint : IConnectionPoint
        {
            private readonly SortedDictionary<int, object> sinks = new SortedDictionary<int, object>();
            private int nextCookie = 1;

            public List<object> Sinks()
            {
                lock (sinks)
                {
                    return new List<object>(sinks.Values);
                }
            }

            public void Advise(object pUnkSink, out int pdwCookie)
            {
                lock (sinks)
                {
                    pdwCookie = nextCookie++;
                    sinks.Add(pdwCookie, pUnkSink);
                }
            }

            public void Unadvise(int dwCookie)
            {
                lock (sinks)
                {
                    if (!sinks.Remove(dwCookie))
                    {
                        throw new COMException("No sink is advised with cookie " + dwCookie, CONNECT_E_NOCONNECTION);
                    }
                }
            }

            public void GetConnectionInterface(out Guid pIID)
            {
                pIID = typeof(_DGlgEvents).GUID;
            }

            /// <summary>
            /// Throws in this stub, whereas a COM connection point returns the container that owns
            /// it.
            /// </summary>
            public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Throws in this stub, whereas a COM connection point returns an enumerator over its
            /// current connections.
            /// </summary>
            public void EnumConnections(out IEnumConnections ppEnum)
            {
                throw new NotImplementedException();
            }
        }
    }
}
