/*
 * Runs PlatformApi's web helpers against the local WebServer fixture, which all tests in the class
 * share. It covers page fetches with and without compression, stream downloads and their MD5, and
 * multipart uploads with cookies. Success cases check the returned content. Failure cases check
 * the empty result and error text that each helper gives instead of throwing.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Net.Helper;
using Xunit;

namespace Helper.Tests {

    public class WebTests : IClassFixture<WebServer> {

        private readonly WebServer server;

        public WebTests(WebServer server) {
            this.server = server;
        }

        private static string Md5(byte[] bytes) {
            // Lower-case two-digit hex per byte, the same form that GetMD5HashFromStream returns.
            return string.Concat(System.Array.ConvertAll(MD5.Create().ComputeHash(bytes), b => b.ToString("x2")));
        }

        [Fact]
        public void PageIsFetchedPlainGzipOrDeflate() {
            string page;
            // Each path answers with a different encoding, so one decoded text per call shows that
            // gzip and zlib deflate bodies are unpacked.
            Assert.Equal(0, PlatformApi.GetChunkedPage(server.Prefix + "plain", Encoding.UTF8, out page, ""));
            Assert.Equal("plain 页面", page);
            Assert.Equal(0, PlatformApi.GetChunkedPage(server.Prefix + "gzip", Encoding.UTF8, out page, ""));
            Assert.Equal("gzip 页面", page);
            Assert.Equal(0, PlatformApi.GetChunkedPage(server.Prefix + "deflate", Encoding.UTF8, out page, ""));
            Assert.Equal("deflate 页面", page);
        }

        [Fact]
        public void PageFromNowhereGivesMinusOneAndAMessage() {
            string page;
            // A fresh free port has nothing listening, so the connection fails; the result is -1
            // and page carries an error text instead of content.
            Assert.Equal(-1, PlatformApi.GetChunkedPage("http://127.0.0.1:" + WebServer.FreePort() + "/", Encoding.UTF8, out page, ""));
            Assert.NotEmpty(page);
        }

        [Fact]
        public void DownloadedStreamHashesToTheServedBytes() {
            Stream stream = PlatformApi.getRemoteStream(server.Prefix + "file");
            Assert.Equal(Md5(WebServer.FileBytes), PlatformApi.GetMD5HashFromStream(stream));
        }

        [Fact]
        public void FailedDownloadGivesAnEmptyStream() {
            // The server answers 404 here, and the helper gives back a stream of length zero.
            Assert.Equal(0, PlatformApi.getRemoteStream(server.Prefix + "missing").Length);
        }

        [Fact]
        public void StreamMd5IsLowerCaseHex() {
            Assert.Equal("0cc175b9c0f1b6a831c399e269772661", PlatformApi.GetMD5HashFromStream(new MemoryStream(Encoding.UTF8.GetBytes("a"))));
        }

        [Fact]
        public void UploadSendsFieldsFileAndCookiesAndKeepsTheAnswerCookie() {
            CookieCollection cookies = new CookieCollection();
            cookies.Add(new Cookie("uid", "7", "/", "127.0.0.1"));
            // The key "1" with value "tag|one" is sent as a field named tag, while "title" is sent
            // under its own key, as the asserts below check.
            Dictionary<string, string> fields = new Dictionary<string, string> { { "title", "hello" }, { "1", "tag|one" } };
            string error;
            string answer = PlatformApi.ImageUpload(server.Prefix + "upload", new MemoryStream(WebServer.FileBytes), fields, Encoding.UTF8,
                ref cookies, "a.png", "image/png", out error);

            Assert.Equal("uploaded", answer);
            Assert.Equal("", error);
            Assert.Contains("Content-Disposition: form-data; name=\"title\"\r\n\r\nhello\r\n", server.UploadBody);
            Assert.Contains("Content-Disposition: form-data; name=\"tag\"\r\n\r\none\r\n", server.UploadBody);
            Assert.Contains("Content-Disposition: form-data; name=\"file\"; filename=\"a.png\"\r\nContent-Type: image/png\r\n\r\n"
                + Encoding.UTF8.GetString(WebServer.FileBytes) + "\r\n", server.UploadBody);
            Assert.Contains("uid=7", server.UploadCookie);
            // The sid cookie set by the server's reply ends up in the collection passed by ref.
            Assert.Equal("xyz", cookies["sid"].Value);
        }

        [Fact]
        public void FailedUploadGivesEmptyTextAndAnError() {
            CookieCollection cookies = new CookieCollection();
            string error;
            // Fields and encoding can be null here; the 404 still gives empty text and a non-empty
            // error.
            string answer = PlatformApi.ImageUpload(server.Prefix + "missing", new MemoryStream(WebServer.FileBytes), null, null,
                ref cookies, "a.png", "image/png", out error);
            Assert.Equal("", answer);
            Assert.NotEmpty(error);
        }
    }

}
