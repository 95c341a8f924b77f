/*
 * Runs a throwaway SMTP server on a loopback port for tests that send mail. One background thread
 * accepts connections, and a separate thread for each connection speaks the protocol. Each
 * connection fills Session records, and a record joins the shared sessions list, under its lock,
 * only once its DATA has been read. Tests read Port to point the sender at the server, call
 * WaitForMessages to poll until enough mail has arrived, then inspect Messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// A small SMTP server on localhost for the tests: it offers AUTH LOGIN and PLAIN, accepts every
/// message and keeps what each session said.
/// </summary>
internal sealed class SmtpListener : IDisposable
{
    /// <summary>
    /// One delivered message: the credentials given on its connection, the envelope addresses, and
    /// the text with dot-stuffing removed and CRLF line ends.
    /// </summary>
    public sealed class Session
    {
        public string User;
        public string Password;
        public string From;
        public List<string> Recipients = new List<string>();
        public string Data;
    }

    /// <summary>
    /// Port 0 lets the system pick a free port, which Port reads back once the listener has
    /// started.
    /// </summary>
    private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    private readonly List<Session> sessions = new List<Session>();

    public SmtpListener()
    {
        listener.Start();
        // A background thread does not keep the test process alive once the tests end.
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public int Port
    {
        get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
    }

    /// <summary>
    /// The sessions that delivered a message so far.
    /// </summary>
    public List<Session> Messages
    {
        get
        {
            lock (sessions)
            {
                // Returns a new list built under the lock, so callers can iterate it while further
                // sessions arrive.
                return sessions.FindAll(session => session.Data != null);
            }
        }
    }

    public bool WaitForMessages(int count, int milliseconds)
    {
        DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
        // Polls every 100 ms until the count is reached or the deadline passes; the final check
        // decides, so a count reached just at the deadline still returns true.
        while (Messages.Count < count && DateTime.Now < end)
        {
            Thread.Sleep(100);
        }
        return Messages.Count >= count;
    }

    private void Accept()
    {
        try
        {
            while (true)
            {
                // Blocks until a client connects; stopping the listener in Dispose ends the wait
                // with the SocketException caught below.
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }
        catch (SocketException)
        {
        }
    }

    private void Serve(TcpClient client)
    {
        Session session = new Session();
        using (client)
        using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII))
        using (StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
        {
            writer.WriteLine("220 localhost ESMTP");
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Commands match on an upper-case copy while values come from the original line,
                // so user names and addresses keep their case.
                string command = line.ToUpperInvariant();
                if (command.StartsWith("EHLO"))
                {
                    // The 250- lines continue a multi-line reply and the final 250 ends it; the
                    // middle line advertises the two login methods.
                    writer.WriteLine("250-localhost");
                    writer.WriteLine("250-AUTH LOGIN PLAIN");
                    writer.WriteLine("250 OK");
                }
                else if (command.StartsWith("AUTH LOGIN"))
                {
                    string[] words = line.Split(' ');
                    // Without an inline third word the server prompts for the user name on the
                    // next line; either way the password follows a second base64 prompt.
                    if (words.Length < 3)
                    {
                        writer.WriteLine("334 VXNlcm5hbWU6");
                        session.User = Decode(reader.ReadLine());
                    }
                    else
                    {
                        session.User = Decode(words[2]);
                    }
                    writer.WriteLine("334 UGFzc3dvcmQ6");
                    session.Password = Decode(reader.ReadLine());
                    writer.WriteLine("235 OK");
                }
                else if (command.StartsWith("AUTH PLAIN"))
                {
                    string[] words = line.Split(' ');
                    // The decoded payload is authzid, user and password joined by NUL, so
                    // "\0name\0secret" splits into an empty first part, the user and the password.
                    string[] parts = Decode(words.Length > 2 ? words[2] : reader.ReadLine()).Split('\0');
                    session.User = parts[1];
                    session.Password = parts[2];
                    writer.WriteLine("235 OK");
                }
                else if (command.StartsWith("MAIL FROM:"))
                {
                    session.From = Address(line);
                    writer.WriteLine("250 OK");
                }
                else if (command.StartsWith("RCPT TO:"))
                {
                    session.Recipients.Add(Address(line));
                    writer.WriteLine("250 OK");
                }
                else if (command == "DATA")
                {
                    writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                    StringBuilder data = new StringBuilder();
                    // Reads until a line holding a lone dot; a line starting with two dots loses
                    // the first one, which undoes the sender's dot-stuffing.
                    while ((line = reader.ReadLine()) != null && line != ".")
                    {
                        data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                    }
                    writer.WriteLine("250 OK queued");
                    lock (sessions)
                    {
                        session.Data = data.ToString();
                        sessions.Add(session);
                    }
                    // A fresh session keeps the login but clears From and Recipients, so a second
                    // message on the same connection is recorded on its own.
                    Session next = new Session();
                    next.User = session.User;
                    next.Password = session.Password;
                    session = next;
                }
                else if (command == "QUIT")
                {
                    writer.WriteLine("221 Bye");
                    break;
                }
                else
                {
                    // Any other command, such as RSET or NOOP, is simply acknowledged.
                    writer.WriteLine("250 OK");
                }
            }
        }
    }

    private static string Decode(string base64)
    {
        // Trims surrounding whitespace before decoding and reads the bytes as UTF-8.
        return Encoding.UTF8.GetString(Convert.FromBase64String(base64.Trim()));
    }

    private static string Address(string line)
    {
        int start = line.IndexOf('<');
        // Takes the text between the first '<' and the first '>', so "MAIL FROM:<abc>" gives
        // "abc".
        return line.Substring(start + 1, line.IndexOf('>') - start - 1);
    }

    public void Dispose()
    {
        // Stops accepting new connections; connections already being served run on until their
        // clients close them.
        listener.Stop();
    }
}
