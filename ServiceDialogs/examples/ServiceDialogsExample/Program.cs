using System;
using System.Windows.Forms;

/// <summary>
/// The host's part, as the service manager would do it: opens the requirements check, then the
/// service settings with the settings from this program's App.config.
/// </summary>
internal static class Program
{
	[STAThread]
	private static void Main()
	{
		Application.EnableVisualStyles();
		using (RequirementsForm requirementsForm = new RequirementsForm())
		{
			requirementsForm.ShowDialog();
		}
		try
		{
			using (ServiceSettingsForm serviceSettingsForm = new ServiceSettingsForm())
			{
				serviceSettingsForm.SetSelectedInstance("1");
				serviceSettingsForm.ShowDialog();
			}
		}
		catch (Exception ex)
		{
			// Under Mono the settings dialog's Load stops here: ServiceController is not implemented.
			Console.Error.WriteLine(ex.GetType().Name + ": " + ex.Message);
		}
	}
}
