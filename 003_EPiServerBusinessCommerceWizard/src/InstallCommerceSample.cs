/*
 * Extracts a zip archive holding a catalog import tool into a per-run temporary folder, then runs
 * that tool twice to import two sample catalog files, while modal waiting dialogs keep the wizard
 * page blocked. InvokeInstaller drives the process. Extraction runs on a worker thread while the
 * UI thread shows a progress dialog whose Cancel result sets the shared cancel flag. Install then
 * starts the import only if extraction found the tool and recorded its folder in InstallPath. Each
 * worker closes its dialog through ForceClose before the UI thread joins it.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Security;
using System.Security.Principal;
using System.IO;
using System.Xml.XPath;
using System.Xml.Serialization;
using EPiServer.Install;
using EPiServer.Install.Internal;
using System.Threading;
using Zip = ICSharpCode.SharpZipLib.Zip;

namespace EPiServer.Business.Commerce.Wizard
{
    /// <summary>
    /// Wizard page that shows status text for the extract-and-import steps; the owning wizard calls
    /// InvokeInstaller and UpdateStatusLabel.
    /// </summary>
    public class InstallCommerceSample : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Set only by a finished, uncancelled extraction, so a second InvokeInstaller call skips
        /// unzipping and goes straight to the import.
        /// </summary>
        bool IsInstallerExtracted {get;set;}

        /// <summary>
        /// Created once and reused by later calls; the same path is handed to the wizard.
        /// </summary>
        string TemporaryDirectory { get; set; }

        string InstallPath { get; set; }

        /// <summary>
        /// Written by the UI thread from the dialog result and polled by the extraction loop
        /// between archive entries.
        /// </summary>
        bool _isCancel = false;

        private WaitingDialog _waitingDialog;

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Label UserNotification;

        /// <summary>
        /// Archive entries with this file name, in any letter case, mark the folder that becomes
        /// InstallPath.
        /// </summary>
        private const string ToolName = "CatalogImport.exe";

        /// <summary>
        /// Path of the zip archive that holds the import tool; if no file exists there, the sample
        /// import is skipped.
        /// </summary>
        public string MediachaseImportTool { get; set; }

        public InstallCommerceSample(InstallCommerceSampleWizard wizard)
        {
            InitializeComponent();
            IsInstallerExtracted = false;
            this.Wizard = wizard;
        }

        public InstallCommerceSampleWizard Wizard { get; private set; }


        public void UpdateStatusLabel(string status)
        {
            this.UserNotification.Text = status;
        }

        /// <summary>
        /// Resets the cancel flag on each call, so one cancelled run does not block a retry.
        /// </summary>
        public void InvokeInstaller()
        {
            _isCancel = false;
            if (!IsInstallerExtracted)
            {
                _waitingDialog = new WaitingDialog();
                _waitingDialog.ProgressPercent = 0;
                this.UserNotification.Text = "Importing EPiServer Commerce Sample product catalog...";

                if (String.IsNullOrEmpty(TemporaryDirectory))
                {
                    // Tick count makes the folder name unique per run, for example the system temp
                    // folder plus "ECF" followed by the current ticks.
                    TemporaryDirectory = Path.Combine(Path.GetTempPath(), "ECF" + DateTime.Now.Ticks);
                    this.Wizard.TemporaryInstallerDirectory = TemporaryDirectory;
                }

                if (File.Exists(MediachaseImportTool))
                {
                    Thread thread = new Thread(UnzipInstaller);
                    thread.Start();


                    // Blocks the UI thread until the worker sets ForceClose or the user cancels.
                    DialogResult result = _waitingDialog.ShowDialog();
                    _isCancel = (result == DialogResult.Cancel);

   
                    // After a cancel the worker stops at the next entry boundary, so this join
                    // waits at most for the current entry to finish.
                    thread.Join();
                }
                else
                {
                    this.UserNotification.Text = "The import tool does not exist. Install will continue without sample product catalog.";
                }
            }
            // Also reached when the archive is missing; in that case the flag is false and Install
            // runs and only updates the label, since InstallPath stays empty.
            if (_isCancel)
            {
                this.UserNotification.Text = "The process of Importing EPiServer Commerce Sample product catalog has been canceled by user.";
                return;
            }
            this.Install();
        }

        private void UnzipInstaller()
        {
            if (File.Exists(MediachaseImportTool))
            {
                InstallPath = UnZipAndGetSetupFile(MediachaseImportTool, TemporaryDirectory);
            }
        }

        /// <summary>
        /// Runs on a worker thread: the two catalog files are imported one after the other, each
        /// waiting for the tool to exit, and only then is the dialog told to close.
        /// </summary>
        private void ImportEverythingCatalog()
        {
            var catalogFile = InstallPath + "\\DataFiles\\CatalogExport-B2C-Everything.zip";

            var process = new Process
            {
                StartInfo =
                {
                    FileName = Path.Combine(InstallPath, ToolName),
                    WorkingDirectory = InstallPath,
                    Arguments = String.Format("\"{0}\"", catalogFile),
                    RedirectStandardError = true, RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };

            process.Start();
            // Both pipes are read as they fill, so a tool that writes much output is not blocked.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            process.WaitForExit();
            process.Dispose();

            catalogFile = InstallPath + "\\DataFiles\\CatalogExport-B2C-Brands.zip";

            process = new Process
            {
                StartInfo =
                {
                    FileName = Path.Combine(InstallPath, ToolName),
                    WorkingDirectory = InstallPath,
                    Arguments = String.Format("\"{0}\"", catalogFile),
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };

            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            process.WaitForExit();
            process.Dispose();

            _waitingDialog.ForceClose = true;
        }

        /// <summary>
        /// The dialog is built with false and has no cancel path here; the UI thread waits for both
        /// imports.
        /// </summary>
        private void ImportCatalog()
        {
            _waitingDialog = new WaitingDialog(false);
            this._waitingDialog.StatusText = "Importing sample product catalog...";
            Thread thread = new Thread(ImportEverythingCatalog);
            thread.Start();
            _waitingDialog.ShowDialog();
            thread.Join();
        }

        private void Install()
        {
            // Empty when extraction found no entry named after the tool.
            if (!string.IsNullOrEmpty(InstallPath))
            {
                this.ImportCatalog();
            }

            this.UserNotification.Text = "Please click on \"Install\" button to continue.";
        }

        /// <summary>
        /// Writes each file entry under outputFolder and returns the folder that holds the tool;
        /// the result is unchanged if no such entry is met.
        /// </summary>
        private string UnZipAndGetSetupFile(string zipPathAndFile, string outputFolder)
        {
            var fileStream = File.OpenRead(zipPathAndFile);

            var zipInputStream = new Zip.ZipInputStream(fileStream);
            Zip.ZipEntry entry;
            string entryFileName;
            string destinationPath = outputFolder;
            if (!string.IsNullOrEmpty(destinationPath))
            {
                Directory.CreateDirectory(destinationPath);
            }
            // Progress is measured against the compressed archive size: with a 4,000,000-byte
            // archive and the stream at 1,000,000, the dialog shows 25.
            long fileSize = fileStream.Length;

            while (!_isCancel && (entry = zipInputStream.GetNextEntry()) != null)
            {
                long progress = zipInputStream.Position;
                var percent = (int)((progress * 100.0f) / fileSize);
                _waitingDialog.ProgressPercent = percent;
                // Directory entries have an empty file name and are skipped; their folders are
                // created when a file inside them is written.
                entryFileName = Path.GetFileName(entry.Name);
                if (!String.IsNullOrEmpty(entryFileName))
                {
                    if (destinationPath != null)
                    {
                        string filePath = Path.Combine(destinationPath, entry.Name);
                        // Entries whose name resolves outside the output folder, for example
                        // through "..\", are not written.
                        if (!IsWithinFolder(destinationPath, filePath))
                        {
                            continue;
                        }

                        if (ToolName.Equals(entryFileName, StringComparison.OrdinalIgnoreCase))
                        {
                            InstallPath = Path.GetDirectoryName(filePath);
                        }

                        var currentDirectory = Path.GetDirectoryName(filePath);
                        if (!Directory.Exists(currentDirectory))
                        {
                            Directory.CreateDirectory(currentDirectory);
                        }
                        var streamWriter = File.Create(filePath);
                        int size = 2048;
                        var data = new byte[size];
                        while (true)
                        {
                            size = zipInputStream.Read(data, 0, data.Length);
                            if (size > 0)
                            {
                                streamWriter.Write(data, 0, size);
                                progress = zipInputStream.Position;
                                percent = (int)((progress * 100.0f) / fileSize);
                                _waitingDialog.ProgressPercent = percent;
                            }
                            else
                            {
                                break;
                            }
                        }
                        streamWriter.Close();
                    }
                }
            }
            zipInputStream.Close();
            // A cancelled run leaves the flag false, so the next call extracts again; ForceClose
            // is skipped because the dialog already closed on Cancel.
            IsInstallerExtracted = !_isCancel;
            if (!_isCancel)
            {
                _waitingDialog.ForceClose = true;
            }
            return InstallPath;
        }

        /// <summary>
        /// Appending the separator stops a sibling with a longer name from matching: the root
        /// "C:\T\A\" does not prefix "C:\T\AB\x". An empty folder means the current directory. The
        /// comparison ignores letter case.
        /// </summary>
        private static bool IsWithinFolder(string folder, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.UserNotification = new System.Windows.Forms.Label();
            this.SuspendLayout();
            this.UserNotification.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.UserNotification.Location = new System.Drawing.Point(3, 0);
            this.UserNotification.Name = "UserNotification";
            this.UserNotification.Size = new System.Drawing.Size(573, 134);
            this.UserNotification.TabIndex = 4;
            this.UserNotification.Text = "Importing EPiServer Commerce Sample product catalog...";
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.UserNotification);
            this.Name = "InstallCommerceSample";
            this.Size = new System.Drawing.Size(579, 134);
            this.ResumeLayout(false);
        }
    }
}
