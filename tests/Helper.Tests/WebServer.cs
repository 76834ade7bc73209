/*
 * Serves fixed answers from a background thread so WebTests can exercise PlatformApi's download
 * and upload helpers without a real site. Requests are answered one at a time in arrival order.
 * The upload fields are written by that thread and read by the tests afterwards.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Helper.Tests {

    /// <summary>
    /// An HttpListener on 127.0.0.1 that answers /plain, /gzip, /deflate (zlib format), /file and /upload, and 404 for
    /// anything else. It keeps the last upload's body and Cookie header.
    /// </summary>
    public class WebServer : IDisposable {

        public static readonly byte[] FileBytes = Encoding.UTF8.GetBytes("file bytes 文件");

        /// <summary>
        /// The port is found by FreePort before the listener starts, so each server gets its own
        /// prefix.
        /// </summary>
        public readonly string Prefix = "http://127.0.0.1:" + FreePort() + "/";

        public string UploadBody;

        public string UploadCookie;

        private readonly HttpListener listener = new HttpListener();

        public WebServer() {
            listener.Prefixes.Add(Prefix);
            listener.Start();
            // A background thread does not keep the test process alive once the tests finish.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static int FreePort() {
            // Binding to port 0 lets the system pick an unused port, which is read back and
            // released for the caller.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve() {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // GetContext throws once Dispose closes the listener, which is how this loop
                    // and its thread end.
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context) {
            byte[] body = new byte[0];
            switch (context.Request.Url.AbsolutePath)
            {
                case "/plain":
                    body = Encoding.UTF8.GetBytes("plain 页面");
                    break;
                case "/gzip":
                    MemoryStream zipped = new MemoryStream();
                    // The gzip stream must be disposed before ToArray so that its final block and
                    // trailer are in the buffer.
                    using (GZipStream gzip = new GZipStream(zipped, CompressionMode.Compress))
                    {
                        byte[] page = Encoding.UTF8.GetBytes("gzip 页面");
                        gzip.Write(page, 0, page.Length);
                    }
                    body = zipped.ToArray();
                    context.Response.AddHeader("Content-Encoding", "gzip");
                    break;
                case "/deflate":
                    byte[] text = Encoding.UTF8.GetBytes("deflate 页面");
                    MemoryStream packed = new MemoryStream();
                    // This is the two-byte zlib header; DeflateStream writes only the raw deflate
                    // data that follows it.
                    packed.WriteByte(0x78);
                    packed.WriteByte(0x9C);
                    // leaveOpen is true so that packed can still take the checksum after the
                    // deflate stream is disposed and flushed.
                    using (DeflateStream deflate = new DeflateStream(packed, CompressionMode.Compress, true))
                    {
                        deflate.Write(text, 0, text.Length);
                    }
                    // This is the Adler-32 of the uncompressed text, appended big-endian with b
                    // first, then a. For a single byte of value 1, a = 2 and b = 2, giving 00 02
                    // 00 02.
                    uint a = 1, b = 0;
                    foreach (byte x in text)
                    {
                        a = (a + x) % 65521;
                        b = (b + a) % 65521;
                    }
                    packed.Write(new[] { (byte)(b >> 8), (byte)b, (byte)(a >> 8), (byte)a }, 0, 4);
                    body = packed.ToArray();
                    context.Response.AddHeader("Content-Encoding", "deflate");
                    break;
                case "/file":
                    body = FileBytes;
                    break;
                case "/upload":
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        UploadBody = reader.ReadToEnd();
                    }
                    // Kept so a test can see which cookies the client sent; the Set-Cookie lets it
                    // check that the client stores the reply's cookie.
                    UploadCookie = context.Request.Headers["Cookie"];
                    context.Response.AddHeader("Set-Cookie", "sid=xyz; path=/");
                    body = Encoding.UTF8.GetBytes("uploaded");
                    break;
                default:
                    // Unknown paths get the 404 with an empty body.
                    context.Response.StatusCode = 404;
                    break;
            }
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public void Dispose() {
            listener.Close();
        }
    }

}
