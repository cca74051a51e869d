// Stand-in for the Barracuda cloud server (not rebuilt): speaks the client's framing, refuses every sign-in and token
// request, answers data batches and server functions as refused, answers pings.
//
// Usage: Barracuda.exe [path of Fly.ini]   (default: Fly.ini in the current folder)
// It listens on the ini's [Barracuda] Address at port 8004 (sign-in, fixed in IdeaAuthenticate and Barracuda.cs) and at
// the ini's [Barracuda] Port (data, IdeaSettings.Connection), with the client's defaults 127.0.0.1 and 8005; runs until killed.
//
// Framing, as IdeaTcpClient has it:
//   client -> server: 4-byte little-endian length n, n bytes of gzip(UTF-8 text), "\n<eof>\n".
//                     (SendFile: n, an 8-byte name, n bytes of gzip(file), "\n<fil>\n"; read and ignored here.)
//   server -> client: gzip(UTF-8 text) + "<eof>", no length; each answer goes out in one write.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Barracuda
{
    public static class Program
    {
        const int SignInPort = 8004;
        const int MaxLength = 512 * 1024 * 1024;

        static readonly byte[] MessageEnd = Encoding.UTF8.GetBytes("\n<eof>\n");
        static readonly byte[] FileEnd = Encoding.UTF8.GetBytes("\n<fil>\n");
        static readonly byte[] AnswerEnd = Encoding.ASCII.GetBytes("<eof>");
        static readonly object consoleLock = new object();

        public static int Main(string[] args)
        {
            string iniPath = args.Length > 0 ? args[0] : "Fly.ini";
            Dictionary<string, string> ini = ReadIni(iniPath);
            string address = Setting(ini, "Barracuda", "Address", "127.0.0.1");
            string portText = Setting(ini, "Barracuda", "Port", "8005");
            if (!int.TryParse(portText, out int dataPort) || dataPort <= 0 || dataPort > 65535 || dataPort == SignInPort)
            {
                Console.Error.WriteLine("Barracuda: [Barracuda] Port=" + portText + " in " + iniPath + " is not a usable data port");
                return 1;
            }

            IPAddress ip;
            try
            {
                // As the client does: a leading digit means an IP address, else the host's first address.
                ip = char.IsDigit(address.FirstOrDefault()) ? IPAddress.Parse(address) : Dns.GetHostEntry(address).AddressList[0];
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Barracuda: cannot use Address=" + address + ": " + ex.Message);
                return 1;
            }

            try
            {
                Listen(ip, SignInPort, "sign-in", AnswerSignIn);
                Listen(ip, dataPort, "data", AnswerData);
            }
            catch (SocketException ex)
            {
                Console.Error.WriteLine("Barracuda: cannot listen on " + ip + ": " + ex.Message);
                return 1;
            }
            Log("listening on " + ip + ":" + SignInPort + " (sign-in) and " + ip + ":" + dataPort + " (data), ini " + iniPath);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>The ini's "section|key" (lower case) to value; the first of a repeated key wins, as GetPrivateProfileString has it.</summary>
        static Dictionary<string, string> ReadIni(string path)
        {
            var values = new Dictionary<string, string>();
            if (!File.Exists(path))
            {
                Log("ini " + path + " not found, the client's defaults are used");
                return values;
            }
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#') continue;
                if (line[0] == '[' && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim().ToLowerInvariant(); continue; }
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                string key = section + "|" + line.Substring(0, eq).Trim().ToLowerInvariant();
                string value = line.Substring(eq + 1).Trim();
                if (value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0]) value = value.Substring(1, value.Length - 2);
                if (!values.ContainsKey(key)) values[key] = value;
            }
            return values;
        }

        static string Setting(Dictionary<string, string> ini, string section, string key, string defaultValue)
            => ini.TryGetValue(section.ToLowerInvariant() + "|" + key.ToLowerInvariant(), out string value) && value.Length > 0 ? value : defaultValue;

        /// <summary>Accepts clients on ip:port, each on its own thread; answer turns a client's text into the reply, null for none.</summary>
        static void Listen(IPAddress ip, int port, string name, Func<string, string> answer)
        {
            var listener = new TcpListener(ip, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client, name, answer)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true, Name = name }.Start();
        }

        static void Serve(TcpClient client, string name, Func<string, string> answer)
        {
            string who = name + " " + client.Client.RemoteEndPoint;
            Log(who + " connected");
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    while (true)
                    {
                        byte[] head = ReadExactly(stream, 4);
                        if (head == null) break;
                        int length = BitConverter.ToInt32(head, 0);        // little-endian, as the client writes it byte by byte
                        if (length < 0 || length > MaxLength) { Log(who + " sent a length of " + length + ", dropped"); break; }
                        byte[] body = ReadExactly(stream, length);
                        if (body == null) break;

                        if (length >= 2 && body[0] == 0x1f && body[1] == 0x8b)
                        {
                            // A message: gzip data, then "\n<eof>\n".
                            byte[] end = ReadExactly(stream, MessageEnd.Length);
                            if (end == null || !end.SequenceEqual(MessageEnd)) { Log(who + " sent a message without \\n<eof>\\n, dropped"); break; }
                            string text = Encoding.UTF8.GetString(Decompress(body));
                            string reply = answer(text);
                            Log(who + " <- " + Show(text) + (reply == null ? "" : "   -> " + Show(reply)));
                            if (reply == null) continue;
                            byte[] packet = Compress(Encoding.UTF8.GetBytes(reply)).Concat(AnswerEnd).ToArray();
                            stream.Write(packet, 0, packet.Length);
                        }
                        else
                        {
                            // SendFile: the 8-byte name came first, so 8 bytes of the file and "\n<fil>\n" are still to come.
                            byte[] rest = ReadExactly(stream, 8 + FileEnd.Length);
                            if (rest == null || !rest.Skip(8).SequenceEqual(FileEnd)) { Log(who + " sent neither a message nor a file, dropped"); break; }
                            Log(who + " <- file " + Encoding.ASCII.GetString(body, 0, Math.Min(8, length)) + " (" + length + " bytes), ignored");
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is InvalidDataException || ex is ObjectDisposedException)
            {
                Log(who + " error: " + ex.Message);
            }
            Log(who + " disconnected");
        }

        /// <summary>Port 8004: "1:" public key, "3:" token refresh, "4:" sign-in are refused with "3:"; "6:" registration with "2:" (a "3:" there means success).</summary>
        static string AnswerSignIn(string text)
            => text.StartsWith("6:") ? "2:registrationRefused" : "3:signInRefused";

        /// <summary>The data port: IdeaBulkSql's "bulk:" and "func:" are refused; "\x01xping" is answered, other instructions and announcements are not.</summary>
        static string AnswerData(string text)
        {
            if (text == "\x01xping") return "xping";                     // a plain message, so that MessageReceived shows the ping time
            if (text.StartsWith("\x01")) return null;
            if (!text.StartsWith("bulk:") && !text.StartsWith("func:")) return null;
            JObject request;
            try { request = JObject.Parse(text.Substring(5)); }
            catch (JsonException) { return null; }
            JToken id = request["Id"];
            if (id == null) return null;
            JObject reply = text.StartsWith("bulk:")
                ? new JObject { ["Id"] = id.DeepClone(), ["IsSuccessful"] = false, ["LastErrorMessage"] = "barracudaRefused" }
                : new JObject { ["Id"] = id.DeepClone(), ["Result"] = (string)request["Function"] + "\u0001|" + id + "\u0001|error\u0001|barracudaRefused" };
            return text.Substring(0, 5) + reply.ToString(Formatting.None);
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            var data = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(data, read, count - read);
                if (n == 0) return null;
                read += n;
            }
            return data;
        }

        /// <summary>As Engines.Compress: gzip.</summary>
        static byte[] Compress(byte[] raw)
        {
            using (var memory = new MemoryStream())
            {
                using (var gzip = new GZipStream(memory, CompressionMode.Compress, true)) gzip.Write(raw, 0, raw.Length);
                return memory.ToArray();
            }
        }

        static byte[] Decompress(byte[] data)
        {
            using (var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var memory = new MemoryStream())
            {
                gzip.CopyTo(memory);
                return memory.ToArray();
            }
        }

        static string Show(string text)
        {
            string shown = new string(text.Select(c => char.IsControl(c) || c == '\uFFFD' ? '.' : c).ToArray());
            return shown.Length > 120 ? shown.Substring(0, 120) + "... (" + text.Length + " chars)" : shown;
        }

        static void Log(string line)
        {
            lock (consoleLock) Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + line);
        }
    }
}
