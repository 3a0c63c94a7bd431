// Replacement for the AegisImplicitMail library (not served by NuGet here), written from how
// nfec uses it (nfecsharp.CancelamentoEImpressao.cs EnviaEmail and its SendCompleted handler). Only the members the
// callers use; the SMTP work is handed to MailKit. Not the real library.
//
// How the caller uses it, and what this replacement does:
// - MimeAttachment goes into a List<System.Net.Mail.Attachment>, so it derives from that class.
//   new MimeAttachment(path) opens the file (a missing file throws, as Attachment(string) does).
//   The caller then replaces ContentType, which drops the file name, so the name is kept here.
// - SendMail(message) is called on a BackgroundWorker thread while a "processing" form is shown.
//   It sends and returns when the send is over, raising SendCompleted before it returns:
//   e.Error carries a failure to connect, authenticate or send (such failures are not thrown),
//   e.UserState the server's final reply text (never null; empty when the server gave none).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Mail;
using MailKit.Security;
using MimeKit;

namespace AegisImplicitMail
{
    /// <summary>How the connection is secured. The caller casts its SSL setting (an int) to it.</summary>
    public enum SslMode
    {
        /// <summary>Plain connection.</summary>
        None = -1,
        /// <summary>Implicit TLS: TLS from the first byte (usually port 465).</summary>
        Ssl = 0,
        /// <summary>STARTTLS after the greeting (usually port 587).</summary>
        Tls = 1,
        /// <summary>Chosen from the port and what the server offers.</summary>
        Auto = 2,
    }

    /// <summary>Whether the mailer logs in.</summary>
    public enum AuthenticationType
    {
        /// <summary>No authentication: the mailer does not log in.</summary>
        Disable = 0,
        /// <summary>Logs in with User and Password (SASL mechanisms send them base64-encoded).</summary>
        Base64 = 1,
    }

    /// <summary>Where an attachment goes in the message.</summary>
    public enum AttachmentLocation
    {
        /// <summary>An ordinary attachment (the default, which the caller uses).</summary>
        Attachment = 0,
        /// <summary>Shown inline in the body.</summary>
        Inline = 1,
    }

    /// <summary>An e-mail address ("user@host", optionally with a display name).</summary>
    public class MimeMailAddress : MailAddress
    {
        public MimeMailAddress(string address) : base(address) { }
    }

    /// <summary>A file attached to a message.</summary>
    public class MimeAttachment : Attachment
    {
        private readonly string _fileName;

        public MimeAttachment(string fileName) : base(fileName)
        {
            _fileName = Path.GetFileName(fileName);
        }

        public AttachmentLocation Location { get; set; }

        internal string FileName
        {
            get { return string.IsNullOrEmpty(ContentType?.Name) ? _fileName : ContentType.Name; }
        }
    }

    /// <summary>What MimeMailer.SendMail takes.</summary>
    public abstract class AbstractMailMessage
    {
        private readonly MailAddressCollection _to = new MailAddressCollection();
        private readonly List<MimeAttachment> _attachments = new List<MimeAttachment>();

        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsBodyHtml { get; set; }
        public MailAddress From { get; set; }
        public MailAddress Sender { get; set; }
        /// <summary>Recipients; Add(string) takes one address or several separated by commas.</summary>
        public MailAddressCollection To { get { return _to; } }
        public List<MimeAttachment> Attachments { get { return _attachments; } }
    }

    public class MimeMailMessage : AbstractMailMessage
    {
    }

    /// <summary>Sends a message through an SMTP server.</summary>
    public class MimeMailer
    {
        public MimeMailer(string host, int port)
        {
            Host = host;
            Port = port;
            SslType = SslMode.Auto;
        }

        public string Host { get; set; }
        public int Port { get; set; }
        public AbstractMailMessage MailMessage { get; set; }
        public SslMode SslType { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public AuthenticationType AuthenticationMode { get; set; }

        /// <summary>Raised when SendMail has finished, with the outcome.</summary>
        public event SendCompletedEventHandler SendCompleted;

        /// <summary>
        /// Sends the message and raises SendCompleted before returning. Only a null message
        /// throws; every other failure is given in the event's Error.
        /// </summary>
        public void SendMail(AbstractMailMessage message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));

            Exception error = null;
            string reply = string.Empty;
            try
            {
                reply = Send(message) ?? string.Empty;
            }
            catch (Exception ex)
            {
                error = ex;
            }
            OnSendCompleted(new AsyncCompletedEventArgs(error, false, reply));
        }

        protected virtual void OnSendCompleted(AsyncCompletedEventArgs e)
        {
            SendCompleted?.Invoke(this, e);
        }

        private string Send(AbstractMailMessage message)
        {
            SecureSocketOptions security;
            switch (SslType)
            {
                case SslMode.None: security = SecureSocketOptions.None; break;
                case SslMode.Ssl: security = SecureSocketOptions.SslOnConnect; break;
                case SslMode.Tls: security = SecureSocketOptions.StartTls; break;
                case SslMode.Auto: security = SecureSocketOptions.Auto; break;
                default: throw new ArgumentOutOfRangeException(nameof(SslType), SslType, "Unknown SslMode.");
            }

            // The MimeMessage is not disposed: that would close the attachments' streams, which
            // belong to the caller's MimeAttachment objects.
            var mime = BuildMessage(message);
            using (var client = new MailKit.Net.Smtp.SmtpClient())
            {
                client.Connect(Host, Port, security);
                if (AuthenticationMode == AuthenticationType.Base64)
                    client.Authenticate(new NetworkCredential(User ?? string.Empty, Password ?? string.Empty));
                var reply = client.Send(mime);
                client.Disconnect(true);
                return reply;
            }
        }

        private static MimeMessage BuildMessage(AbstractMailMessage message)
        {
            var mime = new MimeMessage();
            if (message.From != null) mime.From.Add(ToMailbox(message.From));
            if (message.Sender != null) mime.Sender = ToMailbox(message.Sender);
            foreach (var to in message.To) mime.To.Add(ToMailbox(to));
            mime.Subject = message.Subject ?? string.Empty;

            var body = new TextPart(message.IsBodyHtml ? "html" : "plain") { Text = message.Body ?? string.Empty };
            if (message.Attachments.Count == 0)
            {
                mime.Body = body;
                return mime;
            }

            var multipart = new Multipart("mixed") { body };
            foreach (var att in message.Attachments)
            {
                var stream = att.ContentStream;
                if (stream.CanSeek) stream.Position = 0;
                var part = new MimePart(att.ContentType?.MediaType ?? "application/octet-stream")
                {
                    Content = new MimeContent(stream),
                    ContentDisposition = new ContentDisposition(att.Location == AttachmentLocation.Inline
                        ? ContentDisposition.Inline : ContentDisposition.Attachment),
                    ContentTransferEncoding = ContentEncoding.Base64,
                    FileName = att.FileName,
                };
                multipart.Add(part);
            }
            mime.Body = multipart;
            return mime;
        }

        private static MailboxAddress ToMailbox(MailAddress address)
        {
            return new MailboxAddress(address.DisplayName ?? string.Empty, address.Address);
        }
    }
}
