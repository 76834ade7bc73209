/*
 * Runs a local netDumbster SMTP server for the whole MailTests class and checks what PlatformApi's
 * two mail helpers deliver to it. One is an HTML body in UTF-8 with the given recipient and
 * subject. The other is a log message whose sender and recipient come from settings rather than
 * from the call.
 */
using System;
using System.Net;
using System.Net.Mail;
using Microsoft.Net.Helper;
using netDumbster.smtp;
using Xunit;

namespace Helper.Tests {

    /// <summary>netDumbster on 127.0.0.1, at the port that App.config gives SmtpClient.</summary>
    public class SmtpServerFixture : IDisposable {

        /// <summary>
        /// A default SmtpClient takes its port from App.config, so the server listens where the
        /// helpers will send.
        /// </summary>
        public readonly SimpleSmtpServer Server = Configuration.Configure().WithAddress(IPAddress.Loopback).WithPort(new SmtpClient().Port).Build();

        public void Dispose() {
            Server.Stop();
        }
    }

    public class MailTests : IClassFixture<SmtpServerFixture> {

        private readonly SimpleSmtpServer server;

        public MailTests(SmtpServerFixture fixture) {
            server = fixture.Server;
            // The server is shared by every test in the class, so mail from earlier tests is
            // cleared and Assert.Single counts only this test's message.
            server.ClearReceivedEmail();
        }

        [Fact]
        public void HtmlMailIsSentInUtf8() {
            PlatformApi.sendGMail("a@mail.example", "A", "b@mail.example", "a", "pwd", "127.0.0.1", "<p>你好</p>", "hello");
            SmtpMessage message = Assert.Single(server.ReceivedEmail);
            Assert.Equal("b@mail.example", message.ToAddresses[0].Address);
            Assert.Equal("hello", message.Headers["Subject"]);
            Assert.Contains("text/html; charset=utf-8", message.Data);
            Assert.Equal("<p>你好</p>", message.MessageParts[0].BodyData);
        }

        [Fact]
        public void LogMessageGoesFromTheFixedSenderToTheFixedRecipient() {
            PlatformApi.LogProcessInfo("t", "<b>c</b>");
            SmtpMessage message = Assert.Single(server.ReceivedEmail);
            Assert.Equal("sender@mail.example", message.FromAddress.Address);
            Assert.Equal("recipient@mail.example", message.ToAddresses[0].Address);
            Assert.Equal("t", message.Headers["Subject"]);
            Assert.Equal("<b>c</b>", message.MessageParts[0].BodyData);
        }
    }

}
