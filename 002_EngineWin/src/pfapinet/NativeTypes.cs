using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace pfapinet
{
    /// <summary>
    /// Header names attached to client responses that carry only a header, and the request host.
    /// </summary>
    public class CustomHTTPHeaders
    {
        /// <summary>
        /// Added every client response to tell that data supplied is only response header and does not contain response body.
        /// </summary>
        public const string HTTP_EXHDR_RESPONSE_REQUEST = "X-EXHDR-REQUEST";
        /// <summary>
        /// Added every client response to tell request host.
        /// </summary>
        public const string HTTP_EXHDR_RESPONSE_HOST = "X-EXHDR-REQUEST-HOST";
    }

    /// <summary>
    /// This class defines various ICQFileTransferHeaders that will be used to establish communications.
    /// </summary>
    public class ICQFileTransferHeaders
    {
        /// <summary>
        /// Token that defines number of files being uploaded on the connection.
        /// </summary>
        public const string ICQ_FILE_COUNT = "File-Count";
        /// <summary>
        /// Token that defines the total number of bytes being uploaded on the connection.
        /// </summary>
        public const string ICQ_TOTAL_BYTES = "Total-Bytes";
        /// <summary>
        /// Token that defines the fileName.
        /// </summary>
        public const string ICQ_FILE_NAME = "File-Name";
        
    }

    /// <summary>
    /// This is a utility header class that contains key-value pair collection used to store protocol headers. 
    /// </summary>
    public class PFHeader : System.Collections.Generic.List<KeyValuePair<string, string>>
    {
        /// <summary>
        /// Goes through the indexer setter, so this appends and never replaces an existing key.
        /// </summary>
        public void Add(string key, string value)
        {
            this[key] = value;
        }

        /// <summary>
        /// Removes only the first case-insensitive match. With duplicate keys, a later entry
        /// becomes visible to get afterwards.
        /// </summary>
        public void Remove(string key)
        {
            string key_lower = key.ToLowerInvariant();
            for (int i = 0; i < this.Count; i++)
            {
                // A null key in the argument or in any entry throws NullReferenceException here.
                if (this[i].Key.ToLowerInvariant() == key_lower)
                {
                    this.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// get returns the first match, or null if none. set always appends a new pair. For
        /// example, setting "Host" to "a" and then "HOST" to "b" leaves two entries, and
        /// get("host") returns "a".
        /// </summary>
        public string this[string key]
        {
            get
            {
                string key_lower = key.ToLowerInvariant();
                foreach (KeyValuePair<string, string> item in this)
                {
                    if (item.Key.ToLowerInvariant() == key_lower)
                    {
                        return item.Value;
                    }
                }
                return null;
            }

            set
            {
                this.Add(new KeyValuePair<string,string>(key, value));
            }
        }
    }

    /// <summary>
    /// Thin wrapper around a native stream handle owned by the ProtocolFilters library. This class
    /// never frees the handle, and it must not be used after the native side releases it.
    /// </summary>
    public class PFStream
    {
        private IntPtr m_nativeObject = IntPtr.Zero;

        public PFStream(IntPtr nativeObject)
        {
            m_nativeObject = nativeObject;
        }

        public IntPtr getNativeObject()
        {
            return m_nativeObject;
        }

        /// <summary>
        /// This method seeks a stream to a specified location. 
        /// </summary>
        /// <param name="offset">The value specifying the beginning whence + offset stream position. </param>
        /// <param name="origin">Specifies the starting beginning of seek. Use \ref constants SEEK_SET, SEEK_CUR or SEEK_END</param>
        /// <returns></returns>
        [DllImport("ProtocolFilters", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt64 PFStream_seek(IntPtr nativeObject, UInt64 offset, int origin);

        /// <summary>
        /// This method reads specified size of data from the stream.
        /// </summary>
        /// <param name="buffer">Buffer to hold read data. </param>
        /// <param name="size"> How much data to read.</param>
        /// <returns></returns>
        [DllImport("ProtocolFilters", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint PFStream_read(IntPtr nativeObject, IntPtr buffer, uint size);

        /// <summary>
        /// This method write specified size of data into the stream.It has no effect on read only(proxy-side) streams.
        /// </summary>
        /// <param name="buffer">Buffer that contains data to write.</param>
        /// <param name="size">How much data to write.</param>
        /// <returns>Number of successfully written bytes stored in dynamic memory.</returns>
        [DllImport("ProtocolFilters", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint PFStream_write(IntPtr nativeObject, IntPtr buffer, uint size);

        /// <summary>
        /// This method determines the size of the stream using protocol-defined information. It returns -1 if the filter would have to read all the data from a protocol to determine the exact lengh.
        /// </summary>
        /// <returns></returns>
        [DllImport("ProtocolFilters", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt64 PFStream_size(IntPtr nativeObject);

        /// <summary>
        /// This method Read all the content from source stream and write it to destination stream. It supports IPF_PELSAREX_PROCESS_ON_THE_FLY flag and returnes -1 if a stream supporting it does not exist. 
        /// </summary>
        /// <param name="dstStream">The stream with write access.</param>
        /// <returns>The number of copied bytes. -1 if the filter tryied to copy the stream on the fly and there is no such stream.</returns>
        [DllImport("ProtocolFilters", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt64 PFStream_copyTo(IntPtr nativeObject, IntPtr dstStream);


        /// <summary>
        /// This method set end of current stream position for proxy-side stream and end of a protocol body for protocol-side stream.
        /// </summary>
        /// <returns>-1 if filter tried to do setEndOfStream on ipf_pelsarex_process_on_the_fly stream at second time.</returns>
        [DllImport("ProtocolFilters", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt64 PFStream_setEndOfStream(IntPtr nativeObject);

        /// <summary>
        /// This method reset the stream to clear all cached data and sets the current position to the beginning of its content.
        /// </summary>
        [DllImport("ProtocolFilters", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PFStream_reset(IntPtr nativeObject);

        /// <summary>
        /// The native functions report -1 through UInt64, so callers see 18446744073709551615
        /// (UInt64.MaxValue) and should compare against that.
        /// </summary>
        public UInt64 seek(UInt64 offset, int origin)
        {
            return PFStream_seek(m_nativeObject, offset, origin);
        }

        public uint read(IntPtr buffer, uint size)
        {
            return PFStream_read(m_nativeObject, buffer, size);
        }

        public uint write(IntPtr buffer, uint size)
        {
            return PFStream_write(m_nativeObject, buffer, size);
        }

        /// <summary>
        /// May return UInt64.MaxValue when the length can only be known by reading all the data.
        /// </summary>
        public UInt64 size()
        {
            return PFStream_size(m_nativeObject);
        }

        /// <summary>
        /// Only the destination's native handle is passed. The ref does not reassign the caller's
        /// PFStream.
        /// </summary>
        public UInt64 copyTo(ref PFStream dstStream)
        {
            return PFStream_copyTo(m_nativeObject, dstStream.getNativeObject());
        }

        /// <summary>
        /// A second call on an on-the-fly stream returns UInt64.MaxValue.
        /// </summary>
        public UInt64 setEndOfStream()
        {
            return PFStream_setEndOfStream(m_nativeObject);
        }

        /// <summary>
        /// Clears cached data and rewinds to the beginning, so any earlier reads must be repeated.
        /// </summary>
        public void reset()
        {
            PFStream_reset(m_nativeObject);
        }

    }



}
