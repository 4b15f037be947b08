/*
 * Finds a .bin file named after a serial number on an HTTP server, downloads it, checks it with
 * ValidateBin.exe and installs it as native.bin in a folder under CommonApplicationData. The
 * constructor either works silently with a given serial, trying two server folders, or shows an
 * input box whose button tries two other folders. DownloadFile performs each install: it backs up
 * the target folder, copies the file in, in RMA mode also copies it onto a hidden partition
 * mounted through diskpart scripts, and deletes CT.dat. Fields carry the current URL, the drive
 * letter and the restart flag between these steps.
 */
using System;
using System.Net;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Management;
using System.Net.NetworkInformation;
using General;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using System.Security.Cryptography;

namespace GalleLix
{
    /// <summary>
    /// Interaction logic for Window_TrueColorRMA.xaml
    /// </summary>
    public partial class Window_TrueColorRMA : Window
    {
        /// <summary>
        /// Both Download_FilePath and bool_NeedRestart are fields, so DownloadFile reads the URL
        /// set just before each call and reports success back to its caller.
        /// </summary>
        HttpDownloadFile fileDownload = new HttpDownloadFile();
        public bool bool_NeedRestart = false;
        /// <summary>
        /// Ends in a backslash, so DownloadFile can both append file names to it and strip it off
        /// full paths with Replace.
        /// </summary>
        string targetPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Portrait Displays\\TrueColor\\";
        string str_Http = "http://download.vendor.example/software/nb/";
        string Download_FilePath = "";
        string cmdFilePath_list_vol = Path.Combine(Path.GetTempPath(), "cmd_list_vol.txt");
        string cmdFilePath_assign = Path.Combine(Path.GetTempPath(), "cmd_assign.txt");
        string cmdFilePath_remove = Path.Combine(Path.GetTempPath(), "cmd_remove.txt");
        string assignletter = "W";
        /// <summary>
        /// Holds -1 until RunCommand finds a diskpart volume labelled BIOS_RVY.
        /// </summary>
        int int_bios_rvy = -1;
        bool IS_RMA = false;

        public Window_TrueColorRMA(bool bool_ISRMA, string ProductSerialNumber)
        {
            IS_RMA = bool_ISRMA;
            // The silent path runs only when not in RMA mode and a serial is given. RMA mode, or
            // an empty serial, falls through to the input window.
            if ((!bool_ISRMA) && (ProductSerialNumber != ""))
            {
                this.WindowStyle = System.Windows.WindowStyle.None;
                // Collapsing and hiding the window keeps the silent download from showing
                // anything. InitializeComponent is never called on this path.
                this.Top = this.Left = this.Width = this.Height = 0;
                this.Hide();
                Helpers.Log("Not RMA start.");
                Download_FilePath = str_Http + "BACKUP/OLDBACKUP/" + ProductSerialNumber + ".bin";
                // The folders are tried in order, and the first hit ends the constructor. For
                // example, if OLDBACKUP/<serial>.bin answers, the model folder is never queried.
                if (CheckToFile(Download_FilePath))
                {
                    DownloadFile();
                    this.Close();
                    return;
                }

                // GetModelName returns four characters of the BIOS caption, or a fallback value
                // when that fails, and this picks the model subfolder.
                Download_FilePath = str_Http + "TAIPEI/" + GetModelName() + "/" + ProductSerialNumber + ".bin";
                if (CheckToFile(Download_FilePath))
                {
                    DownloadFile();
                    this.Close();
                }
            }
            else
            {
                InitializeComponent();
                this.WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
                this.Height = 200;
                this.Width = 300;
                SizeChange();
                Helpers.Log("RMA input start.");
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if ((!string.IsNullOrEmpty(this.txt_input.Text)) && (!string.IsNullOrWhiteSpace(this.txt_input.Text)))
            {
                // Clears the restart flag so that the message below reflects only this click. It
                // also disables the inputs while the blocking downloads run.
                bool_NeedRestart = this.txt_input.IsEnabled = this.btn_Update.IsEnabled = false;
                Download_FilePath = str_Http + "IQA/pass/" + this.txt_input.Text + ".bin";
                // Both folders are tried. If both files exist, both are installed, and the TUNE
                // file, copied last, is the one left as native.bin.
                if (CheckToFile(Download_FilePath))
                {
                    DownloadFile();
                }

                Download_FilePath = str_Http + "IQA/TUNE/" + this.txt_input.Text + ".bin";
                if (CheckToFile(Download_FilePath))
                {
                    DownloadFile();
                }

                if(bool_NeedRestart) { MessageBox.Show(@"Find " + this.txt_input.Text + ".bin, update finish !"); }
                else { MessageBox.Show(@"Can not find " + this.txt_input.Text + ".bin."); }
                this.txt_input.IsEnabled = this.btn_Update.IsEnabled = true;
            }
        }

        private void DownloadFile()
        {
            try
            {
                string StartUpPath = System.Windows.Forms.Application.StartupPath + "\\";
                // The file always lands as native.bin next to the executable, whatever its name on
                // the server. It is deleted again once validation is done, whatever its outcome.
                if (fileDownload.DownloadToFile(Download_FilePath, StartUpPath + "native.bin"))
                {
                    if ((File.Exists(StartUpPath + "ValidateBin.exe")) && (File.Exists(StartUpPath + "native.bin")))
                    {
                        string result = CommandOutput("\""+ StartUpPath + "ValidateBin.exe\" \"" + StartUpPath + "native.bin\"");

                        // CommandOutput returns the whole cmd session text, so the validator's
                        // verdict is found by substring. If the process fails to start, the
                        // exception message is returned instead and this check fails.
                        if (result.Contains("The file is valid."))
                        {
                            if (!Directory.Exists(StartUpPath + "TrueColor")) { Directory.CreateDirectory(StartUpPath + "TrueColor"); }
                            // Copies only the top-level files into StartUp\TrueColor, overwriting
                            // earlier backups. Stripping targetPath leaves the bare file name.
                            foreach (string str in Directory.GetFiles(this.targetPath))
                            { File.Copy(str, StartUpPath + "TrueColor\\" + str.Replace(this.targetPath, ""), true); }

                            Helpers.Log("Copy native.bin file to local.");
                            File.Copy(StartUpPath + "native.bin", this.targetPath + "native.bin", true);

                            if (IS_RMA)
                            {
                                // Advances assignletter past drive letters already in use, so
                                // diskpart does not collide with an existing drive.
                                GetAssignletterDirectory();

                                File.WriteAllText(cmdFilePath_list_vol, @"list vol", Encoding.ASCII);
                                // The pipe through find keeps diskpart's output down to the
                                // BIOS_RVY line. RunCommand then pulls the volume number from it.
                                int_bios_rvy = RunCommand(@"diskpart /s """ + cmdFilePath_list_vol + @""" | find ""BIOS_RVY""", true);
                                if (int_bios_rvy != -1)
                                {
                                    Helpers.Log("Open hidden partition.");
                                    try
                                    {
                                        // diskpart /s reads one command per line, hence the CRLF
                                        // between the select and assign commands.
                                        File.WriteAllText(cmdFilePath_assign, "select volume " + int_bios_rvy + "\r\n" + "assign letter=" + assignletter, Encoding.ASCII);
                                        RunCommand(@"diskpart /s """ + cmdFilePath_assign + @"""", false);

                                        // The subfolder is named after the first monitor's
                                        // hardware ID, without its MONITOR\ prefix.
                                        string recoveryPath = assignletter + @":\RecoveryImage\TrueColor\" + GetPnpDevices();

                                        if (Directory.Exists(recoveryPath))
                                        {
                                            Helpers.Log("Copy native.bin file to hidden partition.");
                                            File.Copy(StartUpPath + "native.bin", recoveryPath + "\\native.bin", true);
                                        }
                                        else
                                        {
                                            Helpers.Log("Can not find " + recoveryPath);
                                        }
                                    }
                                    catch (Exception ex) { Helpers.Log("[ERROR] " + ex.ToString()); }

                                    // Runs outside the inner try, so the temporary drive letter is
                                    // removed even when the copy throws.
                                    File.WriteAllText(cmdFilePath_remove, "select volume " + int_bios_rvy + "\r\n" + @"remove", Encoding.ASCII);
                                    RunCommand(@"diskpart /s """ + cmdFilePath_remove + @"""", false);

                                    Helpers.Log("Close hidden partition.");
                                }
                                else
                                {
                                    Helpers.Log("Not find hidden partition.");
                                }

                                if (File.Exists(cmdFilePath_list_vol)) { File.Delete(cmdFilePath_list_vol); }
                                if (File.Exists(cmdFilePath_assign)) { File.Delete(cmdFilePath_assign); }
                                if (File.Exists(cmdFilePath_remove)) { File.Delete(cmdFilePath_remove); }
                            }

                            // Both spellings are checked. On a case-insensitive file system the
                            // first delete already removes the file, and the second check then
                            // finds nothing.
                            string DelFile = this.targetPath + "CT.dat";
                            if (File.Exists(DelFile))
                            {
                                Helpers.Log("Delete CT.dat");
                                File.Delete(DelFile);
                            }

                            DelFile = this.targetPath + "ct.dat";
                            if (File.Exists(DelFile))
                            {
                                Helpers.Log("Delete ct.dat");
                                File.Delete(DelFile);
                            }

                            // Set only after every step above has succeeded. The outer catch
                            // resets it to false, so a failure in a second call hides the success
                            // of the first.
                            bool_NeedRestart = true;
                        }
                        else
                        {
                            Helpers.Log("native.bin fail, error result is :" + result);
                        }
                    }
                    else
                    { Helpers.Log("No found ValidateBin.exe."); }

                    File.Delete(StartUpPath + "native.bin");
                }
                else
                {
                    Helpers.Log("Download native.bin fail...");
                }
            }
            catch (Exception ex)
            {
                bool_NeedRestart = false; 
                Helpers.Log("[ERROR] " + ex.ToString());
            }
        }

        private bool CheckToFile(string HttpfilePath)
        {
            // Any response counts as the file existing. An error status or a timeout throws, and
            // that is reported as false.
            WebRequest webRequest = WebRequest.Create(new Uri(HttpfilePath));
            // The timeout is in milliseconds, so each check waits at most 15 seconds.
            webRequest.Timeout = 15000;
            try
            {
                webRequest.GetResponse().Close();
                return true;
            }
            catch (Exception)
            { return false; }
        }

        private void SizeChange()
        {
            // Scales the 300x200 base size to a 1920x1080 reference and divides by the ratio of
            // Screen pixels to WPF units. For example, with RealWidth 3840 and PrimaryScreenWidth
            // 2560, scale_w is 1.5 and Width = 300*(3840/1920)/1.5 = 400.
            double RealWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            double RealHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            double WindowsWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
            double WindowsHeight = System.Windows.SystemParameters.PrimaryScreenHeight;

            double scale_w = RealWidth / WindowsWidth;
            double scale_h = RealHeight / WindowsHeight;

            this.Width = (300.0 * (RealWidth / 1920.0)) / scale_w;
            this.Height = (200.0 * (RealHeight / 1080.0)) / scale_h;
        }

        private string GetModelName()
        {
            string name = "";
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BIOS");
                // With several BIOS entries, the caption of the last one is kept.
                foreach (ManagementObject mo in searcher.Get())
                {
                    name = Convert.ToString(mo["Caption"]);
                }
                // Takes the four characters after the first, so "ABCDEF" gives "BCDE". If this
                // throws, name keeps the whole caption. If the query throws, name keeps "".
                name = name.Substring(1, 4);
            }
            catch{ }

            return name;
        }

        /// <summary>
        /// Sends the command through cmd's stdin, followed by exit so that cmd ends and ReadToEnd
        /// returns. The output therefore includes cmd's banner and the echoed command lines.
        /// </summary>
        private string CommandOutput(string commandText)
        {
            Process proc = new Process();
            proc.StartInfo.FileName = "cmd.exe";
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.RedirectStandardInput = true;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.RedirectStandardError = true;
            proc.StartInfo.CreateNoWindow = true;

            string strOutput = null;
            try
            {
                proc.Start();
                proc.StandardInput.WriteLine(commandText);
                proc.StandardInput.WriteLine("exit");
                strOutput = proc.StandardOutput.ReadToEnd();

                proc.WaitForExit();
                proc.Close();
            }
            catch (Exception e)
            {
                strOutput = e.Message;
            }

            return strOutput;
        }

        private int RunCommand(string commandText, bool GetResult)
        {
            Process proc = new Process();
            proc.StartInfo.FileName = "cmd.exe";
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.RedirectStandardInput = true;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.RedirectStandardError = true;
            proc.StartInfo.CreateNoWindow = true;

            int int_BIOS_RVY = -1;
            proc.Start();
            proc.StandardInput.WriteLine(commandText);
            proc.StandardInput.WriteLine("exit");
            if (GetResult)
            {
                // Reading here, before WaitForExit, lets cmd finish writing its output before the
                // wait.
                using (StreamReader sr = proc.StandardOutput)
                {
                    string[] lines = sr.ReadToEnd().Split(new string[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);
                    foreach (string str in lines)
                    {
                        // The echoed command line also contains BIOS_RVY, but inside quotes, so
                        // lines with "BIOS_RVY" in quotes are skipped. IndexOf > 0 also passes
                        // over a line that begins with the label.
                        if ((str.IndexOf("BIOS_RVY") > 0) && (str.IndexOf(@"""BIOS_RVY""") < 0))
                        {
                            // Tries each start position in turn. A non-digit yields an empty
                            // string, so Parse throws and the loop moves on. The first digit run
                            // is the volume number: "  Volume 3   BIOS_RVY  NTFS" gives 3.
                            for (int i = 0; i < str.Length; i++)
                            {
                                try
                                {
                                    int_BIOS_RVY = int.Parse(new string(str.Skip(i).TakeWhile(char.IsDigit).ToArray()));
                                    break;
                                }
                                catch { }
                            }
                            // Only the first matching line is parsed. With GetResult false, or no
                            // match, -1 is returned.
                            break;
                        }
                    }
                    sr.Close();
                }
            }
            
            proc.WaitForExit();
            proc.Close();

            return int_BIOS_RVY;
        }

        private void GetAssignletterDirectory()
        {
            if (Directory.Exists(assignletter + ":\\"))
            {
                // Steps through letters recursively until a drive root does not exist. Starting at
                // W, with W: and X: in use, it stops at Y. The field keeps the result, so a later
                // call starts from there.
                assignletter = Convert.ToChar(Convert.ToChar(assignletter) + 1).ToString();
                GetAssignletterDirectory();
            }            
        }

        private string GetPnpDevices()
        {
            ManagementObjectCollection drivers;

            string Hardware_ID = "";

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_PnPSignedDriver"))
            {
                drivers = searcher.Get();
            }

            foreach (var device in drivers)
            {
                // Takes the first signed driver of class MONITOR, in WMI enumeration order. If
                // there is none, the result is "".
                if (((string)device.GetPropertyValue("DeviceClass")) == "MONITOR")
                {
                    // Only the MONITOR\ prefix is removed, so "MONITOR\ABC1234" becomes "ABC1234".
                    Hardware_ID = device.GetPropertyValue("HardWareID").ToString().Replace(@"MONITOR\", "");
                    break;
                }
            }
            drivers.Dispose();

            return Hardware_ID;
        }
    }
}
