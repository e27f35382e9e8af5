/*
 * Intercepts TCP traffic of selected processes and checks each HTTP or SSL connection's URL with
 * subscribers of UrlEvent. Start initialises the PFAPI protocol engine, then the NFAPI driver with
 * PFAPI's event handler, so driver traffic reaches the overridden callbacks here. tcpConnected
 * attaches SSL and HTTP filters. dataPartAvailable then handles the outgoing SSL handshake and
 * dataAvailable handles HTTP objects, both through OnUrlEvent, where handlers set Block and
 * Category. A blocked HTTP object is answered with a 301 redirect to the brand's block page, a
 * blocked handshake gets a block result, and an allowed connection has filtering turned off.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Web;
using nfapinet;
using pfapinet;
using SharedDesktop;
using SharedDesktop.Website;
using CyleRia.Api;
using Utilizr;
using Utilizr.Async;
using Utilizr.Info;
using PF_ObjectType = pfapinet.PF_ObjectType;

namespace Engine.Win.UrlBlock
{
    internal class EventFilter : PFEventsDefault
    {
        private PFObject _storageObject = PFObject.create(pfapinet.PF_ObjectType.OT_NULL, 1);

        public event EventHandler<UrlEvent> UrlEvent;

        public EventFilter()
        {

        }

        public bool Start()
        {
            // PFAPI must be ready before nf_init below, which hands driver events to
            // pf_getNFEventHandler. The payload cache folder sits under the app data directory.
            bool succeeded = PFAPI.pf_init(this, Path.Combine(AppInfo.DataDirectory, "pf_payload_cache"));

            if (!succeeded)
                throw new EventFilterException("Error initializing processing engine");

            PFAPI.pf_setRootSSLCertImportFlags(0);
            PFAPI.pf_setRootSSLCertSubject(Branding.Desktop.Config.Instance.BrandName + " Root Certificate");

            var status = NFAPI.nf_init(DriverManager.DriverName, PFAPI.pf_getNFEventHandler());

            if (status != NF_STATUS.NF_STATUS_SUCCESS)
            {
                // This undoes pf_init, so a failed start leaves neither engine initialised. The NF
                // status value is read as a Win32 error code to build the message.
                PFAPI.pf_free();

                string errmsg = new Win32Exception((int)status).Message;

                throw new EventFilterException("Unable to initalize packet filtering driver: " + errmsg);
            }

            NFAPI.nf_setTCPTimeout(0); // makes a dll call that needs to be run before the driver is elevated, otherwise will never complete


            NF_RULE rule = new NF_RULE();
            NF_RULE_EX ruleEx = new NF_RULE_EX();
            rule.filteringFlag = (uint)NF_FILTERING_FLAG.NF_ALLOW;
            rule.ip_family = 2; // IPv4
            rule.remoteIpAddress = IPAddress.Parse("192.168.1.0").GetAddressBytes();
            rule.remoteIpAddressMask = IPAddress.Parse("255.255.255.0").GetAddressBytes();
            NFAPI.nf_addRule(rule, 0);

            var processes = new string[]
            {
                "SystemToolsEtl.exe",
                "SS.Service.exe",
                "SS.Desktop.exe",
                "SOLO.App.Desktop.exe",
                "SOLOBrowser.exe",
                "SOLOBrowserUpdate.exe",
                "SolOCore3.exe"
            };

            // Adds one outbound TCP (protocol 6) filtering rule per listed executable, matched by
            // process name.
            foreach (var processName in processes)
            {
                ruleEx = new NF_RULE_EX();
                ruleEx.protocol = 6;
                ruleEx.filteringFlag = (uint)NF_FILTERING_FLAG.NF_FILTER;
                ruleEx.direction = (int)NF_DIRECTION.NF_D_OUT;
                ruleEx.processName = processName; // engine process
                NFAPI.nf_addRuleEx(ruleEx, 0);
            }

            return true;
        }

        /// <summary>
        /// Frees the driver side first, the reverse of the order Start set them up in.
        /// </summary>
        public void Stop()
        {
            NFAPI.nf_free();
            PFAPI.pf_free();
        }

        /// <summary>
        /// Connections from this process are skipped. Outbound ones also get an SSL filter in
        /// part-check mode, whose handshake parts reach dataPartAvailable. Every connection gets an
        /// HTTP filter whose parsed objects arrive in dataAvailable. Errors are swallowed.
        /// </summary>
        public override void tcpConnected(ulong id, NF_TCP_CONN_INFO pConnInfo)
        {
            try
            {
                if (pConnInfo.processId == Process.GetCurrentProcess().Id)
                    return;

                if (pConnInfo.direction == (int)NF_DIRECTION.NF_D_OUT)
                {
                    PFAPI.pf_addFilter(id,
                        PF_FilterType.FT_SSL,
                        PF_FilterFlags.FF_ACTIVE |
                        PF_FilterFlags.FF_PARSE_ON_DEMAND |
                        PF_FilterFlags.FF_PART_CHECK | PF_FilterFlags.FF_PART_REPLACE,
                        PF_OpTarget.OT_LAST,
                        PF_FilterType.FT_NONE);
                }

                // Enable HTTP Filtering
                PFAPI.pf_addFilter(id, PF_FilterType.FT_HTTP, PF_FilterFlags.FF_ACTIVE | PF_FilterFlags.FF_IGNORE_PIPELINED,
                    PF_OpTarget.OT_LAST, PF_FilterType.FT_NONE);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Works on a detached copy of the object. The copy is posted back unless FilterHttpUrl
        /// blocked it, in which case Redirect has already posted the replacement response. The copy
        /// is freed in both cases.
        /// </summary>
        public override void dataAvailable(ulong id, ref PFObject pObject)
        {
            bool blocked = false;
            try
            {
                var copy = pObject.detach(); // Make a copy of the data (without data stream)
                copy.setReadOnly(pObject.isReadOnly());
                if (!pObject.isReadOnly()) // Each object, passed to us on this step have own copy of read-only state
                {
                    try
                    {
                        switch (pObject.getType())
                        {
                            case PF_ObjectType.OT_HTTP_REQUEST:
                            case PF_ObjectType.OT_HTTP_RESPONSE:
                                // An allowed HTTP object turns off filtering for the whole
                                // connection, so later requests on it are not checked.
                                blocked = FilterHttpUrl(id, copy);
                                if (!blocked)
                                    nfapinet.NFAPI.nf_tcpDisableFiltering(id);
                                break;
                            default:
                                break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Also reached when the inner filtering threw: blocked is still false, so the data
                // passes through unchanged.
                if (!blocked)
                    PFAPI.pf_postObject(id, ref copy); // Send data back to the filtering engine
                copy.free();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only the outgoing SSL handshake is inspected: its first stream is read as text and
        /// passed to OnUrlEvent. A block verdict stops the connection. Otherwise filtering is
        /// disabled and the data bypasses, as does any other part or any exception.
        /// </summary>
        public override PF_DATA_PART_CHECK_RESULT dataPartAvailable(ulong id, ref PFObject pObject)
        {
            try
            {
                if (pObject.getType() == PF_ObjectType.OT_SSL_HANDSHAKE_OUTGOING)
                {
                    PFStream stream = pObject.getStream(0);

                    string url = loadString(stream, false);
                    var filterEvent = OnUrlEvent(url, id);

                    if (filterEvent.Block)
                    {
                        return PF_DATA_PART_CHECK_RESULT.DPCR_BLOCK;
                    }

                    // we don't decrypt HTTPS
                    nfapinet.NFAPI.nf_tcpDisableFiltering(id);
                    return PF_DATA_PART_CHECK_RESULT.DPCR_BYPASS;
                }
            }
            catch (Exception)
            {
            }

            return PF_DATA_PART_CHECK_RESULT.DPCR_BYPASS;
        }

        private bool FilterHttpUrl(ulong id, PFObject pfObject)
        {
            // Handlers of UrlEvent decide Block and Category synchronously inside OnUrlEvent, so
            // both are set when it returns.
            string url = getHttpUrl(pfObject);
            var urlEvent = OnUrlEvent(url, id);

            if (urlEvent.Block)
            {
                Loadable<ApiCredentials>.ReloadInstance();
                var linkCache = new Links((AppState)null);
                // The block page address, without a scheme, is built with each value form-encoded,
                // e.g. a category of "Social Media" becomes "Social+Media". The whole string is
                // then escaped again as the URL parameter of the iframe page, and a login token is
                // added.
                var details = string.Format(
                    "{0}/Blocked.aspx?BlockReason={1}&BlockType=www&Url={2}&Port={3}&IP={4}",
                    Branding.Desktop.Config.Instance.BrandUrl,
                    HttpUtility.UrlEncode(urlEvent.Category),
                    HttpUtility.UrlEncode(urlEvent.Url),
                    urlEvent.RemotePort,
                    HttpUtility.UrlEncode(urlEvent.RemoteIP.ToString())
                );

                var blockUrl = linkCache.AddLoginToken($"https://{Branding.Desktop.Config.Instance.BrandUrl}/wantiframe.aspx?URL=" + Uri.EscapeDataString(details));
                Redirect(id, blockUrl);
            }

            return urlEvent.Block;
        }

        /// <summary>
        /// Builds a three-stream response: stream 0 holds the status line and stream 1 the headers,
        /// while stream 2 stays empty to match Content-Length 0. Connection Close ends the
        /// connection after the redirect.
        /// </summary>
        private void Redirect(ulong id, string location)
        {
            PFObject response = PFObject.create(PF_ObjectType.OT_HTTP_RESPONSE, 3);
            saveString(response.getStream(0), "HTTP/1.0 301 Moved Permanently", true);
            PFHeader header = new PFHeader() { { "Location", location ?? "" }, { "Content-Length", "0" }, { "Connection", "Close" } };
            PFAPI.pf_writeHeader(response.getStream(1), header);
            PFAPI.pf_postObject(id, ref response);
            response.free();
        }

        /// <summary>
        /// Uses the same three-stream layout as Redirect, but with blockedResponse as an HTML body.
        /// Content-Length is the string's character count.
        /// </summary>
        private void PostBlockedResponse(ulong id, string blockedResponse)
        {
            PFObject response = PFObject.create(PF_ObjectType.OT_HTTP_RESPONSE, 3);
            saveString(response.getStream(0), "HTTP/1.0 200 OK", true);
            PFHeader header = new PFHeader() { { "Content-Type", "text/html" }, { "Content-Length", Convert.ToString(blockedResponse.Length) }, { "Connection", "Close" } };
            PFAPI.pf_writeHeader(response.getStream(1), header);
            saveString(response.getStream(2), blockedResponse, true);
            PFAPI.pf_postObject(id, ref response);
            response.free();
        }

        public string getHttpUrl(PFObject pObject)
        {
            string url = "";
            if (pObject.getType() != PF_ObjectType.OT_HTTP_REQUEST &&
                pObject.getType() != PF_ObjectType.OT_HTTP_RESPONSE) return "";
            try
            {
                string remAddr, stringHeader, tempUrl;
                // Read HTTP headers from the data stream
                // PFAPI.pf_readHeader parses HTTP headers from the data stream and returs them in the map structure
                PFHeader header = PFAPI.pf_readHeader(pObject.getStream(1));
                if (pObject.getType() == PF_ObjectType.OT_HTTP_REQUEST)
                {
                    remAddr = header["Host"];
                    stringHeader = loadString(pObject.getStream(0), true);
                }
                else
                {
                    remAddr = header["Host"];
                    stringHeader = header["X-Source-URL"];
                }
                // Parse the HTTP request and extract URL
                int first_index = stringHeader.IndexOf(' ');
                if (first_index != -1)
                {
                    first_index++;
                    int second_index = stringHeader.IndexOf(' ', first_index);
                    if (second_index != -1)
                    {
                        tempUrl = stringHeader.Substring(first_index, second_index - first_index);
                        if (tempUrl.StartsWith("http://"))
                        {
                            url = tempUrl;
                        }
                        else
                        {
                            url = "http://" + remAddr + tempUrl;
                        }
                    }
                }
            }
            catch (Exception)
            {
                url = "";
            }
            return url;
        }

        /// <summary>
        /// Reads the connection's process id and remote endpoint from NFAPI and raises UrlEvent on
        /// the calling thread. It returns the same instance so the caller sees what handlers set;
        /// with no subscribers, Block stays false.
        /// </summary>
        protected virtual UrlEvent OnUrlEvent(string url, ulong id)
        {
            nfapinet.NF_TCP_CONN_INFO connInfo;
            connInfo = new NF_TCP_CONN_INFO();

            nfapinet.NFAPI.nf_getTCPConnInfo(id, ref connInfo);
            System.Net.IPEndPoint remoteEndpoint = NFUtil.ConvertEndpoint(connInfo.remoteAddress);

            var evt = new UrlEvent(url, connInfo.processId, remoteEndpoint.Address, remoteEndpoint.Port);

            if (UrlEvent != null)
                UrlEvent(this, evt);

            return evt;
        }
    }


    /// <summary>
    /// Carries one checked URL to UrlEvent handlers. Block and Category are the only publicly
    /// settable members, and handlers use them to return a verdict.
    /// </summary>
    public class UrlEvent : EventArgs
    {
        readonly string _host;

        public string Url { get; private set; }

        /// <summary>
        /// Host component of the Url
        /// </summary>
        public string Host
        {
            // Falls back to the full Url when the constructor did not parse a host.
            get { return _host ?? this.Url; }
        }

        public uint ProcessId { get; private set; }

        public IPAddress RemoteIP { get; private set; }

        public int RemotePort { get; private set; }

        public bool Block { get; set; }

        public string Category { get; set; }

        internal UrlEvent(string url, uint pid, IPAddress remoteIp, int remotePort)
        {
            this.Url = url;
            this.ProcessId = pid;
            this.RemoteIP = remoteIp;
            this.RemotePort = remotePort;

            try
            {
                if (url.StartsWith("http://") || url.StartsWith("ws"))
                {
                    Uri u = new Uri(url);
                    _host = u.Host;
                }
            }
            catch
            {
            }
        }
    }

    public class EventFilterException : Exception
    {
        public EventFilterException(string message) : base(message) { }
    }
}
