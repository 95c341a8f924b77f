internal sealed partial class RegistrySettings
{
	/// <summary>
	/// The stored settings; each value is an index into ValueNames. Names that mean one stored
	/// setting share a value.
	/// </summary>
	public enum SettingKey
	{
		// The job key.
		ArchivePath = 0,
		FileCount = 1,
		ProfileKey = 2,
		Format = 3,
		// One value per file of the job: GetValue adds ProfileIndex to the name.
		FilePath = 4,
		ProfileName = 4,
		InstructionFile = 5,
		// The profile's send options.
		SendMode = 6,
		Silent = 7,
		ShowRecipients = 8,
		SecureConnection = 9,
		LocalFolder = 10,
		KeepLocalCopy = 11,
		TempFolder = 12,
		DeleteLocalFiles = 13,
		NotifyOnFinish = 14,
		DeleteTempFiles = 15,
		// The message: the profile's own, and the last one entered in the compose window.
		FromName = 16,
		To = 17,
		Cc = 18,
		Bcc = 19,
		Subject = 20,
		Body = 21,
		LastFromName = 22,
		LastTo = 23,
		LastCc = 24,
		LastBcc = 25,
		LastSubject = 26,
		LastBody = 27,
		// The SMTP server; GetValue gives the port and the timeout a default.
		SmtpHost = 28,
		SmtpPort = 29,
		Port = 29,
		SmtpAddress = 30,
		SmtpUser = 31,
		SmtpPassword = 32,
		SmtpSsl = 33,
		Timeout = 34
	}
}
