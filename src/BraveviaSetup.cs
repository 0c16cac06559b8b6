/*
 * Installs a local HTML page for the current user. The page is copied from an embedded resource
 * into a folder under local application data. Shortcuts are then made on the desktop and in the
 * Start menu, followed by an uninstall script and a per-user uninstall registry entry. All steps
 * run in order inside one try block, so a failure stops the later steps but leaves files from
 * earlier ones in place. The exit code is 0 on success and 1 on any exception.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

internal class BraveviaSetup
{
    [STAThread]
    private static int Main(string[] args)
    {
        // Only exact, case-sensitive matches of either switch turn on silent mode, and a null args
        // array counts as not silent.
        bool silentMode = args != null && Array.Exists(args, delegate(string a) {
            return a == "--silent" || a == "/Q";
        });
        try
        {
            string installDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BraveviaDesktop");
            // CreateDirectory does nothing if the folder already exists, and File.Create below
            // truncates an existing page, so a repeat install overwrites in place.
            Directory.CreateDirectory(installDir);
            string htmlPath = Path.Combine(installDir, "desktop.html");
            using (Stream source = Assembly.GetExecutingAssembly().GetManifestResourceStream("BraveviaDesktopHtml"))
            {
                // The stream is null when no resource of that name is embedded; the exception
                // message then appears in the error box.
                if (source == null) throw new Exception("Installation content is not available.");
                using (FileStream target = File.Create(htmlPath)) { source.CopyTo(target); }
            }

            string chrome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Google\\Chrome\\Application\\chrome.exe");
            string edge = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Microsoft\\Edge\\Application\\msedge.exe");
            // The Chrome path wins over the Edge path, and only these two fixed locations are
            // checked. With neither present, browser is null and the shortcuts point straight at
            // the HTML file, leaving it to its default handler.
            string browser = File.Exists(chrome) ? chrome : File.Exists(edge) ? edge : null;
            // AbsoluteUri gives a percent-encoded file URI, so a space in the path becomes %20
            // inside the --app argument.
            string pageUrl = new Uri(htmlPath).AbsoluteUri;
            Type shellType = Type.GetTypeFromProgID("WScript.Shell");
            if (shellType == null) throw new Exception("Windows shortcuts service is not available.");
            // The shell object is late-bound through dynamic, so its members are resolved only at
            // run time.
            dynamic shell = Activator.CreateInstance(shellType);

            foreach (string shortcutPath in new[] {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Bravevia Desktop.lnk"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "Bravevia Desktop.lnk")
            })
            {
                dynamic link = shell.CreateShortcut(shortcutPath);
                link.TargetPath = browser ?? htmlPath;
                link.WorkingDirectory = installDir;
                link.Description = "Bravevia: local employee-table editor";
                if (browser != null)
                {
                    // The URL is wrapped in double quotes so the browser receives it as one
                    // argument.
                    link.Arguments = "--app=" + '"' + pageUrl + '"';
                    // The ",0" suffix selects the first icon stored in the browser executable.
                    link.IconLocation = browser + ",0";
                }
                // CreateShortcut only builds the object in memory, and the .lnk file is written
                // here.
                link.Save();
            }

            string uninstallCommand = Path.Combine(installDir, "uninstall.cmd");
            // The script removes only the shortcuts, the registry entry and the page. The folder
            // and the script itself stay. The desktop shortcut is deleted where it was made, which may
            // be a redirected folder; cmd reads the script in the OEM code page.
            File.WriteAllText(uninstallCommand,
                "@echo off\r\n" +
                "del /f /q \"" + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Bravevia Desktop.lnk").Replace(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "%USERPROFILE%") + "\" 2>nul\r\n" +
                "del /f /q \"%APPDATA%\\Microsoft\\Windows\\Start Menu\\Programs\\Bravevia Desktop.lnk\" 2>nul\r\n" +
                "reg delete \"HKCU\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\BraveviaDesktop\" /f >nul 2>nul\r\n" +
                "del /f /q \"%LOCALAPPDATA%\\BraveviaDesktop\\desktop.html\" 2>nul\r\n" +
                "echo Bravevia Desktop removed. Existing browser drafts were not deleted.\r\n",
                System.Text.Encoding.GetEncoding(System.Globalization.CultureInfo.CurrentCulture.TextInfo.OEMCodePage));

            // CreateSubKey opens the key if it already exists. Under HKCU it needs no
            // administrator rights.
            using (RegistryKey uninstallKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\BraveviaDesktop"))
            {
                if (uninstallKey != null)
                {
                    uninstallKey.SetValue("DisplayName", "Bravevia Desktop - Table Editor");
                    uninstallKey.SetValue("DisplayVersion", "1.0.0");
                    uninstallKey.SetValue("Publisher", "Bravevia");
                    uninstallKey.SetValue("InstallLocation", installDir);
                    // Both the cmd path from ComSpec and the script path are quoted, so spaces in
                    // either do not split the command.
                    uninstallKey.SetValue("UninstallString", "\"" + Environment.GetEnvironmentVariable("ComSpec") + "\" /c \"" + uninstallCommand + "\"");
                    // NoModify and NoRepair set to 1 leave only the remove action for this entry
                    // in the uninstall list.
                    uninstallKey.SetValue("NoModify", 1, RegistryValueKind.DWord);
                    uninstallKey.SetValue("NoRepair", 1, RegistryValueKind.DWord);
                }
            }

            if (!silentMode)
            {
                MessageBox.Show("Редактор таблиц «Tornelin» установлен.\n\nЯрлык создан на рабочем столе. Для работы с общей базой данных откройте Mini App через Telegram и импортируйте CSV.",
                    "Tornelin — установка завершена", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            return 0;
        }
        catch (Exception ex)
        {
            // In silent mode a failure is reported only through the exit code.
            if (!silentMode) MessageBox.Show("Не удалось установить приложение:\n" + ex.Message, "Tornelin", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
    }
}
