/*
 * Keeps one TCP connection to a server and exchanges length-prefixed, compressed messages over it,
 * raising events for what arrives. Connect resolves the address and connects directly, through an
 * HTTP proxy tunnel, or with a timeout; it then sets keep-alive values, posts the first
 * asynchronous read and starts an optional ping timer. Receive and ReceiveCallback form a loop:
 * each completed read appends bytes to data until a chunk ends with "<eof>", then the batch is
 * split, decompressed and dispatched as instructions, announcements or plain messages before the
 * next read is posted. Send and SendFile frame outgoing payloads under a lock shared by all
 * instances. The zero-byte probe in isConnected gates sending and receiving, and Disconnect tears
 * down the socket and timer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Threading;

namespace Privemex.Framework
{    
    public class IdeaTcpClient
    {
        public delegate void UploadProgress(int ProgressPercent);
        /// <summary>
        /// Static, so sends and uploads from every instance in the process are serialized against
        /// each other, not only those of one connection.
        /// </summary>
        public static object syncroot = new object();

        /// <summary>
        /// Milliseconds from the last Send or SendFile starting elap to the next decompressed
        /// packet; 0 until the first one arrives.
        /// </summary>
        public long PingTimeout { get; set; } = 0;

        private Socket client;
        private IdeaElapsed elap;

        private bool useCompression = false;

        /// <summary>
        /// One 64 KiB receive buffer reused by every read; it is cleared after each chunk is copied
        /// into data.
        /// </summary>
        private byte[] buffer = new byte[BufferSize];
        private string response = string.Empty;

        private const int BufferSize = 65536;

        /// <summary>
        /// Bytes gathered across reads until a chunk ending in "&lt;eof&gt;" completes a batch; it
        /// is emptied after each batch.
        /// </summary>
        private byte[] data;

        private int pingEveryInSeconds = 0;

        private ProxyServerClass proxyServer;

        private System.Timers.Timer pingTimer;

        private int timeoutInMilliSeconds;

        private string IpAddress;
        private int Port;

        /// <summary>
        /// Compression defaults to on, and receiving handles compressed packets only.
        /// </summary>
        public IdeaTcpClient(int PingEveryInSeconds = 0, ProxyServerClass ProxyServer = null, bool UseCompression = true)
        {
            pingEveryInSeconds = PingEveryInSeconds;
            proxyServer = ProxyServer;
            useCompression = UseCompression;
        }

        public event UploadProgress _OnUploadProgress;
        public event InstructionReceivedEventHandler OnInstructionReceived;
        public event AnnounceReceivedEventHandler AnnounceReceived;

        protected virtual void OnAnnounceReceived(AnnounceReceivedEventArgs e1)
        {
            if (AnnounceReceived != null)
                AnnounceReceived.Invoke(this, e1);
        }

        public event MessageReceivedEventHandler MessageReceived;
        protected virtual void OnMessageReceived(MessageReceivedEventArgs e1)
        {
            if (MessageReceived != null)
                MessageReceived.Invoke(this, e1);
        }

        public void _ResetReceived()
        {
        }

        public event EventHandler Disconnected;
        protected virtual void OnDisconnected(EventArgs e)
        {
            if (Disconnected != null)
                Disconnected(this, e);
        }

        public event EventHandler Connected;
        protected virtual void OnConnected(EventArgs e)
        {
            if (Connected != null)
                Connected(this, e);
        }

        /// <summary>
        /// Connect to the TCP server
        /// </summary>
        /// <param name="ServerAddress">Host Name or IP Address of the server: server-pc, 192.168.1.3</param>
        /// <param name="ServerPort">Port Number</param>
        /// <param name="TimeoutInMilliSeconds">Default is 0, or specify connection timeout in milliseconds</param>
        /// <returns>True if connection is successful, False if there is a failure</returns>
        public bool Connect(string ServerAddress, int ServerPort, int TimeoutInMilliSeconds = 0)
        {
            string errorMessage;
            return Connect(ServerAddress, ServerPort, out errorMessage, TimeoutInMilliSeconds);
        }

        /// <summary>
        /// Reuses the address, port and timeout saved by the last Connect. Before any Connect the
        /// address is null, so Connect throws inside its try and returns false.
        /// </summary>
        public bool ReConnect()
        {
            if (client == null)
                return (Connect(IpAddress, Port, timeoutInMilliSeconds));
            if (isConnected())
                return true;
            return (Connect(IpAddress, Port, timeoutInMilliSeconds));
        }

        public bool Connect(string ServerAddress, int ServerPort, out string ErrorMessage, int TimeoutInMilliSeconds = 0)
        {
            try
            {
                // The proxy path connects synchronously, so it cannot be combined with the timed
                // BeginConnect path.
                if (proxyServer != null && TimeoutInMilliSeconds != 0)
                {
                    MessageBox.Show("You cannot use Proxy Server with connection timeout, please set the ConectionTimeout = 0");
                    ErrorMessage = "ConnectionTimout not allowed when using Proxy Server";
                    return false;
                }

                IpAddress = ServerAddress;
                Port = ServerPort;

                IPAddress iPAddress;

                // A leading digit is taken as a literal IP address; anything else is resolved by
                // DNS and its first returned address is used.
                if (Engines.IsNumeric(ServerAddress.Substring(0, 1)))
                    iPAddress = IPAddress.Parse(ServerAddress);
                else
                    iPAddress = Dns.GetHostEntry(ServerAddress).AddressList[0];

                timeoutInMilliSeconds = TimeoutInMilliSeconds;
                var ipe = new IPEndPoint(iPAddress, ServerPort);

                elap = new IdeaElapsed();
                // An existing socket is reused rather than replaced.
                if (client == null)
                {
                    client = new Socket(iPAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                }

                if (TimeoutInMilliSeconds == 0)
                {
                    // Without a proxy the socket connects directly; with one, client is replaced
                    // by the socket already tunnelled through the proxy.
                    if (proxyServer == null)
                        client.Connect(ipe);
                    else
                        client = ProxyTcpClient(iPAddress.ToString(), ServerPort, proxyServer.Address, proxyServer.Port, proxyServer.Login, proxyServer.Password);
                }
                else
                {
                    IAsyncResult result = client.BeginConnect(ipe, null, null);
                    // Waits up to the timeout for the asynchronous connect. On expiry, Disconnect
                    // closes the socket and raises Disconnected before false is returned.
                    bool success = result.AsyncWaitHandle.WaitOne(TimeoutInMilliSeconds, true);
                    if (!success)
                    {
                        Disconnect();
                        ErrorMessage = "Timeout connecting to server";
                        client = null;
                        return false;
                    }

                    if (client == null)
                    {
                        ErrorMessage = "Tcp Connection failure - null client";
                        return false;
                    }

                    // The wait also ends when the attempt fails, so Connected is checked
                    // separately.
                    if (!client.Connected)
                    {
                        Disconnect();
                        ErrorMessage = "Tcp Connection failure";
                        client = null;
                        return false;
                    }
                }

                // with Keep-Alive you can control how long a socket stays functional
                // when the other side has gone away.
                int size = sizeof(uint);
                // These three 4-byte values form the Windows keep-alive structure: enabled, 5000
                // ms of idle time before the first probe, then 1000 ms between unanswered probes.
                uint on = 1;
                uint keepAliveInterval = 5000;  //milliseconds
                uint retryInterval = 1000;
                byte[] inOptionValues = new byte[size * 3]; // 4 * 3 = 12 bytes
                Array.Copy(BitConverter.GetBytes(on), 0, inOptionValues, 0, size);
                Array.Copy(BitConverter.GetBytes(keepAliveInterval), 0, inOptionValues, size, size);
                Array.Copy(BitConverter.GetBytes(retryInterval), 0, inOptionValues, size * 2, size);
                client.IOControl(IOControlCode.KeepAliveValues, inOptionValues, null);
                // Posts the first asynchronous read; ReceiveCallback re-posts after each chunk.
                Receive();


                // A new timer is made on every successful Connect; Disconnect is what stops and
                // disposes it.
                if (pingEveryInSeconds > 0)
                {
                    pingTimer = new System.Timers.Timer();
                    pingTimer.Interval = pingEveryInSeconds * 1000;
                    // Each tick sends an instruction-style ping, which restarts elap, so the reply
                    // refreshes PingTimeout. Failures are ignored so the timer keeps running.
                    pingTimer.Elapsed += (s1, e1) =>
                    {
                        try
                        {
                            if (isConnected())
                            {
                                this.Send("\x01" + "xping");
                            }
                        }
                        catch (Exception e) { }
                    };

                    pingTimer.Start();
                }

                ErrorMessage = "";
                OnConnected(new EventArgs());
                return true;
            }
            catch (Exception ex)
            {
                // A failure after the socket exists disposes it and clears client, so the next
                // Connect starts with a fresh socket.
                if (client != null)
                {
                    client.Dispose();
                    client = null;
                }
                ErrorMessage = ex.Message;
                return false;
            }
        }

        private void Receive()
        {
            if (client == null)
                return;

            try
            {
                // The socket is passed as state, but the callback reads the client field instead.
                client.BeginReceive(buffer, 0, BufferSize, 0, new AsyncCallback(ReceiveCallback), client);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }

        }

        private void ReceiveCallback(IAsyncResult ar)
        {
            if (client == null)
            {
                return;
            }

            // The zero-byte probe runs before EndReceive, so a dead connection is torn down
            // without completing the read.
            if (!this.isConnected())
            {
                this.Disconnect();
                this.OnDisconnected(new EventArgs());
                return;
            }

            try
            {
                var bytesRead = client.EndReceive(ar);


                char[] chars = new char[bytesRead];
                System.Buffer.BlockCopy(buffer, 0, chars, 0, bytesRead);

                if (bytesRead > 0)
                {
                    // Example: a 12-byte chunk whose last five bytes are "<eof>" adds seven bytes
                    // to data and ends the batch. A chunk shorter than five bytes leaves lastfive
                    // all zero and never ends one.
                    bool endOfFile = false;
                    byte[] lastfive = new byte[5];
                    if (bytesRead >= 5)
                        Array.Copy(buffer, bytesRead - 5, lastfive, 0, 5);

                    if (Encoding.UTF8.GetString(lastfive).CompareTo("<eof>") == 0)
                        endOfFile = true;

                    int len = data == null ? 0 : data.Length;
                    Array.Resize(ref data, len + bytesRead - (endOfFile ? 5 : 0));
                    Array.Copy(buffer, 0, data, len, bytesRead - (endOfFile ? 5 : 0));
                    Array.Clear(buffer, 0, buffer.Length);

                    // data holds every byte since the last batch with only the final marker
                    // removed. Any earlier markers inside it separate the packets.
                    if (endOfFile && data.Length > 1)
                    {
                        // Separate is given the "<eof>" bytes as the delimiter; each resulting
                        // packet is handled on its own.
                        var received = data.Separate(Encoding.ASCII.GetBytes("<eof>"));
                        if (received.Length != 0)
                        {
                            foreach (var packet in received)
                            {
                                if (useCompression)
                                {
                                    // A null result is reported only when running in the IDE; an
                                    // empty one is skipped silently.
                                    var decompressed = Engines.Decompress(packet);

                                    if (decompressed != null)
                                    {
                                        if (decompressed.Length != 0)
                                        {
                                            try
                                            {
                                                // Stopping elap on every packet makes PingTimeout
                                                // the time from the last send to this packet.
                                                elap.Stop();
                                                PingTimeout = elap.ElapsedInMilliSeconds;

                                                var text = Encoding.UTF8.GetString(decompressed);
                                                if (text.Length >= 5)
                                                {
                                                    // Dispatch is by prefix. A leading \x01 marks an
                                                    // instruction, passed on without the marker. A
                                                    // leading "anoun" marks an announcement. Anything
                                                    // else, including text under five characters, goes
                                                    // out as raw bytes through MessageReceived.
                                                    if (text.Substring(0, 1).CompareTo("\x01") == 0)
                                                    {
                                                        OnInstructionReceived?.Invoke(text.Substring(1));
                                                    }
                                                    else if (text.Substring(0, 5).CompareTo("anoun") == 0)
                                                    {

                                                        // Announce Received
                                                        var splited = text.Split('\x01');
                                                        // Fields are split on \x01: [1] is the numeric
                                                        // announcement type, [2] becomes the event's text,
                                                        // and the last field is the sender login. Only type
                                                        // 3 reads [3], a one-character flag followed by a
                                                        // serial, where "c" sets chain serialization; for
                                                        // example, "c42" gives serial 42 with chain set.
                                                        // Other types keep serial -1.
                                                        var isChainSerialization = false;
                                                        long messageSerial = -1;

                                                        if (splited[1] == "3")
                                                        {
                                                            messageSerial = long.Parse(splited[3].Substring(1));
                                                            if (splited[3].Substring(0, 1) == "c")
                                                                isChainSerialization = true;
                                                        }

                                                        var senderLogin = splited[splited.Length - 1];
                                                        OnAnnounceReceived(
                                                                                    new AnnounceReceivedEventArgs((AnnouncementsEnum)int.Parse(splited[1]), splited[2], messageSerial, isChainSerialization, senderLogin)
                                                                                );
                                                    }
                                                    else
                                                    {
                                                        OnMessageReceived(new MessageReceivedEventArgs(decompressed));
                                                    }
                                                }
                                                else
                                                {
                                                    OnMessageReceived(new MessageReceivedEventArgs(decompressed));
                                                }
                                            }
                                            catch (Exception error)
                                            {
                                                // Handler errors are shown on the UI dispatcher, and
                                                // only in the IDE; the packet is dropped and the
                                                // loop continues.
                                                Engines.InvokeIfRequired(Application.Current.Dispatcher, new Action(() =>
                                                {
                                                    if (Engines.IsRunningInIde)
                                                        MessageBox.Show("IdeaTcpClient Error 572:\n" + error.Message + "\n" + error.StackTrace);
                                                }), DispatcherPriority.Normal);
                                            }
                                        }

                                    }
                                    else
                                    {
                                        Engines.InvokeIfRequired(Application.Current.Dispatcher, new Action(() =>
                                        {
                                            if (Engines.IsRunningInIde)
                                                MessageBox.Show("IdeaTcpClient Error 972:\nStreem decompression returned null");
                                        }), DispatcherPriority.Normal);
                                    }
                                }
                                else
                                {
                                    MessageBox.Show("Receiving Non compressed data is not yet implemented");
                                }
                            }  // foreach
                        }

                        // Emptying data starts the next batch, even when the split produced no
                        // packets.
                        Array.Resize(ref data, 0);
                    } // if (endOfFile)
                } // if (bytesRead > 0)

                // read some more
                Receive();
            }
            catch (ObjectDisposedException error)
            {
                // Reads that complete after the socket was closed land here, and no new read is
                // posted.
                if (Engines.IsRunningInIde)
                    MessageBox.Show("OnDataReceived: Socket has been closed\n");
            }
            catch (SocketException ex)
            {
                // Every socket error code ends the same way: the client disconnects and
                // Disconnected is raised.
                if (ex.ErrorCode == (int)SocketError.ConnectionReset)
                {
                    this.Disconnect();
                    OnDisconnected(new EventArgs());
                }
                else if (ex.ErrorCode == (int)SocketError.TimedOut)
                {
                    this.Disconnect();
                    OnDisconnected(new EventArgs());
                }
                else
                {
                    this.Disconnect();
                    OnDisconnected(new EventArgs());
                }
            }
            catch (Exception e)
            {
                if (Engines.IsRunningInIde)
                    MessageBox.Show("IdeaTcpClient Error 551:\n" + e.Message + "\n" + e.StackTrace);
                // For this HResult the callback returns without disconnecting, and because no
                // further read is posted, receiving stops on this connection.
                if (e.HResult == -2147024809)
                    return;
                this.Disconnect();
                OnDisconnected(new EventArgs());
            }

        }

        public void Send(string data)
        {
            try
            {
                Send(Encoding.UTF8.GetBytes(data));
            }
            catch (Exception e)
            {
                MessageBox.Show("Error In IdeaTcpClient.Send(String data)\n" + e.ToString());
            }
        }

        public void Send(byte[] data)
        {
            try
            {
                lock (syncroot)
                {
                    // A failed probe disconnects instead of sending, and send errors also just
                    // disconnect, so callers learn of failure only through Disconnected.
                    if (isConnected())
                    {
                        if (useCompression)
                            data = Engines.Compress(data);

                        // Frame layout is a 4-byte little-endian length of the possibly compressed
                        // payload, the payload, then "\n<eof>\n". The bytes are set explicitly so
                        // their order does not depend on machine endianness; for example, a
                        // 300-byte payload gives 2C 01 00 00.
                        int index = 0;
                        var length = BitConverter.GetBytes(data.Length);
                        length[index] = (byte)(data.Length >> 0);
                        length[index + 1] = (byte)(data.Length >> 8);
                        length[index + 2] = (byte)(data.Length >> 16);
                        length[index + 3] = (byte)(data.Length >> 24);

                        var EOF = Encoding.UTF8.GetBytes("\n<eof>\n");
                        elap.Start();
                        client.Send(length.Concat(data).Concat(EOF));
                    }
                    else
                    {
                        this.Disconnect();
                    }
                }

            }
            catch (SocketException)
            {
                this.Disconnect();
            }
            catch (Exception)
            {
                this.Disconnect();
            }
        }

        /// <summary>
        /// Announce a message to one or more clients
        /// </summary>
        /// <param name="type"></param>
        /// <param name="message"></param>
        /// <param name="clients">Semi-colon deliminated or "*" for all, Example: Pc1;Pc2</param>
        public void Announce(AnnouncementsEnum type, string message, string clients = "*")
        {
            // Outgoing frame: \x01 and "anou2", then the type number, the recipient list and the
            // message, each preceded by \x01.
            string tosend = "\x01" + "anou2" +
                        "\x01" +
                        Convert.ToInt32(type).ToString() +
                        "\x01" + clients +
                        "\x01" +
                        message;

            this.Send(tosend);
        }

        public void SendFile(string FilePath, string FileName = "", int bufferSize = 100000)
        {
            try
            {
                if (!File.Exists(FilePath))
                {
                    (new IdeaMessage()).MessageBox("File " + FilePath + " does not exist!", 10);
                    return;
                }

                byte[] fileNameBytes;
                // The name field is exactly eight ASCII bytes: a random eight-character string
                // when the name is empty, otherwise the given name. Any other length is refused
                // with a message.
                if (FileName.Length == 0)
                    fileNameBytes = Encoding.ASCII.GetBytes(Engines.GetRandomString(8));
                else if (FileName.Length != 8)
                {
                    (new IdeaMessage()).MessageBox("FileName " + FileName + " should be 8 characters long!", 10);
                    return;
                }
                else
                    fileNameBytes = Encoding.ASCII.GetBytes(FileName);

                var content = File.ReadAllBytes(FilePath);

                if (this.isConnected())
                {
                    // Always compressed here, whatever UseCompression was set to in the
                    // constructor.
                    content = Engines.Compress(content);

                    int index = 0;
                    var length = BitConverter.GetBytes(content.Length);
                    length[index] = (byte)(content.Length >> 0);
                    length[index + 1] = (byte)(content.Length >> 8);
                    length[index + 2] = (byte)(content.Length >> 16);
                    length[index + 3] = (byte)(content.Length >> 24);

                    var EOF = Encoding.UTF8.GetBytes("\n<fil>\n");
                    elap.Start();
                    
                    // Frame layout is the 4-byte little-endian length of the compressed content,
                    // the 8-byte name, the content, then "\n<fil>\n". The length counts only the
                    // content.
                    content = length.Concat(fileNameBytes).Concat(content).Concat(EOF);

                    var length1 = content.Length;

                    lock (syncroot)
                    {
                        // The NetworkStream does not own the socket, so disposing it after the
                        // upload leaves the connection open.
                        using (BufferedStream stream = new BufferedStream(new NetworkStream(client, false)))
                        {
                            // Example with length1 250000 and bufferSize 100000: passes 0 and 1
                            // write full chunks and report 0 and 40 percent. Pass 2 equals 250000
                            // / 100000, so it writes the last 50000 bytes and reports 100. When
                            // length1 is an exact multiple, the last pass writes zero bytes.
                            for (int i = 0; i <= length1 / bufferSize; i++)
                            {
                                if (i == (content.Length / bufferSize))
                                {
                                    // if this is the last iteration, send the remaining bytes.
                                    var rem = content.SubArray(i * bufferSize, (length1 - (i * bufferSize)));
                                    stream.Write(rem, 0, rem.Length);

                                    if (_OnUploadProgress != null)
                                        _OnUploadProgress(100);
                                    break;
                                }

                                stream.Write(content.SubArray(i * bufferSize, bufferSize), 0, bufferSize);

                                // The percentage counts the bytes written before this chunk.
                                if (_OnUploadProgress != null)
                                    _OnUploadProgress(((i * bufferSize) * 100) / length1);
                            }
                            stream.Flush();
                        }
                    }
                }
                else
                {
                    this.Disconnect();
                }
            }
            catch (SocketException)
            {
                this.Disconnect();
            }
            catch (Exception w)
            {
                MessageBox.Show(w.Message);
            }
        }

        public bool isConnected()
        {
            if (client == null)
                return false;

            try
            {
                // Probes with a non-blocking zero-byte send. Success or WouldBlock counts as
                // connected; any other socket error, or a disposed socket, counts as not
                // connected. The original blocking mode is restored afterwards.
                Boolean blockingState = client.Blocking;
                try
                {
                    byte[] tmp = new byte[1];

                    client.Blocking = false;
                    client.Send(tmp, 0, SocketFlags.None);
                    return true;
                }
                catch (SocketException e)
                {
                    // 10035 == WSAEWOULDBLOCK
                    if (e.NativeErrorCode.Equals((int)SocketError.WouldBlock))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                finally
                {
                    if (client != null)
                        client.Blocking = blockingState;
                }
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public void Disconnect()
        {
            // With no socket the method returns without raising Disconnected, so repeated calls
            // raise it once per socket.
            if (client == null)
                return;

            // The ping timer is stopped first so it cannot fire against a socket being torn down.
            if (pingTimer != null)
            {
                pingTimer.Stop();
                pingTimer.Dispose();
                pingTimer = null;
            }

            try
            {
                if (client != null)
                {
                    if (client.Connected)
                        client.Disconnect(false);
                    if (client != null)
                    {
                        try { client.Shutdown(SocketShutdown.Both); }
                        catch (SocketException) { }
                    }
                    if (client != null)
                        client.Close();
                    if (client != null)
                        client.Dispose();
                    client = null;
                }

                // Raised after client is cleared, so handlers see isConnected return false. An
                // exception during teardown skips this event.
                OnDisconnected(new EventArgs());
            }
            catch (Exception e) { }

            GC.Collect();
        }

        /// <summary>
        /// Opens an HTTP CONNECT tunnel to the target through the proxy with the given credentials.
        /// It then reads three non-public properties through reflection to reach the raw socket
        /// under the response stream. That socket is already tunnelled to the target, so Connect
        /// uses it directly. If a property is missing, GetProperty returns null and the next call
        /// throws, which Connect turns into a false result.
        /// </summary>
        public Socket ProxyTcpClient(string targetHost, int targetPort, string httpProxyHost, int httpProxyPort, string proxyUserName, string proxyPassword)
        {
            // craft the product URI for proxy
            var proxyUri = new UriBuilder() { Scheme = Uri.UriSchemeHttp, Host = httpProxyHost, Port = httpProxyPort }.Uri;

            // craft target Uri
            var targetUri = new UriBuilder() { Scheme = Uri.UriSchemeHttp, Host = targetHost, Port = targetPort }.Uri;

            // create the proxy object
            var proxy = new WebProxy(proxyUri, true);
            proxy.Credentials = new NetworkCredential(proxyUserName, proxyPassword);

            // create the request
            var request = WebRequest.Create(targetUri);
            request.Proxy = proxy;
            // CONNECT asks the proxy to open a raw TCP tunnel to the target host and port; a
            // non-success status makes GetResponse throw.
            request.Method = "CONNECT";

            // connect to proxy, 
            var proxyStream = ((HttpWebResponse)request.GetResponse()).GetResponseStream();

            // by reflection obtain NetworkStream connected to proxy
            var connection = proxyStream.GetType()
                .GetProperty("Connection", BindingFlags.Instance | BindingFlags.NonPublic)
            .GetValue(proxyStream, null);

            var networkstream = (NetworkStream)connection.GetType().GetProperty("NetworkStream", BindingFlags.Instance | BindingFlags.NonPublic)
            .GetValue(connection, null);

            // by reflection obtain raw Socket connected to proxy
            var socket = (Socket)networkstream.GetType().GetProperty("Socket", BindingFlags.Instance | BindingFlags.NonPublic)
            .GetValue(networkstream, null);

            return socket;
        }
    }

    
}
