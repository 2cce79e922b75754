// Stand-in for torneTec.Common.VariableAccessLib (the XDesk frame's variable access library): the COM-style
// connection points through which the variable access manager calls the event sinks advised to it.
using System.Runtime.InteropServices.ComTypes;
using Marshal = System.Runtime.InteropServices.Marshal;

namespace torneTec.Common.VariableAccessLib
{
    /// <summary>
    /// A connection point for sinks of type <typeparamref name="TSink"/>; its interface id is <c>typeof(TSink).GUID</c>.
    /// </summary>
    internal sealed class ConnectionPoint<TSink> : IConnectionPoint
        where TSink : class
    {
        private readonly IConnectionPointContainer container;
        private readonly Dictionary<int, TSink> sinks = new Dictionary<int, TSink>();
        private int nextCookie = 1;

        public ConnectionPoint(IConnectionPointContainer container)
        {
            this.container = container;
        }

        public void GetConnectionInterface(out Guid pIID)
        {
            pIID = typeof(TSink).GUID;
        }

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
        {
            ppCPC = container;
        }

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            if (!(pUnkSink is TSink sink))
            {
                throw new ArgumentException("The sink does not implement " + typeof(TSink).Name + ".", nameof(pUnkSink));
            }

            pdwCookie = nextCookie++;
            sinks.Add(pdwCookie, sink);
        }

        public void Unadvise(int dwCookie)
        {
            sinks.Remove(dwCookie);
        }

        public void EnumConnections(out IEnumConnections ppEnum)
        {
            ppEnum = new ConnectionEnumerator(sinks.Select(pair => new CONNECTDATA { dwCookie = pair.Key, pUnk = pair.Value }).ToArray(), 0);
        }

        /// <summary>
        /// Calls <paramref name="call"/> for each advised sink.
        /// </summary>
        public void Raise(Action<TSink> call)
        {
            foreach (TSink sink in sinks.Values.ToArray())
            {
                call(sink);
            }
        }

        /// <summary>
        /// Removes all sinks.
        /// </summary>
        public void Clear()
        {
            sinks.Clear();
        }

        private sealed class ConnectionEnumerator : IEnumConnections
        {
            private readonly CONNECTDATA[] items;
            private int position;

            public ConnectionEnumerator(CONNECTDATA[] items, int position)
            {
                this.items = items;
                this.position = position;
            }

            public int Next(int celt, CONNECTDATA[] rgelt, IntPtr pceltFetched)
            {
                int fetched = 0;
                while (fetched < celt && position < items.Length)
                {
                    rgelt[fetched++] = items[position++];
                }

                if (pceltFetched != IntPtr.Zero)
                {
                    Marshal.WriteInt32(pceltFetched, fetched);
                }

                return fetched == celt ? 0 : 1;
            }

            public int Skip(int celt)
            {
                position = Math.Min(items.Length, position + celt);
                return position < items.Length ? 0 : 1;
            }

            public void Reset()
            {
                position = 0;
            }

            public void Clone(out IEnumConnections ppenum)
            {
                ppenum = new ConnectionEnumerator(items, position);
            }
        }
    }

    /// <summary>
    /// Enumerates connection points.
    /// </summary>
    internal sealed class ConnectionPointEnumerator : IEnumConnectionPoints
    {
        private readonly IConnectionPoint[] items;
        private int position;

        public ConnectionPointEnumerator(IConnectionPoint[] items, int position)
        {
            this.items = items;
            this.position = position;
        }

        public int Next(int celt, IConnectionPoint[] rgelt, IntPtr pceltFetched)
        {
            int fetched = 0;
            while (fetched < celt && position < items.Length)
            {
                rgelt[fetched++] = items[position++];
            }

            if (pceltFetched != IntPtr.Zero)
            {
                Marshal.WriteInt32(pceltFetched, fetched);
            }

            return fetched == celt ? 0 : 1;
        }

        public int Skip(int celt)
        {
            position = Math.Min(items.Length, position + celt);
            return position < items.Length ? 0 : 1;
        }

        public void Reset()
        {
            position = 0;
        }

        public void Clone(out IEnumConnectionPoints ppenum)
        {
            ppenum = new ConnectionPointEnumerator(items, position);
        }
    }
}
