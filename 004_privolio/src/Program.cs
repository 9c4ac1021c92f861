/*
 * Entry point of the updater. It turns on file logging when a log file is present, then runs an
 * external supd.exe from the startup folder and waits for it. Next it parses the command line and
 * either checks for updates with a tray icon (User rights, the default) or opens the admin window.
 * The exit code is 0 when done, -1 for an exception during the check or admin window, -2 when the
 * external updater could not be run, and -3 when there are no arguments. The external updater runs
 * before the argument check, so it also runs with none.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using privolio.Properties;
using System.Reflection;
using System.Runtime.InteropServices;
using privolio.UpdateSystem;
using privolio.UpdateSystem.Forms;

namespace privolio
{
    public class Program
    {
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string className, string windowName);
        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr handle, int visible);

        private const string FileLog = "update.log";

        /// <summary>
        /// Reads the GuidAttribute declared on the assembly itself, not inherited ones. With none
        /// present it returns an empty string, which Main then passes on as -guid=.
        /// </summary>
        public static string AssemblyGuidString(Assembly assembly)
        {
            object[] attributes = assembly.GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute), false);
            if (attributes.Length > 0)
            {
                return ((System.Runtime.InteropServices.GuidAttribute)attributes[0]).Value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Looks up a top-level window by its exact title; when none matches, nothing happens.
        /// </summary>
        public static void setConsoleWindowVisibility(bool visible, string title)
        {
            IntPtr hWnd = FindWindow(null, title);
            if (hWnd != IntPtr.Zero)
            {
                if (visible) ShowWindow(hWnd, 1); //1 = SW_SHOWNORMAL           
                else ShowWindow(hWnd, 0); //0 = SW_HIDE               
            }
        }

        [STAThread]
        public static int Main(string[] args)
        {
            // Logging happens only when update.log already exists next to the executable;
            // otherwise Logger stays null and every Log call is dropped.
            string fileLogPath = Application.StartupPath + "\\" + FileLog;
            if (File.Exists(fileLogPath))
            {
                ProgramSettings.Current.Logger = new PlainLogger(fileLogPath);
            }
            ProgramSettings.Current.Log("Input args: " + string.Join(" ",args)); 

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
           
            try
            {                      
                string updater = Path.Combine(Application.StartupPath, "supd.exe");
                if (File.Exists(updater))
                {

                    string guidString = AssemblyGuidString(Assembly.GetExecutingAssembly());
                    string currProcess = Process.GetCurrentProcess().ProcessName;

                    // The arguments take the form -guid=<assembly guid> -ver=<assembly version>
                    // -path=<startup folder>\ -process=<current process name>, the same -key=value
                    // form ArgsParser reads.
                    string updaterArgs = String.Format("-guid={0} -ver={1} -path={2} -process={3}", guidString, Assembly.GetExecutingAssembly().GetName().Version, Application.StartupPath + "\\", currProcess);
                    ProcessStartInfo startInfo = new ProcessStartInfo(updater, updaterArgs);
                    Process updaterProcess = Process.Start(startInfo);
                    // Blocks until the external updater exits; its exit code is not read.
                    updaterProcess.WaitForExit();
                }              
            }
            catch (Exception ex)
            { 
                //updater failed to start
                ProgramSettings.Current.Log(LogStatus.Error, ex.Message + " -> " + ex.StackTrace);
                return -2;
            }

            if (args.Length == 0)
            {
                ProgramSettings.Current.Log(LogStatus.Warning, "Exit without parametrs");
                return -3;
            }

            
            ArgsParser ap = new ArgsParser();
            ap.ParseArgs(args);
            try
            {
                if (ap.Rights == ArgsParser.UserRights.User)
                {
                    ProgramSettings.Current.Log("Check application: " + ap.Guid); 

                    UpdateMenager um = new UpdateMenager();
                    um.CheckApplication(ap);


                    // A message loop is kept only when the check found packages, so the tray icon
                    // can drive the download. When nothing was found, CheckApplication has already
                    // run and left its own loop.
                    if (um.WaitForResponse)
                    {
                        
                        Application.Run();
                    }
                }
                else
                {
                    ProgramSettings.Current.Log("Run application in Admin mode"); 

                    AdminUpdateMenager aum = new AdminUpdateMenager(ap);                   
                    Application.Run(aum);
                    
                }
            }
            catch (Exception ex)
            {
                ProgramSettings.Current.Log(LogStatus.Error, ex.Message + " -> " + ex.StackTrace);          
                return -1;                
            }

            return 0;                   
        }        
    }
}
