// Stand-in for torneTec.ProjectExperimentInternalLib5 (the XDesk frame's project manager): the connection points of
// the project manager and its navigator items. A component finds the connection point of an event interface
// (IConnectionPointContainer.FindConnectionPoint with the interface's GUID) and advises its sink there; the owner
// calls the advised sinks when it raises the event.
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using CONNECTDATA = System.Runtime.InteropServices.ComTypes.CONNECTDATA;

namespace torneTec.ProjectExperimentInternalLib5
{
    /// <summary>
    /// A connection point for one event interface: keeps the advised sinks by cookie.
    /// </summary>
    public sealed class DSConnectionPoint : IConnectionPoint
    {
        /// <summary>CONNECT_E_NOCONNECTION: the cookie or the interface is unknown.</summary>
        public const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);

        /// <summary>CONNECT_E_CANNOTCONNECT: the sink does not implement the event interface.</summary>
        public const int CONNECT_E_CANNOTCONNECT = unchecked((int)0x80040202);

        private readonly IConnectionPointContainer container;
        private readonly SortedDictionary<int, object> sinks = new SortedDictionary<int, object>();
        private int nextCookie = 1;

        /// <summary>Initializes a new instance of the <see cref="DSConnectionPoint"/> class.</summary>
        /// <param name="container">The object the connection point belongs to.</param>
        /// <param name="eventInterface">The event interface the sinks implement.</param>
        public DSConnectionPoint(IConnectionPointContainer container, Type eventInterface)
        {
            this.container = container;
            this.EventInterface = eventInterface;
        }

        /// <summary>Gets the event interface the sinks implement.</summary>
        public Type EventInterface { get; }

        /// <summary>Gets the advised sinks that implement the given interface, in the order they were advised.</summary>
        /// <typeparam name="T">The interface, e.g. IDSProjectManagerEvents4.</typeparam>
        /// <returns>The sinks (a copy, so sinks may unadvise while called).</returns>
        public IReadOnlyList<T> GetSinks<T>()
        {
            return this.sinks.Values.OfType<T>().ToList();
        }

        /// <inheritdoc/>
        public void Advise(object pUnkSink, out int pdwCookie)
        {
            if (pUnkSink == null || !this.EventInterface.IsInstanceOfType(pUnkSink))
            {
                throw new COMException("The sink does not implement " + this.EventInterface.Name + ".", CONNECT_E_CANNOTCONNECT);
            }

            pdwCookie = this.nextCookie++;
            this.sinks.Add(pdwCookie, pUnkSink);
        }

        /// <inheritdoc/>
        public void Unadvise(int dwCookie)
        {
            if (!this.sinks.Remove(dwCookie))
            {
                throw new COMException("No sink is advised with cookie " + dwCookie + ".", CONNECT_E_NOCONNECTION);
            }
        }

        /// <inheritdoc/>
        public void EnumConnections(out IEnumConnections ppEnum)
        {
            ppEnum = new ConnectionEnumerator(this.sinks.Select(pair => new CONNECTDATA { dwCookie = pair.Key, pUnk = pair.Value }).ToList(), 0);
        }

        /// <inheritdoc/>
        public void GetConnectionInterface(out Guid pIID)
        {
            pIID = this.EventInterface.GUID;
        }

        /// <inheritdoc/>
        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
        {
            ppCPC = this.container;
        }

        /// <summary>
        /// Enumerates the connections of a connection point (a snapshot taken by EnumConnections).
        /// </summary>
        private sealed class ConnectionEnumerator : IEnumConnections
        {
            private readonly List<CONNECTDATA> connections;
            private int position;

            public ConnectionEnumerator(List<CONNECTDATA> connections, int position)
            {
                this.connections = connections;
                this.position = position;
            }

            public int Next(int celt, CONNECTDATA[] rgelt, IntPtr pceltFetched)
            {
                int fetched = 0;
                while (fetched < celt && this.position < this.connections.Count)
                {
                    rgelt[fetched++] = this.connections[this.position++];
                }

                if (pceltFetched != IntPtr.Zero)
                {
                    Marshal.WriteInt32(pceltFetched, fetched);
                }

                return fetched == celt ? 0 : 1;
            }

            public int Skip(int celt)
            {
                int skipped = Math.Min(celt, this.connections.Count - this.position);
                this.position += skipped;
                return skipped == celt ? 0 : 1;
            }

            public void Reset()
            {
                this.position = 0;
            }

            public void Clone(out IEnumConnections ppenum)
            {
                ppenum = new ConnectionEnumerator(this.connections, this.position);
            }
        }
    }

    /// <summary>
    /// An object with connection points, one per event interface; the base of objects that raise COM-style events.
    /// </summary>
    public class DSConnectionPointContainer : IConnectionPointContainer
    {
        private readonly List<DSConnectionPoint> connectionPoints = new List<DSConnectionPoint>();

        /// <summary>Initializes a new instance of the <see cref="DSConnectionPointContainer"/> class.</summary>
        /// <param name="eventInterfaces">The event interfaces, one connection point each.</param>
        public DSConnectionPointContainer(params Type[] eventInterfaces)
        {
            foreach (Type eventInterface in eventInterfaces)
            {
                this.connectionPoints.Add(new DSConnectionPoint(this, eventInterface));
            }
        }

        /// <summary>Gets the sinks advised at the connection point of an event interface that implement T.</summary>
        /// <typeparam name="T">The interface the sinks are called through.</typeparam>
        /// <param name="eventInterface">The event interface of the connection point.</param>
        /// <returns>The sinks (a copy, so sinks may unadvise while called).</returns>
        public IReadOnlyList<T> GetSinks<T>(Type eventInterface)
        {
            DSConnectionPoint point = this.connectionPoints.FirstOrDefault(p => p.EventInterface == eventInterface);
            return point?.GetSinks<T>() ?? (IReadOnlyList<T>)new T[0];
        }

        /// <inheritdoc/>
        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            Guid iid = riid;
            ppCP = this.connectionPoints.FirstOrDefault(p => p.EventInterface.GUID == iid);
            if (ppCP == null)
            {
                throw new COMException("No connection point for " + iid + ".", DSConnectionPoint.CONNECT_E_NOCONNECTION);
            }
        }

        /// <inheritdoc/>
        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            ppEnum = new ConnectionPointEnumerator(this.connectionPoints.Cast<IConnectionPoint>().ToList(), 0);
        }

        /// <summary>
        /// Enumerates the connection points of a container.
        /// </summary>
        private sealed class ConnectionPointEnumerator : IEnumConnectionPoints
        {
            private readonly List<IConnectionPoint> points;
            private int position;

            public ConnectionPointEnumerator(List<IConnectionPoint> points, int position)
            {
                this.points = points;
                this.position = position;
            }

            public int Next(int celt, IConnectionPoint[] rgelt, IntPtr pceltFetched)
            {
                int fetched = 0;
                while (fetched < celt && this.position < this.points.Count)
                {
                    rgelt[fetched++] = this.points[this.position++];
                }

                if (pceltFetched != IntPtr.Zero)
                {
                    Marshal.WriteInt32(pceltFetched, fetched);
                }

                return fetched == celt ? 0 : 1;
            }

            public int Skip(int celt)
            {
                int skipped = Math.Min(celt, this.points.Count - this.position);
                this.position += skipped;
                return skipped == celt ? 0 : 1;
            }

            public void Reset()
            {
                this.position = 0;
            }

            public void Clone(out IEnumConnectionPoints ppenum)
            {
                ppenum = new ConnectionPointEnumerator(this.points, this.position);
            }
        }
    }
}
