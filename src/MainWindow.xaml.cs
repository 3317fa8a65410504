/*
 * Drives a WPF window that uploads the JPEG files of a chosen folder to a server and stores the
 * server's URL and API key. Picking a folder fills filesInFolder. The upload button then runs a
 * background parallel loop that asks the exist endpoint about each file name and uploads the file
 * when the answer is "false", re-encoding files over 1,000,000 bytes through JpegTranWrapper
 * first. Workers report progress through the Dispatcher and read the cancel flag set by the cancel
 * button. The settings handlers save a key and URL only after the server accepts them in a test
 * request.
 */
using System;

namespace ImageUploadApp {
    public partial class MainWindow : System.Windows.Window {

        string MyFolderPath { get; set; }

        /// <summary>
        /// Stays null until a folder is picked, and Button_Click reads null as no folder chosen. An
        /// empty array passes that check; the loop then has nothing to do and Done shows at once,
        /// since 0 equals the maximum of 0.
        /// </summary>
        string[] filesInFolder { get; set; }

        /// <summary>
        /// Written by CancelButton_Click on the UI thread and read by the worker threads after each
        /// file finishes.
        /// </summary>
        bool cancelExecution { get; set; }

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Nothing to upload until a folder is chosen; the buttons stay as they are.
            if (filesInFolder == null)
            {
                folder_txtblock.Text = "Please select a folder.";
                return;
            }

            uploadBtn.Visibility = System.Windows.Visibility.Collapsed;
            cancelBtn.Visibility = System.Windows.Visibility.Visible;
            txtblock_done.Visibility = System.Windows.Visibility.Hidden;
            progress_ring.Visibility = System.Windows.Visibility.Visible;
            progress_ring.IsActive = true;
            // Cleared on every start so a cancel from the previous run does not stop this one at
            // its first file.
            cancelExecution = false;

            // Fixed scratch folder for re-encoded copies; it is created on demand and left in
            // place, and only the copies are deleted.
            string tempFolderName = "C://temp";

            if (System.IO.Directory.Exists(tempFolderName) == false)
            {
                System.IO.Directory.CreateDirectory(tempFolderName);
            }

            // Caps concurrent files at the core count or 4, whichever is lower: 2 cores give 2,
            // and 8 cores give 4.
            System.Threading.Tasks.ParallelOptions parallelOptions = new System.Threading.Tasks.ParallelOptions
            {
                MaxDegreeOfParallelism = Math.Min(Environment.ProcessorCount, 4)
            };

            progressbar_upload.Value = 0;
            // The maximum is the file count, so the bar counts files, not bytes.
            progressbar_upload.Maximum = filesInFolder.Length;

            // Task.Run keeps the blocking Parallel.ForEach off the UI thread, so the window stays
            // responsive and the cancel button can still be clicked.
            System.Threading.Tasks.Task.Run(() => System.Threading.Tasks.Parallel.ForEach(filesInFolder, parallelOptions, (myItem, loopstate) =>
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(myItem);

                System.UriBuilder uriBuilder = new System.UriBuilder(ImageUploadApp.Properties.Settings.Default.url);
                uriBuilder.Path = "/api/imageupload/exist";

                using System.Net.WebClient client = new System.Net.WebClient();
                client.Headers[System.Net.HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                client.Headers.Add("apikey", Properties.Settings.Default.apikey);
                // The server answers in plain text. "false" leads to an upload, and "retry" leads
                // to one more ask after 100 ms. Any other reply skips the file, which is still
                // counted as progress.
                string response = client.UploadString(uriBuilder.Uri.ToString(), "filename=" + System.Net.WebUtility.UrlEncode(fi.Name));

                if (response == "retry")
                {
                    System.Threading.Thread.Sleep(100);
                    // WebClient drops the Content-Type header after each request, so it is set again.
                    client.Headers[System.Net.HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    response = client.UploadString(uriBuilder.Uri.ToString(), "filename=" + System.Net.WebUtility.UrlEncode(fi.Name));
                }

                if (response == "false")
                {
                    string fullName = fi.FullName;

                    // Files over 1,000,000 bytes are re-encoded into the scratch folder under the
                    // same name, and that copy is uploaded. A 2,500,000-byte photo goes up as its
                    // quality-90 copy while the original stays untouched.
                    if (fi.Length > 1000000)
                    {
                        string tempName = System.IO.Path.Combine(tempFolderName, fi.Name);
                        var jtw = new JpegTranWrapper();
                        jtw.Optimize(fullName, tempName);
                        // The finally removes the copy even when the upload throws; the exception
                        // then faults the loop and is shown by the continuation.
                        try
                        {
                            uploadFile(uriBuilder, tempName);
                        }
                        finally
                        {
                            System.IO.File.Delete(tempName);
                        }
                    }
                    else
                    {
                        uploadFile(uriBuilder, fullName);
                    }
                }

                // Invoke blocks the worker until the UI thread has applied the increment, so
                // increments from parallel workers do not race on Value.
                this.progressbar_upload.Dispatcher.Invoke(() => {
                    progressbar_upload.Value++;
                });

                // Stop keeps new iterations from starting, but files already being processed
                // still finish, so a few more uploads may follow a cancel.
                if (cancelExecution == true)
                {
                    loopstate.Stop();
                }
            })).ContinueWith(t => {

                // Runs whether the loop finished, was stopped or faulted, so the buttons and ring
                // are always restored. "Done!" shows only when every file was counted, and a fault
                // shows its error.
                this.txtblock_done.Dispatcher.Invoke(() => {
                    if (progressbar_upload.Value == progressbar_upload.Maximum)
                        txtblock_done.Visibility = System.Windows.Visibility.Visible;

                    if (t.IsFaulted)
                        folder_txtblock.Text = t.Exception.GetBaseException().Message;

                    uploadBtn.Visibility = System.Windows.Visibility.Visible;
                    cancelBtn.Visibility = System.Windows.Visibility.Collapsed;
                    progress_ring.Visibility = System.Windows.Visibility.Collapsed;
                    progress_ring.IsActive = false;
                });
            });
        }

        /// <summary>
        /// Uploads one file to the upload endpoint and asks again while the server answers "retry".
        /// The waits grow 100, 200, 300 and 400 ms, and after the fourth request the loop stops
        /// whatever the reply, so at most four requests go out.
        /// </summary>
        private void uploadFile(System.UriBuilder uriBuilder, string fullName)
        {
            using System.Net.WebClient client = new System.Net.WebClient();
            client.Headers[System.Net.HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            client.Headers.Add("apikey", Properties.Settings.Default.apikey);

            int tries = 0;
            bool retry = true;
            // Sets the path on the caller's builder; the loop has finished its exist checks by the
            // time it calls here.
            uriBuilder.Path = "/api/imageupload/upload";

            while (retry)
            {
                byte[] responseBytes = client.UploadFile(uriBuilder.Uri.ToString(), fullName);
                // The reply is decoded as UTF-8 and compared exactly, so a "retry" with quotes or
                // whitespace ends the loop like any other reply.
                var responseString = System.Text.Encoding.UTF8.GetString(responseBytes);
                retry = false;

                if (responseString == "retry")
                {
                    tries++;
                    retry = tries < 4;
                    System.Threading.Thread.Sleep(100 * tries);
                }
            }
        }

        /// <summary>
        /// Lets the user pick a folder and loads its JPEGs; cancelling the dialog keeps the
        /// previous folder and file list.
        /// </summary>
        private void btn_select_folder_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Ookii.Dialogs.Wpf.VistaFolderBrowserDialog openFolderDlg = new Ookii.Dialogs.Wpf.VistaFolderBrowserDialog();
            openFolderDlg.Description = "Please select a folder.";
            openFolderDlg.UseDescriptionForTitle = true;
            bool? result = openFolderDlg.ShowDialog(this);

            // Set the value of the path variable to the folder that the user selected.
            if ((bool)result)
            {
                MyFolderPath = openFolderDlg.SelectedPath;
                folder_textbox.Text = MyFolderPath;
                // The pattern matches .jpg and .jpeg names in the top folder only; subfolders are
                // not searched.
                filesInFolder = System.IO.Directory.GetFiles(MyFolderPath, "*.jp*g");
                folder_txtblock.Text = filesInFolder.Length.ToString() + " files in directory";
            }
        }

        /// <summary>
        /// Refills the settings boxes from the saved values whenever the tab is loaded.
        /// </summary>
        private void TabItem_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            txtbox_apikey.Text = Properties.Settings.Default.apikey;
            txtbox_url.Text = Properties.Settings.Default.url;
        }

        /// <summary>
        /// Starts a mandatory forced-download update check. It then opens the configuration tab
        /// when either setting is empty and the upload tab otherwise.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            AutoUpdaterDotNET.AutoUpdater.RunUpdateAsAdmin = false;
            AutoUpdaterDotNET.AutoUpdater.Mandatory = true;
            AutoUpdaterDotNET.AutoUpdater.UpdateMode = AutoUpdaterDotNET.Mode.ForcedDownload;
            AutoUpdaterDotNET.AutoUpdater.Start("https://imageupload.example/updates/update.xml");

            if (string.IsNullOrEmpty(Properties.Settings.Default.apikey) || string.IsNullOrEmpty(Properties.Settings.Default.url))
            {
                cnfgtop_textblock.Text = "Go to 'yourshop.com'/admin -> Images -> Settings -> Click 'Generate new key' \n -> Click 'Copy to clipboard' -> Click the 'Configure' button below";
                tabcntrl.SelectedIndex = 0;
            }
            else
            {
                cnfgtop_textblock.Text = "Configuration already done";
                cnfgtop_textblock.Foreground = System.Windows.Media.Brushes.Green;
                tabcntrl.SelectedIndex = 1;
            }
        }

        /// <summary>
        /// Checks the key box before the URL box, so only the first empty one is flagged; with both
        /// filled, TestSettings decides and saves.
        /// </summary>
        private void btn_save_stngs_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtbox_apikey.Text) == true)
            {
                txtbox_apikey.BorderBrush = System.Windows.Media.Brushes.Red;
                info_txtblock.Text = "The API key box is empty";
                info_txtblock.Foreground = System.Windows.Media.Brushes.Red;
            }
            else if (string.IsNullOrEmpty(txtbox_url.Text) == true)
            {
                txtbox_url.BorderBrush = System.Windows.Media.Brushes.Red;
                info_txtblock.Text = "The URL key box is empty";
                info_txtblock.Foreground = System.Windows.Media.Brushes.Red;
            }
            else
            {
                info_txtblock.Text = TestSettings(txtbox_apikey.Text, txtbox_url.Text);
            }
        }

        private void config_btn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtbox_oneline.Text) == true)
            {
                string clipboard = System.Windows.Clipboard.GetText();
                // Clipboard text containing ¤ always splits into at least two parts, so this path
                // needs no length check; the text is also copied into the box.
                if (clipboard.Contains('¤'))
                {
                    txtbox_oneline.Text = clipboard;

                    string[] text = clipboard.Trim().Split('¤');
                    txtbox_apikey.Text = text[0];
                    txtbox_url.Text = text[1];
                    info_txtblock.Text = TestSettings(text[0], text[1]);
                }
                else
                {
                    info_txtblock.Text = "One-line configuration box is empty";
                    info_txtblock.Foreground = System.Windows.Media.Brushes.Red;
                }
            }
            else
            {
                string[] text = txtbox_oneline.Text.Trim().Split('¤');
                // Typed text without ¤ yields one part and is rejected before the second part is
                // indexed.
                if (text.Length < 2)
                {
                    info_txtblock.Text = "One-line configuration is invalid";
                    info_txtblock.Foreground = System.Windows.Media.Brushes.Red;
                    return;
                }
                txtbox_apikey.Text = text[0];
                txtbox_url.Text = text[1];
                info_txtblock.Text = TestSettings(text[0], text[1]);
            }
        }

        /// <summary>
        /// Saves both values to the user-scoped settings so they survive a restart.
        /// </summary>
        private void UpdateProperties(string apikey, string url)
        {
            Properties.Settings.Default.apikey = apikey;
            Properties.Settings.Default.url = url;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Posts filename=api.test with the candidate key to the exist endpoint. It saves the pair
        /// only when the reply is true, bare or as a JSON string; any other reply reports a wrong
        /// key. It runs on the UI thread, which waits for the reply, and it sets the message colour
        /// itself while callers set the text.
        /// </summary>
        private string TestSettings(string apikey, string url)
        {
            try
            {
                // A malformed URL throws here and is reported below as a wrong URL.
                System.UriBuilder uriBuilder = new System.UriBuilder(url);
                uriBuilder.Path = "/api/imageupload/exist";

                System.Net.WebClient client = new System.Net.WebClient();
                client.Headers[System.Net.HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                client.Headers.Add("apikey", apikey);

                string responseString = client.UploadString(uriBuilder.Uri.ToString(), "filename=api.test");
                if (responseString == "true" || responseString == "\"true\"")
                {
                    UpdateProperties(apikey, url);
                    info_txtblock.Foreground = System.Windows.Media.Brushes.Green;
                    return "Saved!";
                }
                else
                {
                    info_txtblock.Foreground = System.Windows.Media.Brushes.Red;
                    return "The API key is wrong";
                }
            }
            catch
            {
                // Any exception lands here, including network failures and HTTP error statuses, so
                // those also report a wrong URL.
                info_txtblock.Foreground = System.Windows.Media.Brushes.Red;
                return "The URL is wrong";
            }
        }

        /// <summary>
        /// Only raises the flag; files in progress finish, and the continuation restores the
        /// buttons.
        /// </summary>
        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            cancelExecution = true;
        }
    }
}
