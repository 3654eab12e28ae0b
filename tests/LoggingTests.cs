/*
 * Tests for the logging classes: a CompositeLogger takes children by type name and target, and
 * each Log call goes on to the children whose bucket accepts it. File output is read as UTF-16
 * through DataBaseTests.ReadLog, the email test runs a one-message SMTP server on loopback port 25
 * and waits for finalization to send, and the event test points the Mono event log at a temporary
 * directory. Probe exposes the protected child list so that sharing and removal can be checked.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Threading;
using TORVODEX.Logging;
using Xunit;

public class LoggingTests
{
    // Shows the children that a composite writes to.
    class Probe : CompositeLogger
    {
        public Probe(string ident, LogBucket level) : base(ident, new SortedList(), level) { }
        public LogCollection Children { get { return InternalLogList; } }
    }

    /// <summary>
    /// The directory is not created here; the file child creates it, including the "sub" level in
    /// L2.
    /// </summary>
    static string NewDir() { return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")); }

    static string Read(string dir, string file) { return DataBaseTests.ReadLog(Path.Combine(dir, file)); }

    [Fact]
    public void L1_CompositeRoutesByBucket()
    {
        string dir = NewDir();
        // The composite's own level is Warning, which is what a Log call without a bucket uses.
        CompositeLogger c = new CompositeLogger("L1", new SortedList(), LogBucket.LogWarning);
        c.AddChild("File", dir + "\\info.log", LogBucket.LogInfo);
        c.AddChild("File", dir + "\\warn.log", LogBucket.LogWarning);
        c.AddChild("File", dir + "\\crit.log", LogBucket.LogCritical);
        CompositeLogger other = new CompositeLogger("L1", new SortedList(), LogBucket.LogWarning);
        other.AddChild("File", dir + "\\other.log", LogBucket.LogWarning);

        c.Log("one", LogBucket.LogWarning);
        c.Log("two", LogBucket.LogInfo | LogBucket.LogCritical);
        c.Log("three");
        c.Log("four", LogBucket.LogWarning, true);

        // From the expected files: a Warning message reaches the info and warning children, Info
        // with Critical reaches the info and critical children, and the call with true reaches
        // only the warning child.
        Assert.Matches("^[^\n]*one\r\n[^\n]*two\r\n[^\n]*three\r\n$", Read(dir, "info.log"));
        Assert.Matches("^[^\n]*one\r\n[^\n]*three\r\n[^\n]*four\r\n$", Read(dir, "warn.log"));
        Assert.Matches("^[^\n]*\\[Critical\\] L1 two\r\n$", Read(dir, "crit.log"));
        // A second composite with the same ident shares none of the first one's messages.
        Assert.Equal("", Read(dir, "other.log"));
    }

    [Fact]
    public void L2_FileLogWritesUtf16Lines()
    {
        string dir = NewDir();
        CompositeLogger c = new CompositeLogger("L2");
        c.AddChild("File", dir + "\\sub\\f.log", LogBucket.LogDebug);
        DateTime now = DateTime.Now;
        c.Log("hello", LogBucket.LogDebug);
        c.Log("skipped", LogBucket.LogInfo);

        byte[] bytes = File.ReadAllBytes(Path.Combine(dir, "sub", "f.log"));
        // A zero second byte means the file opens with an ASCII character stored low byte first,
        // with no byte order mark ahead of it.
        Assert.Equal(0, bytes[1]);
        string text = System.Text.Encoding.Unicode.GetString(bytes);
        Assert.StartsWith(now.ToLongDateString() + " ", text);
        // Each line is the long date, then the bucket label in brackets, the ident and the
        // message.
        Assert.EndsWith(" [Debug] L2 hello\r\n", text);
        Assert.DoesNotContain("skipped", text);
    }

    // On a thread of its own, so that no stack slot keeps the logger alive for the collector.
    static void LogAndDrop(SortedList config)
    {
        Thread t = new Thread(() =>
        {
            EmailLogger mail = new EmailLogger("ops@mail.example", "L3", config, LogBucket.LogInfo);
            mail.Log("first", LogBucket.LogInfo);
            mail.Log("second");
        });
        t.Start();
        t.Join();
    }

    [Fact]
    public void L3_EmailLogSendsOneMailWhenFinalized()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 25);
        listener.Start();
        string received = null;
        Thread server = new Thread(() => received = Smtp(listener.AcceptTcpClient()));
        server.Start();
        try
        {
            SortedList config = new SortedList();
            config["from"] = "db@mail.example";
            config["subject"] = "Query errors";
            config["priority"] = MailPriority.High;
            LogAndDrop((SortedList)config.Clone());
            config["smtp"] = "localhost";
            // The first logger gets a copy without "smtp" and the second names localhost; after
            // collection, exactly one connection is expected, carrying both messages in one mail.
            LogAndDrop(config);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.True(server.Join(10000));
            // No second client may be waiting, so the logger without "smtp" sent nothing here.
            Assert.False(listener.Pending());
        }
        finally
        {
            listener.Stop();
        }
        Assert.Contains("RCPT TO:<ops@mail.example>", received);
        Assert.Contains("From: db@mail.example", received);
        Assert.Contains("Subject: Query errors", received);
        // MailPriority.High is expected to appear as the X-Priority header with value 1.
        Assert.Contains("X-Priority: 1", received);
        Assert.Matches("\\[Informational\\] L3 first\r?\n[^\n]*\\[Informational\\] L3 second", received);
    }

    // A minimal SMTP server for one message: returns the whole conversation from the client.
    static string Smtp(TcpClient client)
    {
        using (client)
        {
            StreamReader r = new StreamReader(client.GetStream());
            StreamWriter w = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
            System.Text.StringBuilder all = new System.Text.StringBuilder();
            // The server sends a greeting, answers 250 to each command, 354 to DATA, 250 to the
            // lone "." that ends the message body, and 221 to QUIT before it stops.
            w.WriteLine("220 localhost");
            string line;
            bool data = false;
            while ((line = r.ReadLine()) != null)
            {
                all.AppendLine(line);
                if (data)
                {
                    if (line == ".") { data = false; w.WriteLine("250 OK"); }
                }
                else if (line.StartsWith("DATA")) { data = true; w.WriteLine("354 Go on"); }
                else if (line.StartsWith("QUIT")) { w.WriteLine("221 Bye"); break; }
                else w.WriteLine("250 OK");
            }
            return all.ToString();
        }
    }

    [Fact]
    public void L4_EventLogWritesUnderSource()
    {
        // A fresh local store means the only entry in Application is this test's, at index 0.
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + NewDir());
        SortedList config = new SortedList();
        config["entry_type"] = EventLogEntryType.Warning;
        config["machine_name"] = ".";
        CompositeLogger c = new CompositeLogger("L4", config);
        // The target is split at its dot into the event source and the log name; a target with no
        // dot or with two dots is rejected.
        c.AddChild("Event", "L4App.Application");
        c.Log("hello", LogBucket.LogCritical);

        EventLogEntry entry = new EventLog("Application").Entries[0];
        Assert.Equal("L4App", entry.Source);
        Assert.Equal(EventLogEntryType.Warning, entry.EntryType);
        // The entry type comes from the "entry_type" setting even though the message is Critical.
        Assert.EndsWith("[Critical] L4 hello", entry.Message);
        Assert.Throws<ArgumentOutOfRangeException>(() => c.AddChild("Event", "NoDot"));
        Assert.Throws<ArgumentOutOfRangeException>(() => c.AddChild("Event", "A.B.C"));
    }

    [Fact]
    public void L5_ChildrenByTypeAndName()
    {
        string dir = NewDir();
        Probe a = new Probe("L5", LogBucket.LogInfo);
        Probe b = new Probe("L5", LogBucket.LogInfo);
        a.AddChild("file", dir + "\\one.log");
        b.AddChild("FILE", dir + "\\one.log");
        // Separate composites adding the same file path get the same child object, with type names
        // matched without regard to case, and a repeated add does not duplicate it.
        Assert.Same(a.Children[0], b.Children[0]);
        b.AddChild("file", dir + "\\one.log");
        Assert.Single(b.Children);

        a.AddChild("file", dir + "\\two.log");
        a.AddChild("xml", "x.xml");
        // A type with a name removes that one child; a type alone then removes every remaining
        // child of that type, while b keeps the shared child.
        a.RemoveChild("File", dir + "\\one.log");
        Assert.Equal(new[] { dir + "\\two.log", "x.xml" }, new[] { a.Children[0].LogName, a.Children[1].LogName });
        a.RemoveChild("file");
        Assert.IsType<XmlLogger>(a.Children[0]);
        a.RemoveChild("XML");
        Assert.Empty(a.Children);
        Assert.Single(b.Children);

        Assert.Throws<ArgumentOutOfRangeException>(() => a.AddChild("sms", "x"));
        Assert.Throws<ArgumentOutOfRangeException>(() => a.RemoveChild("sms"));
        // The add must return within five seconds, and as a background thread it cannot keep the
        // test process alive if it blocks.
        Thread other = new Thread(() => a.AddChild("xml", "y.xml")) { IsBackground = true };
        other.Start();
        Assert.True(other.Join(5000));

        // Without a configuration of its own, a composite still makes email and event children.
        new CompositeLogger("L5").AddChild("email", "ops@mail.example");
    }
}
