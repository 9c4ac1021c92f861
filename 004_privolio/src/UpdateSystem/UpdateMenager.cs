/*
 * Drives the user-mode update. It asks the update server for newer versions and reports the result
 * in a tray balloon. On request it downloads the packages, checks their MD5 sums, deals with the
 * running target processes and unzips each package into the target folder. CheckApplication fills
 * asu. A menu or balloon click starts a thread that opens the progress window on yet another
 * thread and downloads package 0; each completed download starts the next, sharing
 * currentUpdateDownload and allDownloadBytes. After the last one, DownloadAllPackageComplete leads
 * to InstallPackages, and Close, marshalled to the constructing thread, ends the program.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Xml;
using System.Threading;
using System.IO;
using System.Diagnostics;
using privolio.Properties;
using Ionic.Zip;
using System.Security.Cryptography;
using System.Drawing;

namespace privolio.UpdateSystem
{
    public enum LogStatus
    {
        Note,
        Error,
        Warning
    }

    public class UpdateMenager
    {
        /// <summary>
        /// Read once when the type is initialised. The UPDATE_SERVER environment variable, when
        /// set, replaces the built-in server address; both the query and the package downloads use
        /// it.
        /// </summary>
        public static string GlobalLink = Environment.GetEnvironmentVariable("UPDATE_SERVER") ?? "https://seltetor.example/Updates";
        public static string PathToUpdate { get { return GlobalLink + "/index.php?guid={0}&ver={1}&limit={2}"; } }

        public int Limit { get; set; }

        private ApplicationSoftwareUpdate asu = null;
        private NotifyIcon ni = null;
        private ContextMenu contextMenu;
        /// <summary>
        /// Download root under the user's Documents folder. Each package is saved in
        /// &lt;root&gt;\&lt;guid&gt;\&lt;version&gt;\, where InstallPackages later reads it.
        /// </summary>
        private readonly string DOWNLOAD_TARGET_PATH = string.Format("{0}\\Jalmerix Update Application", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
        private Thread downloadThread;
        private ArgsParser parentArgs = null;
        /// <summary>
        /// Set when downloading starts, so a later balloon click no longer offers the download.
        /// </summary>
        private bool downloadProgressed = false;
        private Thread statusWindow;
        private UpdateProgressForm upf;
        /// <summary>
        /// Index into asu.Packages of the download in progress, shared by both WebClient handlers;
        /// it is -1 until the first download starts.
        /// </summary>
        private int currentUpdateDownload = -1;
        /// <summary>
        /// Declared sizes of the packages already finished; overall progress starts from this while
        /// the next package downloads.
        /// </summary>
        private int allDownloadBytes = 0;
        // pod Mono ikona w zasobniku należy do wątku, który ją utworzył; ukrycie jej z innego wątku zawiesza program
        private readonly Control uiThread = new Control();

        /// <summary>
        /// Builds the tray icon and its menu: download and install, a separator, then close. The
        /// icon stays hidden until CheckApplication shows it.
        /// </summary>
        public UpdateMenager()
        {
            Limit = 2;
            contextMenu = new ContextMenu();
            ni = new NotifyIcon();

            ni.Icon = Resources._1283339962_update_manager;
            ni.ContextMenu = contextMenu;

            contextMenu.MenuItems.Add("Ściągnij i zainstaluj", DownloadUpdates);
            contextMenu.MenuItems.Add("-");
            contextMenu.MenuItems.Add("Zamknij", CloseApplication);
            // Creates the handle on the constructing thread. Without a handle, InvokeRequired
            // returns false and Close could not marshal back to this thread.
            uiThread.CreateControl();
        }

        public bool WaitForResponse
        {
            get
            {
                return asu != null && asu.UpdateDefined;
            }
        }

        /// <summary>
        /// Queries the server for args.Guid and args.Version and parses the XML reply into asu; any
        /// exception is logged and not rethrown. When the reply lists no packages, this method runs
        /// its own message loop until the timer thread's Close ends it. It therefore returns only
        /// once the program's work is over.
        /// </summary>
        public void CheckApplication(ArgsParser args)
        {
            this.parentArgs = args;

            HttpWebRequest request  = null;
            WebResponse response = null;
            try
            {

                request = (HttpWebRequest)WebRequest.Create(string.Format(PathToUpdate,args.Guid,args.Version,Limit)); 
                response = request.GetResponse();

               
                Stream streamDownload = response.GetResponseStream();
                XmlDocument document = new XmlDocument();
                
                // A null stream leaves asu null, so WaitForResponse stays false and Main exits.
                if (streamDownload == null)
                {
                    return;
                }
                document.Load(streamDownload);

                asu = new ApplicationSoftwareUpdate(args.Guid);
                asu.GetApplicationUpdates(document);

                if (asu.UpdateDefined)
                {
                    // Packages[0] is the first version in the server's order, and the balloon
                    // reports it as the available version.
                    ProgramSettings.Current.Log("Znaleziono nowe aktualizacje: " + asu.Packages[0].Version);

                    //inform user about new updates
                    ni.Visible = true;
                    // Clicking the balloon offers the download only while none has started; the
                    // menu item calls DownloadUpdates directly.
                    ni.BalloonTipClicked += (s, ex) =>
                    {
                        if (!downloadProgressed)
                        {
                            if (MessageBox.Show("Czy chcesz ściągnąć i zainstalować dostępne wersje?", "Aktualizacje", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                            {
                                DownloadUpdates(s, ex);
                            }
                        }
                    };
                    string text = string.Format("Znaleziono nowe aktualizacje do oprogramowania {3}{0}Twoja aktualna wersja: {1}{0}Wersja dostępna na serwerze: {2}", Environment.NewLine, args.Version, asu.Packages[0].Version, asu.Name);
                    ni.ShowBalloonTip(2000, "Nowe aktualizacje", text, ToolTipIcon.Info);

                    
                }
                else
                {
                    //there is no update
                    string text = string.Format("Masz aktualną wersję oprogramowania {0} {1}", asu.Name, args.Version);
                    ni.Visible = true;
                    ni.ShowBalloonTip(2000, "Nowe aktualizacje", text, ToolTipIcon.Info);  
                    
                    // After three seconds this thread calls Close. Close re-queues itself on the
                    // constructing thread, which is running the loop below.
                    Thread tr = new Thread(new ThreadStart(delegate()
                    {
                        Thread.Sleep(3000);
                        Close();
                    }));
                    tr.Start();
                    // pod Mono dymek pokazuje się i Close kończy program tylko przy działającej pętli komunikatów
                    Application.Run();
                }

            }
            catch (Exception ex)
            {
                ProgramSettings.Current.Log(LogStatus.Error, ex.Message);             
            }
            finally
            {
                // Runs on success and failure alike, releasing the connection after the document
                // was read or the request failed.
                if (request != null)
                {
                    request.Abort();
                }
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Hashes the file with MD5 and returns 32 uppercase hex digits, two per byte (0x0A becomes
        /// 0A). The caller compares the result case-insensitively with the server's checksum.
        /// </summary>
        public string getFilesMD5Hash(string file)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

            FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read, 8192);
            md5.ComputeHash(fs);
            fs.Close();

            byte[] hash = md5.Hash;
            StringBuilder strBuilder = new StringBuilder();
           
            foreach (byte b in hash)
            {
                strBuilder.Append(string.Format("{0:X2}", b));
            }

            return strBuilder.ToString();
        }

        /// <summary>
        /// When called from another thread, it queues itself on the thread that built uiThread and
        /// returns. There it hides and disposes the tray icon and menu, then calls Application.Exit
        /// to end the message loop.
        /// </summary>
        private void Close()
        {
            if (uiThread.InvokeRequired)
            {
                uiThread.BeginInvoke(new Action(Close));
                return;
            }
            ni.Visible = false;
            ni.Dispose();
            contextMenu.Dispose();
            Application.Exit();
        }

        private void CloseApplication(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs on the statusWindow thread, so upf is set only once that thread gets going; every
        /// other use checks upf for null first.
        /// </summary>
        private void CreateProgressWindow()
        { 
            upf = new UpdateProgressForm();
            Application.Run(upf);
        }

        /// <summary>
        /// Number of target processes still being waited for. Exited handlers decrement it under a
        /// lock, and the one that brings it to 0 starts InstallPackages.
        /// </summary>
        public int ProcessActivate { get; set; }

        /// <summary>
        /// Runs after the last download completes. The declared sizes are summed and shown in
        /// megabytes; for example, 3145728 bytes shows as 3 Mb. The InstallQuestion dialog is told
        /// whether processes named parentArgs.ProcessName are running, and its choice decides how
        /// installation starts. A result other than the three handled here does nothing further.
        /// </summary>
        private void DownloadAllPackageComplete()
        {
            ProgramSettings.Current.Log(String.Format("Zakończono ściąganie pakietów"));
            int size = 0;
            asu.Packages.ForEach(delegate (ApplicationSoftwarePackage asi) { size += asi.Size;  });
           

            double megabytes = size / 1024.0 / 1024.0;

            ni.Visible = true;
            ni.ShowBalloonTip(2000, "Nowe aktualizacje", String.Format("Zostało ściągnięte {0} Mb danych w {1} pakietach", Math.Round(megabytes, 2), asu.Packages.Count), ToolTipIcon.Info);
            Process[] runningProcesses = Process.GetProcessesByName(parentArgs.ProcessName);
            ProcessActivate = runningProcesses.Length;

           
            InstallQuestion iq = new InstallQuestion(asu.Name);
            iq.ProcessAvaible = runningProcesses.Length > 0;
            iq.ShowDialog();

            switch (iq.Result)
            {
                case InstallQuestion.ResultCheck.Cancel:
                    ProgramSettings.Current.Log("Zakończenie programu przez użytkownika");
                    Close();
                    break;
                case InstallQuestion.ResultCheck.WaitForEnd:

                    List<Process> procList = new List<Process>();
                    procList.AddRange(runningProcesses);
                    // Walks backwards so that removing an exited process does not shift the items
                    // still to be checked.
                    for (int i = procList.Count - 1; i >= 0; i--)
                    {
                        if (procList[i].HasExited)
                            procList.Remove(procList[i]);
                    }
                    ProcessActivate = procList.Count;

                    ProgramSettings.Current.Log(String.Format("Program ma oczekiwać na zakończenie procesu \"{0}\"", parentArgs.ProcessName));
                    if (procList.Count > 0)
                    {
                        foreach (Process prc in procList)
                        {
                            // Exited is raised only when EnableRaisingEvents is set.
                            prc.EnableRaisingEvents = true;
                            prc.Exited += (sender, e) =>
                            {
                                // Handlers may run on different threads. The lock keeps the
                                // decrement and the test together, so InstallPackages starts when
                                // the count reaches zero.
                                lock (procList)
                                {
                                    ProcessActivate -= 1;
                                    ProgramSettings.Current.Log(String.Format("Proces \"{0}\" został zakonczony. Oczekiwaie na zakonczenie procesu - {1}", parentArgs.ProcessName, ProcessActivate));
                                    if (ProcessActivate <= 0)
                                        InstallPackages();
                                }
                            };
                        }
                    }
                    else
                    {
                        InstallPackages();
                    }

                    break;
                case InstallQuestion.ResultCheck.CloseProcess:

                    ProgramSettings.Current.Log("Siłowe zamykanie procesu");
                    //zabicie procesów
                    foreach (Process prc in runningProcesses)
                    {
                        if (!prc.HasExited)
                        {
                            prc.Kill();
                        }
                    }

                    InstallPackages();

                    break;
            }
            
        }

        private void DownloadUpdate(int place)
        {
            if (asu.Packages.Count <= place)
                return;

            currentUpdateDownload = place;
            WebClient wc = new WebClient();
            wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(wc_DownloadProgressChanged);
            wc.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(wc_DownloadFileCompleted);
           
            string fileName = new FileInfo(asu.Packages[place].Path).Name;

            string packageFolder = string.Format("{0}\\{1}\\{2}\\", DOWNLOAD_TARGET_PATH, asu.Guid, asu.Packages[place].Version);

            try
            { 
                // A failure to create the folder is only logged; the download is still attempted.
                if (!Directory.Exists(packageFolder))
                {
                    Directory.CreateDirectory(packageFolder);
                }
            }
            catch (Exception ex)
            {
                ProgramSettings.Current.Log(LogStatus.Error, ex.Message);             
            }

            string packageFilePath = string.Format("{0}\\{1}", packageFolder, fileName);
            if (File.Exists(packageFilePath))
            {
                File.Delete(packageFilePath);
            }
           
            wc.DownloadFileAsync(new Uri(UpdateMenager.GlobalLink +"/"+ asu.Packages[place].Path), packageFilePath, packageFilePath);
           
        }

        /// <summary>
        /// Tray menu and balloon handler. It resets the byte counter and moves the work off the UI
        /// thread onto downloadThread.
        /// </summary>
        private void DownloadUpdates(object sender, EventArgs e)
        {
            //begin download
            allDownloadBytes = 0;

            ni.ShowBalloonTip(2000, "Ściąganie aktualizacji oprogramowania", "Rozpoczynam ściąganie aktualizacji oprogramowania...", ToolTipIcon.Info);
            downloadThread = new Thread(DownloadUpdates);
            downloadThread.Start();
        }

        /// <summary>
        /// Opens the progress window on its own thread, then starts package 0;
        /// wc_DownloadFileCompleted chains the remaining packages.
        /// </summary>
        private void DownloadUpdates()
        {
            downloadProgressed = true;
            statusWindow = new Thread(CreateProgressWindow);
            // pod Mono Application.Exit w Close nie kończy pętli okna postępu, więc jego wątek nie może trzymać programu
            statusWindow.IsBackground = true;
            statusWindow.Start();
            DownloadUpdate(0);
        }

        /// <summary>
        /// Kills every running process named parentArgs.ProcessName and waits a second. Then, for
        /// each package in list order, it extracts
        /// &lt;root&gt;\&lt;guid&gt;\&lt;version&gt;\package.zip into parentArgs.Path, overwriting
        /// files. Only a file named package.zip is found, so a package saved under another name, or
        /// deleted after a checksum mismatch, counts as missing. A missing package or a failed
        /// entry turns the final balloon into an error; Close runs at the end in every case.
        /// </summary>
        private void InstallPackages()
        {
            ProgramSettings.Current.Log("Instalacja pakietów");
            try
            {
                ProgramSettings.Current.Log("Zamknięcie procesów");
                Process[] procList = Process.GetProcessesByName(parentArgs.ProcessName);
                foreach (Process prc in procList)
                {
                    prc.Kill();
                }

                //close application
                Thread.Sleep(1000);


          

                if (upf != null)
                {                    
                    upf.SetImage(Resources.adept_installer);
                    upf.SetSmallStep(0);
                    upf.SetSmallLabel("Instalacja pakietu ... ");
                    upf.SetBigLabel("Przebieg instalacji...");
                    upf.SetBigStep(0);
                }

                int no = 0;
                bool installed = true;
                foreach (var package in asu.Packages)
                {

                    no++;
                    if (upf != null)
                    {
                        // The overall step is the share of packages reached: the second of four
                        // gives 2 / 4 * 100 = 50.
                        float progressStatus = (float)no / asu.Packages.Count * 100f;
                        upf.SetBigStep((int)progressStatus);
                        upf.SetSmallLabel(String.Format("Instalacja pakietu {0} ", package.Version));
                    }

                    ProgramSettings.Current.Log("Instalacja pakietu " + package.Version);
                   
                    // parentArgs.Guid is the value asu.Guid was built from, so this matches the
                    // folder DownloadUpdate wrote to.
                    string path = DOWNLOAD_TARGET_PATH + "\\" + parentArgs.Guid + "\\" + package.Version + "\\package.zip";
                    string tempExtract = DOWNLOAD_TARGET_PATH + "\\" + parentArgs.Guid + "\\" + package.Version + "\\TEMP\\";
                    if (!Directory.Exists(tempExtract))
                    {
                        Directory.CreateDirectory(tempExtract);
                    }

                    if (File.Exists(path))
                    {

                        using (ZipFile zip = new ZipFile(path))
                        {
                            if (upf != null)
                            {
                                upf.SetSmallStep(0);
                            }

                            int countExtractZip = 0;
                            foreach (ZipEntry entry in zip)
                            {
                                // A failing entry is logged and skipped, and the remaining entries
                                // are still extracted.
                                try
                                {
                                    countExtractZip++;

                            
                                    if (upf != null)
                                    {
                                        // Entry progress: the 3rd of 12 entries gives 3 / 12 * 100
                                        // = 25.
                                        float entryProgress = (float)countExtractZip / zip.Entries.Count * 100f;
                                        upf.SetSmallStep((int)entryProgress);
                                    }

                                    entry.Extract(parentArgs.Path, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                                    ProgramSettings.Current.Log(String.Format("Kopiowanie pakietu {0} => {1}", entry.FileName, parentArgs.Path));

                                }
                                catch (Exception ex)
                                {
                                    installed = false;
                                    ProgramSettings.Current.Log(LogStatus.Error,String.Format("Błąd kopiowania pakietu {0} => {1} (Error {2}, StackTrace: {3}", entry.FileName, parentArgs.Path, ex.Message, ex.StackTrace));
                                }
                            }
                        }
                    }
                    else
                    {
                        installed = false;
                        ProgramSettings.Current.Log(LogStatus.Warning, String.Format("Nie mogę znaleźć pakietu {0}", path));
                    }
                
                }

                if (installed)
                    ni.ShowBalloonTip(3000, "Aktualizacje zainstalowane", "Aktualizacje zostały poprawnie zainstalowane", ToolTipIcon.Info);
                else
                    ni.ShowBalloonTip(3000, "Błąd instalacji", "Nie wszystkie aktualizacje zostały zainstalowane", ToolTipIcon.Error);
                // Gives the balloon time to show before Close disposes the icon.
                Thread.Sleep(3000);

                if (upf != null)
                {
                    upf.CloseWindow();
                }
            }
            catch (Exception ex)
            {
                ProgramSettings.Current.Log(LogStatus.Error, ex.Message + ex.StackTrace);               
            }

            Close();
        }

        /// <summary>
        /// Runs when a package download ends, whether or not it succeeded. The file is hashed only
        /// when there is no error; otherwise the hash stays empty and cannot match. A missing
        /// checksum or a mismatch deletes the file. In every case the declared size is added to the
        /// finished bytes. The handler then starts the next package, or calls
        /// DownloadAllPackageComplete after the last one.
        /// </summary>
        void wc_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            string pathFile = e.UserState as string;
            string hashFile = string.Empty;
            if (e.Error != null)
            {
                ProgramSettings.Current.Log(LogStatus.Error, e.Error.Message);
            }
            else
            {
                hashFile = getFilesMD5Hash(pathFile);
            }

            string hashPacket = asu.Packages[currentUpdateDownload].Checksum;

            ProgramSettings.Current.Log(String.Format("Ściagnięto pakiet {0}, Rozmiar {1}, status md5 {2}", asu.Packages[currentUpdateDownload].Version, asu.Packages[currentUpdateDownload].Size, hashFile.Equals(hashPacket, StringComparison.OrdinalIgnoreCase)));

            if (hashPacket == null || !hashFile.Equals(hashPacket, StringComparison.OrdinalIgnoreCase))
            {
                ProgramSettings.Current.Log(LogStatus.Error, String.Format("Niezgodna suma md5 pakietu {0}, pakiet nie zostanie zainstalowany", asu.Packages[currentUpdateDownload].Version));
                try
                {
                    if (File.Exists(pathFile))
                    {
                        File.Delete(pathFile);
                    }
                }
                catch (Exception ex)
                {
                    ProgramSettings.Current.Log(LogStatus.Error, ex.Message);
                }
            }
            
            allDownloadBytes += asu.Packages[currentUpdateDownload].Size;

            //Wywołanie dla następnego pakietu
            int targetPackage = currentUpdateDownload + 1;

            //Wszytskie pliki zostały pobrane
            if (asu.Packages.Count <= targetPackage)
            {
                DownloadAllPackageComplete();
                return;
            }

            DownloadUpdate(targetPackage);
        }

        /// <summary>
        /// Overall progress sets the finished packages' declared sizes plus the bytes received for
        /// the current one against the sum of all declared sizes. For sizes 1000 and 3000, with the
        /// first finished and 1500 bytes of the second received, it gives 2500 / 4000 * 100 = 62.5.
        /// </summary>
        void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (upf == null)
                return;

            int size = 0;
            asu.Packages.ForEach(delegate(ApplicationSoftwarePackage asi) { size += asi.Size; });

            float receivedBytes = allDownloadBytes + e.BytesReceived;
            float fullProgressStatus = receivedBytes / size * 100;

            upf.SetBigStep((int)fullProgressStatus);
            upf.SetSmallStep(e.ProgressPercentage);

            // A new NumberFormatInfo is culture-independent; with two decimals, the N format turns
            // 62.5 into 62.50.
            var numberInfo = new System.Globalization.NumberFormatInfo();
            numberInfo.NumberDecimalDigits = 2;


            upf.SetBigLabel(String.Format("Całkowity postęp ściągania {0}%", Math.Round(fullProgressStatus, 2).ToString("N",numberInfo)));
            upf.SetSmallLabel(String.Format("Postęp dla pakietu {0} ({1}%)", asu.Packages[currentUpdateDownload].Version, e.ProgressPercentage));
        }
    }
}
