using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.CSharp.RuntimeBinder;
using System.Runtime.CompilerServices;

namespace PrintHTML
{
    public class HtmlPrinter
    {
        private const short PRINT_WAITFORCOMPLETION = 2;
        private const int OLECMDID_PRINT = 6;
        private const int OLECMDEXECOPT_DONTPROMPTUSER = 2;

        private WebBrowser browser;
        private bool htmlLoaded;

        public HtmlPrinter(bool disableCompRendering)
        {
            this.browser = new WebBrowser();
            SetBrowserEmulation(browser.Version,disableCompRendering);
            this.browser.ScriptErrorsSuppressed = true;
            this.browser.Navigating += browser_Navigating;
            this.browser.DocumentCompleted += browser_DocumentCompleted;
        }

        void browser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            Program.Log("Navigating: " + e.Url.ToString());
        }

        void browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            Program.Log("Document completed: " + e.Url.ToString());
            // Frames raise DocumentCompleted too, so only completion of the URL the browser itself
            // shows marks the page as loaded; after a redirect or on an error page for a missing
            // file that is no longer the first navigated URL.
            if (e.Url.Equals(browser.Url))
                htmlLoaded = true;
        }

        public void Print(string file)
        {
            Program.Log("Load: " + file);
            browser.Navigate(file);
            // Pumping messages lets the browser raise its events on this thread. The loop has no
            // timeout, so it ends only once the main frame completes.
            while (!htmlLoaded)
                Application.DoEvents();
            Program.Log("Print: " + file);
            // ExecWB is reached through late binding on the underlying ActiveX object.
            dynamic activeX = this.browser.ActiveXInstance;
            // DONTPROMPTUSER skips the print dialog, and the third value is passed as the
            // command's input argument.
            activeX.ExecWB(OLECMDID_PRINT, OLECMDEXECOPT_DONTPROMPTUSER, PRINT_WAITFORCOMPLETION);
        }

        private void SetBrowserEmulation(Version ieVersion,bool disableCompRendering)
        {
            // The registry value is named after this executable's file name, so renaming the
            // executable changes which value applies.
            string programName = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);

            // When compatibility mode is not disabled, the per-program value is removed so the
            // browser uses its default emulation.
            if (!disableCompRendering)
            { //remove DWORD for writing
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
                {
                    RegistryKey key = baseKey.OpenSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION", true);
                    // If the key is not there, there is nothing that needs to be deleted
                    if (key != null)
                    {
                        // If value doesn't exist, DeleteValue(value) throws an exception
                        try { key.DeleteValue(programName); }
                        catch { }
                        key.Dispose();
                    }
                }
                return;
            }

            int emulationValue = 0;
            Program.Log("IE version: " + ieVersion.Major.ToString());
            // Majors 8, 9 and 10 map to 8888, 9999 and 10001. Version 11 and any other major,
            // including newer or older ones, get 11001.
            switch (ieVersion.Major)
            {
                case 8:
                    emulationValue = 8888;
                    break;

                case 9:
                    emulationValue = 9999;
                    break;

                case 10:
                    emulationValue = 10001;
                    break;

                case 11:
                default:
                    emulationValue = 11001;
                    break;
            }
            //Note! Different versions if .NET have different values here
            //.NET < 4.0 used value of iexplorer.exe.config (old versions if IE)
            //.NET >= 4.0 uses value of devenv.exe.config (which is the highest version of IE installed on your machine / hardware version)
            //Now this is program based!
            RegistryKey registry = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);

            RegistryKey rk;
            try
            {
                rk = registry.OpenSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION", true);
                if (rk != null)
                {
                    object obj = rk.GetValue(programName);
                    // A rewrite is skipped only when a DWORD already holds exactly the target
                    // value. A value of any other type or number is overwritten.
                    if (obj is int)
                    {
                        int val = (int)obj;
                        if (val == emulationValue)
                        { //nothing needs writing
                            rk.Dispose();
                            return;
                        }
                    }
                }
                else
                {
                    // When the key is absent it is created, so the value can always be set below.
                    rk = registry.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION");
                }
                rk.SetValue(programName, emulationValue, RegistryValueKind.DWord);
                rk.Dispose();
            }
            finally
            {
                // The base key is released on every path, including the early return.
                registry.Dispose();
            }
        }
    }
}
