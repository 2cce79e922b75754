// Stand-in for torneTec.ProjectExperimentInternalLib5 (the XDesk frame's project manager): the connection points of
// the project manager and its navigator items (also used by the variable access manager of
// torneTec.Common.VariableAccessLib). A component finds the connection point of an event interface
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
        /// <summary>CONNECT_E_NOCONNECTION: no connection point for the interface.</summary>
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

        /// <summary>
        /// Removes the sink advised with the cookie; an unknown cookie is ignored (the plug-in unadvises again after
        /// the owner has dropped its sinks, see <see cref="DSConnectionPointContainer.ClearSinks"/>).
        /// </summary>
        /// <param name="dwCookie">The cookie Advise returned.</param>
        public void Unadvise(int dwCookie)
        {
            this.sinks.Remove(dwCookie);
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

        /// <summary>Removes all sinks.</summary>
        internal void Clear()
        {
            this.sinks.Clear();
        }

        /// <summary>
        /// Enumerates the connections of a connection point (a snapshot taken by EnumConnections).
        /// </summary>
        private sealed class ConnectionEnumerator : SnapshotEnumerator<CONNECTDATA>, IEnumConnections
        {
            public ConnectionEnumerator(List<CONNECTDATA> connections, int position)
                : base(connections, position)
            {
            }

            public void Clone(out IEnumConnections ppenum)
            {
                ppenum = new ConnectionEnumerator(this.Items, this.Position);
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

        /// <summary>Calls each sink advised at the connection point of the event interface T.</summary>
        /// <typeparam name="T">The event interface.</typeparam>
        /// <param name="call">The call of the event method.</param>
        protected void Raise<T>(Action<T> call)
        {
            foreach (T sink in this.GetSinks<T>(typeof(T)))
            {
                call(sink);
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

        /// <summary>Removes the sinks of all connection points.</summary>
        protected void ClearSinks()
        {
            foreach (DSConnectionPoint point in this.connectionPoints)
            {
                point.Clear();
            }
        }

        /// <summary>
        /// Enumerates the connection points of a container.
        /// </summary>
        private sealed class ConnectionPointEnumerator : SnapshotEnumerator<IConnectionPoint>, IEnumConnectionPoints
        {
            public ConnectionPointEnumerator(List<IConnectionPoint> points, int position)
                : base(points, position)
            {
            }

            public void Clone(out IEnumConnectionPoints ppenum)
            {
                ppenum = new ConnectionPointEnumerator(this.Items, this.Position);
            }
        }
    }

    /// <summary>
    /// Walks a snapshot of items: the Next, Skip and Reset of the COM enumerators of connections and connection points.
    /// </summary>
    /// <typeparam name="T">The item type.</typeparam>
    internal abstract class SnapshotEnumerator<T>
    {
        /// <summary>Initializes a new instance of the <see cref="SnapshotEnumerator{T}"/> class.</summary>
        /// <param name="items">The snapshot.</param>
        /// <param name="position">The index of the next item.</param>
        protected SnapshotEnumerator(List<T> items, int position)
        {
            this.Items = items;
            this.Position = position;
        }

        /// <summary>Gets the snapshot.</summary>
        protected List<T> Items { get; }

        /// <summary>Gets the index of the next item.</summary>
        protected int Position { get; private set; }

        /// <summary>Copies up to celt items into rgelt and writes their number to pceltFetched (if not null).</summary>
        /// <returns>0 (S_OK) if celt items were fetched, else 1 (S_FALSE).</returns>
        public int Next(int celt, T[] rgelt, IntPtr pceltFetched)
        {
            int fetched = 0;
            while (fetched < celt && this.Position < this.Items.Count)
            {
                rgelt[fetched++] = this.Items[this.Position++];
            }

            if (pceltFetched != IntPtr.Zero)
            {
                Marshal.WriteInt32(pceltFetched, fetched);
            }

            return fetched == celt ? 0 : 1;
        }

        /// <summary>Skips up to celt items.</summary>
        /// <returns>0 (S_OK) if celt items were skipped, else 1 (S_FALSE).</returns>
        public int Skip(int celt)
        {
            int skipped = Math.Min(celt, this.Items.Count - this.Position);
            this.Position += skipped;
            return skipped == celt ? 0 : 1;
        }

        /// <summary>Starts again at the first item.</summary>
        public void Reset()
        {
            this.Position = 0;
        }
    }
}
