/// <summary>
/// Called when an SMTP send ends: completed, failed or cancelled (SmtpMailSender.AddSentHandler).
/// </summary>
public delegate void CompletedHandler(object sender, MailSentEventArgs e);
