// Stand-in for the Rebex.Mail library (not served: paid licence), with only the members that
// BiPrintEmail's EmailPrinter calls. The parsing and writing of MIME is handed on to MimeKit;
// S/MIME envelopes and opaque signatures are opened with System.Security's CMS classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using MimeKit;

namespace Rebex.Mail
{
    /// <summary>
    /// A mail message seen as its body views (text/plain, text/html) and its attachments; Save
    /// writes it back as one MIME message built from what is left of them.
    /// </summary>
    public class MailMessage
    {
        private MimeMessage message;

        public List<AlternateView> AlternateViews { get; private set; }
        public List<Attachment> Attachments { get; private set; }

        public MailMessage()
        {
            message = new MimeMessage();
            AlternateViews = new List<AlternateView>();
            Attachments = new List<Attachment>();
        }

        public void Load(string path)
        {
            message = MimeMessage.Load(path);
            Split();
        }

        public bool IsSigned
        {
            get { return message.Body.ContentType.IsMimeType("multipart", "signed") || SmimeType() == "signed-data"; }
        }

        public void RemoveSignature()
        {
            if (message.Body.ContentType.IsMimeType("multipart", "signed"))
            {
                message.Body = ((Multipart)message.Body)[0];
            }
            else if (IsSigned)
            {
                SignedCms cms = new SignedCms();
                cms.Decode(BodyBytes());
                message.Body = MimeEntity.Load(new MemoryStream(cms.ContentInfo.Content));
            }
            Split();
        }

        public bool IsEncrypted
        {
            get { return SmimeType() == "enveloped-data"; }
        }

        /// <summary>
        /// True when the current user's certificate store holds a certificate with a private key
        /// for one of the envelope's recipients.
        /// </summary>
        public bool CanDecrypt
        {
            get
            {
                EnvelopedCms cms = new EnvelopedCms();
                try
                {
                    cms.Decode(BodyBytes());
                }
                catch (Exception)
                {
                    return false;
                }
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                try
                {
                    foreach (RecipientInfo recipient in cms.RecipientInfos)
                    {
                        X509IssuerSerial? issuerSerial = recipient.RecipientIdentifier.Value as X509IssuerSerial?;
                        foreach (X509Certificate2 certificate in store.Certificates)
                        {
                            if (certificate.HasPrivateKey && issuerSerial.HasValue
                                && certificate.IssuerName.Name == issuerSerial.Value.IssuerName
                                && string.Equals(certificate.SerialNumber, issuerSerial.Value.SerialNumber, StringComparison.OrdinalIgnoreCase))
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }
                finally
                {
                    store.Close();
                }
            }
        }

        public void Decrypt()
        {
            EnvelopedCms cms = new EnvelopedCms();
            cms.Decode(BodyBytes());
            cms.Decrypt();
            message.Body = MimeEntity.Load(new MemoryStream(cms.ContentInfo.Content));
            Split();
        }

        public bool HasBodyHtml
        {
            get { return FindView("text/html") != null; }
        }

        public bool HasBodyText
        {
            get { return FindView("text/plain") != null; }
        }

        public string BodyHtml
        {
            get { return FindView("text/html") == null ? string.Empty : FindView("text/html").Text; }
            set
            {
                AlternateView view = FindView("text/html");
                if (view == null)
                {
                    view = new AlternateView(new TextPart("html"));
                    AlternateViews.Add(view);
                }
                view.Text = value;
            }
        }

        public string BodyText
        {
            get { return FindView("text/plain") == null ? string.Empty : FindView("text/plain").Text; }
        }

        /// <summary>
        /// Writes the message with its headers, the remaining views (one part, or
        /// multipart/alternative) and the remaining attachments (multipart/mixed around them).
        /// </summary>
        public void Save(string path)
        {
            MimeEntity body;
            if (AlternateViews.Count == 1)
            {
                body = AlternateViews[0].Part;
            }
            else
            {
                MultipartAlternative alternative = new MultipartAlternative();
                foreach (AlternateView view in AlternateViews)
                {
                    alternative.Add(view.Part);
                }
                body = alternative;
            }
            if (Attachments.Count > 0)
            {
                Multipart mixed = new Multipart("mixed");
                mixed.Add(body);
                foreach (Attachment attachment in Attachments)
                {
                    mixed.Add(attachment.Part);
                }
                body = mixed;
            }
            message.Body = body;
            message.WriteTo(path);
        }

        private void Split()
        {
            AlternateViews = message.BodyParts.OfType<TextPart>()
                .Where(part => !part.IsAttachment && (part.IsPlain || part.IsHtml))
                .Select(part => new AlternateView(part)).ToList();
            Attachments = message.Attachments.OfType<MimePart>()
                .Select(part => new Attachment(part)).ToList();
        }

        private AlternateView FindView(string mediaType)
        {
            return AlternateViews.FirstOrDefault(view => view.ContentType.MediaType == mediaType);
        }

        /// <summary>
        /// The smime-type of an application/pkcs7-mime body, or null for any other body.
        /// </summary>
        private string SmimeType()
        {
            ContentType type = message.Body == null ? null : message.Body.ContentType;
            if (type == null || !(type.IsMimeType("application", "pkcs7-mime") || type.IsMimeType("application", "x-pkcs7-mime")))
            {
                return null;
            }
            return type.Parameters.Contains("smime-type") ? type.Parameters["smime-type"].ToLowerInvariant() : null;
        }

        private byte[] BodyBytes()
        {
            MemoryStream stream = new MemoryStream();
            ((MimePart)message.Body).Content.DecodeTo(stream);
            return stream.ToArray();
        }
    }

    /// <summary>
    /// One body view of the message; ContentType.MediaType is the full type, e.g. "text/html".
    /// </summary>
    public class AlternateView
    {
        internal TextPart Part { get; private set; }

        internal AlternateView(TextPart part)
        {
            Part = part;
        }

        public System.Net.Mime.ContentType ContentType
        {
            get { return new System.Net.Mime.ContentType(Part.ContentType.MimeType); }
        }

        internal string Text
        {
            get { return Part.Text; }
            set { Part.SetText("utf-8", value); }
        }
    }

    public class Attachment
    {
        internal MimePart Part { get; private set; }

        internal Attachment(MimePart part)
        {
            Part = part;
        }

        public string FileName
        {
            get { return Part.FileName; }
        }

        public void Save(string path)
        {
            using (FileStream stream = File.Create(path))
            {
                Part.Content.DecodeTo(stream);
            }
        }
    }
}
