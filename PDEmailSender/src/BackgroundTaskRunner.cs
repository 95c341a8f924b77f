using System;
using System.Windows.Forms;
using System.Threading;

/// <summary>
/// Runs one test send: validates the address, shows a progress window on its own thread, and waits
/// until completion, failure or a 25-second watchdog ends the wait.
/// </summary>
internal sealed class BackgroundTaskRunner
{ 

	private SmtpMailSender mailSender; // отправитель писем
	private EventWaitHandle sendDone; // объект для проверки завершения отправки сообщений
	private ProgressForm progressForm; // окно с индикатором отправки сообщений
	private Thread progressThread; // поток окна с индикатором отправки сообщений
	private Thread watchdogThread; // поток таймера обнаружения зависания отправки сообщения
	private ManualResetEvent progressReady; // объект для закрытия окна индикатора отправки сообщений

	public BackgroundTaskRunner()
	{
	}
	// Метод отправляет сообщение
	public void Start( string host, string port, string username, string password, bool enableSsl, string email )
	{
		this.mailSender = new SmtpMailSender();
		this.mailSender.AddSentHandler( new CompletedHandler( this.OnSendCompleted ) );
		this.mailSender.Host = host;
		// Throws FormatException on a non-numeric port before any window is shown.
		this.mailSender.Port = Convert.ToInt32( port );
		this.mailSender.ReplyTo = email;
		this.mailSender.Username = username;
		this.mailSender.Password = password;
		this.mailSender.EnableSsl = enableSsl;
		this.mailSender.FromName = string.Empty;
		this.mailSender.FromAddress = email;
		if( !AttachmentHelper.IsValidEmail( this.mailSender.FromAddress ) )
		{
			string invalidAddressMessage = StringTable.Get(-1526463417);
			AttachmentHelper.WriteLog( invalidAddressMessage );
			MessageBox.Show( invalidAddressMessage, StringTable.Get(-1526456986), MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
			return;
		}
		// The message is sent to the sender's own address.
		if( !this.mailSender.AddTo( this.mailSender.FromAddress, this.mailSender.FromName ) )
		{
			string recipientMessage = StringTable.Get(-1526463417);
			AttachmentHelper.WriteLog( recipientMessage );
			MessageBox.Show( recipientMessage, StringTable.Get(-1526456986), MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
			return;
		}
		this.mailSender.Subject = StringTable.Get(-1526460435);
		this.mailSender.Body = StringTable.Get(-1526460449);
		// The handle exists before the send and the watchdog start, so a completion or timeout
		// that comes at once finds it.
		this.sendDone = new EventWaitHandle( false, EventResetMode.ManualReset );
		// The progress window must exist before the watchdog starts, because the timeout path
		// closes it.
		this.ShowProgress();
		this.watchdogThread = new Thread( new ThreadStart( this.WatchSendTimeout ) );
		this.watchdogThread.Start();
		if( !this.mailSender.Send() )
		{
			// A synchronous failure means no completion callback, so the watchdog is stopped here
			// or it would fire later on a finished send.
			this.watchdogThread.Abort();
			this.CloseProgress();
			string errorMessage = StringTable.Get(-1526460536) + this.mailSender.ErrorMessage;
			AttachmentHelper.WriteLog( errorMessage );
			MessageBox.Show( errorMessage, StringTable.Get(-1526456986), MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
			return;
		}
		// Blocks the calling thread until the completion handler or the timeout sets the handle.
		this.sendDone.WaitOne();
	}

	// Метод обрабатывающий завершение отправки сообщения
	private void OnSendCompleted( object sender, MailSentEventArgs e )
	{
		// Stops the watchdog first, so it cannot also report a timeout for a send that already
		// finished. A cancellation comes from the watchdog itself, which may still show its
		// message, so it is left to end by itself.
		if( !e.GetCompletedArgs().Cancelled )
		{
			this.watchdogThread.Abort();
		}
		this.CloseProgress();
		if( e.GetCompletedArgs().Cancelled )
		{
			// A cancellation comes from OnSendTimeout, which shows its own message, so only the
			// wait is released.
			this.sendDone.Set();
			return;
		}
		string message;
		string errorText = string.Empty;
		if( e.GetCompletedArgs().Error != null )
		{
			errorText = e.GetCompletedArgs().Error.Message;
			int cutIndex = errorText.IndexOf( StringTable.Get(-1526460822) );
			// Greater than zero, not zero or more, so a marker at the very start keeps the whole
			// text rather than leaving it empty.
			if( cutIndex > 0 )
			{
				errorText = errorText.Substring( 0, cutIndex );
			}
		}
		if( e.GetCompletedArgs().Error == null )
		{
			message = StringTable.Get(-1526460855);
		}
		else
		{
			message = StringTable.Get(-1526460536) + errorText;
		}
		AttachmentHelper.WriteLog( message );
		MessageBox.Show( message, StringTable.Get(-1526456986), MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
		this.sendDone.Set();
		this.mailSender = null;
	}

	// Метод, вызываемый таймером, когда отправка сообщения
	// не завершилась за отведённое время
	private void OnSendTimeout()
	{
		this.CloseProgress();
		this.mailSender.CancelSend();
		AttachmentHelper.WriteLog( StringTable.Get(-1526461171) );
		MessageBox.Show( StringTable.Get(-1526461171), StringTable.Get(-1526456986), MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
		this.sendDone.Set();
	}

	// Метод запускает поток окна с индикатором отправки сообщений
	private void ShowProgress()
	{
		this.progressReady = new ManualResetEvent( false );
		this.progressThread = new Thread( new ThreadStart( this.RunProgressForm ) );
		this.progressThread.Start();
	}

	// Метод отображает окно с индикатором отправки сообщений
	private void RunProgressForm()
	{
		try
		{
			// The form receives progressReady so CloseProgress can wait until the form exists
			// before calling Close.
			this.progressForm = new ProgressForm( this.progressReady );
			this.progressForm.ShowDialog();
		}
		catch( ThreadAbortException )
		{
			Thread.ResetAbort();
		}
	}

	// Метод закрывает окно с индикатором отправки сообщений
	private void CloseProgress()
	{
		if (this.progressThread != null)
		{
			// Close on a form that is not yet created would fail, so this waits for the form's
			// signal first.
			this.progressReady.WaitOne();
			// The form belongs to the window thread, so it is closed on that thread.
			this.progressForm.Invoke( new MethodInvoker( this.progressForm.Close ) );
			// Waits for the window thread to finish, so by the time this returns the window is
			// gone.
			this.progressThread.Join();
			this.progressThread = null;
		}
	}

	// Метод ожидает 25 секунд, проверяя время раз в секунду,
	// и затем прерывает зависшую отправку
	private void WatchSendTimeout()
	{
		try
		{
			long startTicks = Environment.TickCount;
			long nowTicks;
			while( true )
			{
				nowTicks = Environment.TickCount;
				// The elapsed time is checked once per second, so the timeout fires between 25 and
				// about 26 seconds after the start.
				if (nowTicks - startTicks > 25000L)
				{
					break;
				}
				Thread.Sleep(1000);
			}
			this.OnSendTimeout();
		}
		catch( ThreadAbortException )
		{
			// Clears the abort so that stopping the watchdog from the completion or failure path
			// does not end the thread with an exception.
			Thread.ResetAbort();
		}
	}
}
