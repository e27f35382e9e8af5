// Stand-in for pfapinet, the .NET API of the protocol filtering engine that runs over the network
// filter driver (its native library does not exist here). It keeps the filters added to each
// connection that nfapinet hands it, and lets a caller send an HTTP request or the start of a TLS
// handshake over such a connection: an HTTP filter gets the request as an object to check in
// dataAvailable, an SSL part-check filter gets the handshake, carrying the server name, in
// dataPartAvailable. What the handler posts back is kept per connection. The streams of an object
// are in memory; the PFStream handle of 002's NativeTypes.cs points at them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using nfapinet;

namespace pfapinet
{
    public enum PF_ObjectType
    {
        OT_NULL = 0,
        OT_HTTP_REQUEST = 1,
        OT_HTTP_RESPONSE = 2,
        OT_SSL_HANDSHAKE_OUTGOING = 3,
    }

    public enum PF_FilterType
    {
        FT_NONE = 0,
        FT_SSL = 1,
        FT_HTTP = 2,
    }

    [Flags]
    public enum PF_FilterFlags
    {
        FF_DEFAULT = 0,
        FF_ACTIVE = 1,
        FF_PARSE_ON_DEMAND = 2,
        FF_PART_CHECK = 4,
        FF_PART_REPLACE = 8,
        FF_IGNORE_PIPELINED = 16,
    }

    public enum PF_OpTarget
    {
        OT_FIRST = 0,
        OT_LAST = 1,
    }

    public enum PF_DATA_PART_CHECK_RESULT
    {
        DPCR_MORE_DATA_REQUIRED = 0,
        DPCR_BYPASS = 1,
        DPCR_FILTER = 2,
        DPCR_BLOCK = 3,
    }

    public class PFObject
    {
        private readonly PF_ObjectType _type;
        private readonly List<GCHandle> _streams;
        private bool _readOnly;

        private PFObject(PF_ObjectType type, List<GCHandle> streams)
        {
            _type = type;
            _streams = streams;
        }

        public static PFObject create(PF_ObjectType type, int nStreams)
        {
            var streams = new List<GCHandle>();
            for (int i = 0; i < nStreams; i++)
                streams.Add(GCHandle.Alloc(new MemoryStream()));
            return new PFObject(type, streams);
        }

        /// <summary>
        /// A new object that takes over the type and the streams.
        /// </summary>
        public PFObject detach()
        {
            return new PFObject(_type, _streams);
        }

        public void setReadOnly(bool value)
        {
            _readOnly = value;
        }

        public bool isReadOnly()
        {
            return _readOnly;
        }

        public PF_ObjectType getType()
        {
            return _type;
        }

        public PFStream getStream(int index)
        {
            return new PFStream(GCHandle.ToIntPtr(_streams[index]));
        }

        /// <summary>
        /// Does nothing in this stub, while pfapinet's free releases the native object behind the
        /// PFObject.
        /// </summary>
        public void free()
        {
        }

        internal static MemoryStream Data(PFStream stream)
        {
            return (MemoryStream)GCHandle.FromIntPtr(stream.getNativeObject()).Target;
        }

        internal static void Write(PFStream stream, string text, bool clearStream)
        {
            var data = Data(stream);
            if (clearStream)
                data.SetLength(0);
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            data.Write(bytes, 0, bytes.Length);
        }
    }

    public abstract class PFEventsDefault
    {
        public virtual void tcpConnected(ulong id, NF_TCP_CONN_INFO pConnInfo)
        {
        }

        public virtual void dataAvailable(ulong id, ref PFObject pObject)
        {
            PFAPI.pf_postObject(id, ref pObject);
        }

        public virtual PF_DATA_PART_CHECK_RESULT dataPartAvailable(ulong id, ref PFObject pObject)
        {
            return PF_DATA_PART_CHECK_RESULT.DPCR_BYPASS;
        }

        public string loadString(PFStream stream, bool firstLineOnly)
        {
            string text = Encoding.UTF8.GetString(PFObject.Data(stream).ToArray());
            if (!firstLineOnly)
                return text;
            int end = text.IndexOf('\n');
            return (end < 0 ? text : text.Substring(0, end)).TrimEnd('\r');
        }

        public bool saveString(PFStream stream, string text, bool clearStream)
        {
            PFObject.Write(stream, text, clearStream);
            return true;
        }
    }

    public static class PFAPI
    {
        private class EventHandlerAdapter : NF_EventHandler
        {
            public void tcpConnected(ulong id, NF_TCP_CONN_INFO pConnInfo)
            {
                _handler?.tcpConnected(id, pConnInfo);
            }
        }

        private static PFEventsDefault _handler;
        private static readonly Dictionary<ulong, List<PFObject>> _posted = new Dictionary<ulong, List<PFObject>>();

        public static bool pf_init(PFEventsDefault handler, string dataFolder)
        {
            Directory.CreateDirectory(dataFolder);
            _handler = handler;
            return true;
        }

        public static void pf_free()
        {
            _handler = null;
        }

        public static NF_EventHandler pf_getNFEventHandler()
        {
            return new EventHandlerAdapter();
        }

        /// <summary>
        /// Both root certificate settings are ignored in this stub; pfapinet applies them to the
        /// root certificate it generates and imports for SSL filtering.
        /// </summary>
        public static void pf_setRootSSLCertImportFlags(uint flags)
        {
        }

        public static void pf_setRootSSLCertSubject(string subject)
        {
        }

        /// <summary>
        /// target and typeBase are ignored in this stub; pfapinet uses them to place the new filter
        /// before or after another filter in the connection's chain.
        /// </summary>
        public static bool pf_addFilter(ulong id, PF_FilterType type, PF_FilterFlags flags, PF_OpTarget target, PF_FilterType typeBase)
        {
            lock (NFAPI.Connections)
            {
                if (!NFAPI.Connections.TryGetValue(id, out var connection))
                    return false;
                connection.Filters[(int)type] = (int)flags;
                return true;
            }
        }

        public static bool pf_postObject(ulong id, ref PFObject pObject)
        {
            lock (_posted)
            {
                if (!_posted.TryGetValue(id, out var list))
                    _posted[id] = list = new List<PFObject>();
                list.Add(pObject);
            }
            return true;
        }

        public static PFHeader pf_readHeader(PFStream stream)
        {
            var header = new PFHeader();
            string text = Encoding.UTF8.GetString(PFObject.Data(stream).ToArray());
            foreach (string line in text.Split(new[] { "\r\n" }, StringSplitOptions.None).TakeWhile(l => l.Length > 0))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    header.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
            }
            return header;
        }

        public static bool pf_writeHeader(PFStream stream, PFHeader header)
        {
            PFObject.Write(stream, string.Concat(header.Select(h => h.Key + ": " + h.Value + "\r\n")) + "\r\n", true);
            return true;
        }

        public static bool SendHttpRequest(ulong id, string requestLine, PFHeader header)
        {
            var request = PFObject.create(PF_ObjectType.OT_HTTP_REQUEST, 3);
            PFObject.Write(request.getStream(0), requestLine + "\r\n", true);
            pf_writeHeader(request.getStream(1), header);

            if (!IsFiltered(id, PF_FilterType.FT_HTTP, PF_FilterFlags.FF_ACTIVE) || _handler == null)
                return true;

            int before = Posted(id).Count;
            _handler.dataAvailable(id, ref request);
            return Posted(id).Skip(before).Any(o => o.getType() == PF_ObjectType.OT_HTTP_REQUEST);
        }

        public static bool SendTlsHandshake(ulong id, string serverName)
        {
            if (!IsFiltered(id, PF_FilterType.FT_SSL, PF_FilterFlags.FF_ACTIVE | PF_FilterFlags.FF_PART_CHECK) || _handler == null)
                return true;

            var handshake = PFObject.create(PF_ObjectType.OT_SSL_HANDSHAKE_OUTGOING, 1);
            PFObject.Write(handshake.getStream(0), serverName, true);
            return _handler.dataPartAvailable(id, ref handshake) != PF_DATA_PART_CHECK_RESULT.DPCR_BLOCK;
        }

        public static List<PFObject> Posted(ulong id)
        {
            lock (_posted)
                return _posted.TryGetValue(id, out var list) ? list.ToList() : new List<PFObject>();
        }

        private static bool IsFiltered(ulong id, PF_FilterType type, PF_FilterFlags flags)
        {
            lock (NFAPI.Connections)
                return NFAPI.Connections.TryGetValue(id, out var connection) && !connection.FilteringDisabled
                    && connection.Filters.TryGetValue((int)type, out int set) && ((PF_FilterFlags)set & flags) == flags;
        }
    }
}
