/*
 * Drives a SolidWorks session through COM to time graphics, CPU and offline ray-tracing workloads
 * on the models named in a list file, then writes the timings as an XML score file. Main parses
 * the command line, runs a teapot warm-up, and has ReadInputFile turn the list into models plus
 * three run lists. It then runs the GPU, CPU and GPGPU phases in turn, each repeated for the
 * requested number of iterations over every model. SolidWorks-based runs follow the order
 * Initialize, InitializeRun, one or more Run methods, Deinitialize, and the Run methods rely on
 * the sldWorks, modelDoc and modelView fields set by the first two calls. Results land in
 * per-model arrays indexed by iteration and by position in the matching run list, and a zero time
 * keeps a test out of the output.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.cosworks;

namespace ObmeRex.SolidWorks
{
    /// <summary>
    /// Holds at most one SolidWorks session at a time plus the settings the run methods push into
    /// it. Main creates a single instance and reuses it, starting and stopping SolidWorks around
    /// the warm-up and around each model.
    /// </summary>
    public class Benchmark
    {
        /// <summary>
        /// Cleared by the -notop argument. While set, graphics sessions pin the SolidWorks main
        /// window above all other windows before screenshots are taken.
        /// </summary>
        private bool forceTop = true;
        /// <summary>
        /// Path of the document held in modelDoc; InitializeRun compares it with the requested path
        /// to decide whether the open document can be reused. Deinitialize does not clear it, but
        /// it nulls modelDoc, which forces a reopen anyway.
        /// </summary>
        private string currentModelPath = string.Empty;

        nint mainWindowHandle;
        SldWorks sldWorks;
        ModelDoc2 modelDoc;
        ModelView modelView;
        /// <summary>
        /// Set from -installDir before the first Initialize; when it is null,
        /// solidworksRegistryInit looks it up. The simulation add-in path is built from it.
        /// </summary>
        string SWinstallDirectory;
        string SWvisualizeInstallDirectory;

        /// <summary>
        /// Shared log writer. Main creates it before any WriteLog call, so both instance and static
        /// methods can log.
        /// </summary>
        public static StreamWriter runLog;

        /// <summary>
        /// Folder of the log file. The teapot grab, the temporary STEP file and the copied solver
        /// report are placed here.
        /// </summary>
        public string resultsDirectory;

        /// <summary>
        /// Number of steps in each movement pass of RunGPU. It is set per model from the list file
        /// or the -f argument before the GPU tests.
        /// </summary>
        public int FrameCount = 0;
        public int RebuildCount = 20;
        /// <summary>
        /// These counters only number the status window messages; each run method increments its
        /// own counter before showing a message.
        /// </summary>
        public int SimulateRunCount = 0;
        public int CPURayTraceRunCount = 0;
        public int GPURayTraceRunCount = 0;
        public int RebuildRunCount = 0;
        public int ConvertRunCount = 0;
        public int BooleanCPURunCount = 0;
        public int MassPropsCPURunCount = 0;
        public bool graphicsHardwareKnown = false;
        public bool useVisualize = false;
        /// <summary>
        /// The three view settings RunGPU pushes into SolidWorks for a GPU test. runAllGPUtests
        /// copies them from the TestRun before each call, and TeapotTest sets them directly.
        /// </summary>
        public bool ShadowsInShadedMode { get; set; }
        public bool RealView { get; set; }
        public bool RealViewAmbientOcclusion { get; set; }
        /// <summary>
        /// Created in Initialize so DPI awareness is configured before SolidWorks starts.
        /// </summary>
        private ScreenShot.ScreenCapture sc;
        /// <summary>
        /// Copied from the -fsaa argument; ReadInputFile marks every GPU run as FSAA while it is
        /// set.
        /// </summary>
        public bool measureFsaa;
        /// <summary>
        /// Written to a SolidWorks integer preference in Initialize, so it only takes effect if it
        /// is set before Initialize. Main sets it before the GPU phase and before each CPU session.
        /// </summary>
        public AntiAliasing aaMode { get; set; }
        /// <summary>
        /// Guards solidworksRegistryInit so the registry writes and the install-folder lookup
        /// happen once per process.
        /// </summary>
        public bool registryInit = false;

        /// <summary>
        /// Win32 call used to place the SolidWorks window above all others without moving or
        /// resizing it.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        public static extern bool SetWindowPos(nint hWnd, nint hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        private static readonly nint HWND_TOP = new IntPtr(0);
        /// <summary>
        /// -1 is the Win32 HWND_TOPMOST value, which keeps a window above every non-topmost window.
        /// </summary>
        private static readonly nint HWND_TOPMOST = new IntPtr(-1);
        /// <summary>
        /// Standard SetWindowPos flags: keep the current size and the current position, and show
        /// the window.
        /// </summary>
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_SHOWWINDOW = 0x0040;

        /// <summary>
        /// True from a successful Initialize until Deinitialize nulls sldWorks. Main checks it so
        /// that any open session is closed before the GPU phase starts its own.
        /// </summary>
        public bool IsRunning()
        {
            return sldWorks != null;
        }

        // search for the installation folder of the Solidworks product based on the appName
        public string searchRegistryForInstallLocation(string appName)
        {
            using RegistryKey ik = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData");

            // Every subkey of UserData is searched in registry enumeration order, and the first
            // matching product wins.
            String[] secondLevelKeys = ik.GetSubKeyNames();

            foreach (string secondLevelKeyName in secondLevelKeys)
            {
                var productsKeyName = secondLevelKeyName + @"\Products";
                using RegistryKey pk = ik.OpenSubKey(productsKeyName);
                // A user subkey without a Products subkey is skipped rather than treated as an
                // error.
                if (pk == null)
                {
                    continue;
                }

                String[] productKeys = pk.GetSubKeyNames();

                foreach (string productName in productKeys)
                {
                    // Registry.GetValue takes a full path that includes the hive name, so the path
                    // is rebuilt from the root instead of reusing the open key.
                    var productKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\" + productsKeyName + @"\" + productName + @"\InstallProperties";
                    string displayName = (string)Microsoft.Win32.Registry.GetValue(productKey, "DisplayName", "");
                    // Contains is a substring test, so appName 'SOLIDWORKS 2024' would also match
                    // 'SOLIDWORKS 2024 graphics support'. That one exact display name is passed
                    // over and the search continues.
                    if (displayName != null && displayName.Contains(appName) == true && displayName.Equals("SOLIDWORKS 2024 graphics support") == false)
                    {
                        var installLocation = (string)Microsoft.Win32.Registry.GetValue(productKey, "InstallLocation", "");
                        if (installLocation != null)
                        {
                            return installLocation;
                        }
                    }
                }
            }
            // An empty string, not null, signals that no product matched; the caller tests the
            // result with IsNullOrEmpty.
            return string.Empty;
        }


        /// <summary>
        /// Runs once per process, guarded by registryInit. It writes the current-user settings
        /// below, then resolves SWinstallDirectory and SWvisualizeInstallDirectory.
        /// </summary>
        public void solidworksRegistryInit()
        {
            if (registryInit == true)
            {
                return;
            }
            // Disable Welcome to Solidworks Dialog box and change regkeys for consistent benchmarking by removing the parts ribbon 
            // from the screen grabs of the model and make the realview lights setting available on models.
            Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\Solidworks\SOLIDWORKS 2024\General\DontAskAgainOptions", @"MSG_LDR_INFO", 0x01);
            Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\Solidworks\SOLIDWORKS 2024\User Interface\ViewTools", "Part Tools Visibility", 0);
            Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\Solidworks\SOLIDWORKS 2024\General\DontAskAgainOptions", @"IDS_RENDERSYSTEM_REALVIEW_LIGHTS%*^%$&31897", 0x01);

            // This value stays null only when neither registry lookup below finds an install
            // folder.
            SWvisualizeInstallDirectory = null;
            // Resolution order: a folder given with -installDir is used first. Otherwise installer
            // product data is searched, and failing that the .NET assembly-folder registration is
            // used.
            if (SWinstallDirectory == null)
            {
                SWinstallDirectory = searchRegistryForInstallLocation("SOLIDWORKS 2024");
                if (string.IsNullOrEmpty(SWinstallDirectory))
                {
                    WriteLog("Install directory not found with installer key search");
                    // Registry.GetValue returns null when the key itself is absent, which is the
                    // case the else branch below handles.
                    string dirLocation = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\.NETFramework\v2.0.50727\AssemblyFoldersEx\SolidWorks", "", "");
                    if (dirLocation != null)
                    {
                        WriteLog("SWinstall from .NETFramework = " + dirLocation);
                        // Drops the last two path components of the registered folder. Example:
                        // 'C:\A\B\C\D' splits into five parts, the loop keeps i = 0..2 and gives
                        // 'C:\A\B\'. The failed search left SWinstallDirectory as an empty string,
                        // so the concatenation starts from nothing.
                        string[] SWinstallSplit = dirLocation.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < SWinstallSplit.Length - 2; i++)
                        {
                            SWinstallDirectory = SWinstallDirectory + SWinstallSplit[i] + "\\";
                        }
                        WriteLog("SWinstallDirectory = " + SWinstallDirectory);
                        // Visualize is taken to sit in a sibling folder of the install directory.
                        // The '..' segment is resolved by the file system when the path is used.
                        SWvisualizeInstallDirectory = SWinstallDirectory + "\\..\\SOLIDWORKS Visualize";
                    }
                    else
                    {
                        WriteLog("Unabled to determine Solidworks install location");
                    }
                }
                else
                {
                    // When installer data found the main product, Visualize is looked up the same
                    // way under its own display name.
                    SWvisualizeInstallDirectory = searchRegistryForInstallLocation("SOLIDWORKS Visualize 2024");
                }
            }
            else
            {
                WriteLog("Solidworks install directory provided by commandline");
                // With a folder from -installDir, the same sibling-folder rule gives the Visualize
                // location.
                SWvisualizeInstallDirectory = SWinstallDirectory + "\\..\\SOLIDWORKS Visualize";
            }
            WriteLog("SWinstallDirectory = " + SWinstallDirectory);
            WriteLog("SWvisualizeInstallDirectory = " + SWvisualizeInstallDirectory);
            registryInit = true;
        }

        /// <summary>
        /// Starts a SolidWorks session and puts it into a fixed state for measurement. graphicsTest
        /// selects the window layout and whether the window is pinned on top. It throws if no
        /// session exists after the retries, so callers need not check sldWorks afterwards.
        /// </summary>
        public void Initialize(bool graphicsTest)
        {
            // Initialize dpi awareness and other screen grab configuration now so it takes effect for Solidworks
            sc = new ScreenShot.ScreenCapture();
            sc.InitDpiAwareness();

            WriteLog("Starting SolidWorks");
            // The registry writes happen before SolidWorks is started, and only on the first call
            // in the process.
            solidworksRegistryInit();
            try
            {
                // A failed COM start leaves sldWorks null. Exceptions are only logged, so the
                // retry loop below can try again.
                sldWorks = new SldWorks();
            }
            catch
            {
                WriteLog("exception while starting Solidworks");
            }
            // This retries once a second, at most 10 times, and then ends the benchmark.
            int startAttemptCount = 0;
            while (sldWorks == null && startAttemptCount < 10)
            {
                WriteLog("Starting SolidWorks failed, trying again");
                Thread.Sleep(1000);
                startAttemptCount++;
                try
                {
                    sldWorks = new SldWorks();
                }
                catch
                {
                    WriteLog("exception while starting Solidworks");
                }
            }
            // Reached with a null session only after the first attempt and all ten retries have
            // failed.
            if (sldWorks == null)
            {
                WriteLog("SolidWorks could not be started! Ending benchmark...");
                throw new Exception("SolidWorks could not be started! Ending benchmark...");
            }

            WriteLog("Starting SolidWorks - sucessfully started");
            useVisualize = true;
            // Puts the session under program control and removes the file menu, status bar and
            // bubble tooltip while keeping the window visible for screen grabs.
            sldWorks.UserControl = false;
            sldWorks.EnableFileMenu = false;
            sldWorks.DisplayStatusBar(false);
            sldWorks.Visible = true;
            sldWorks.HideBubbleTooltip();
            // Graphics sessions use frame state 1. Other sessions get a fixed 1000 x 1000 frame at
            // left offset 400, so every CPU-test grab comes from the same window size.
            if (graphicsTest)
            {
                sldWorks.FrameState = 1;
            }
            else
            {
                sldWorks.FrameState = 0;
                sldWorks.FrameHeight = 1000;
                sldWorks.FrameWidth = 1000;
                sldWorks.FrameLeft = 400;
            }

            this.sldWorks.SetToolbarVisibility(30, false);

            // Configure the anti-aliasing mode selected for the run
            this.sldWorks.SetUserPreferenceIntegerValue(445, (int)this.aaMode);

            // These preference ids are set to fixed values on every start, so each session begins
            // with the same settings whatever earlier runs changed.
            this.sldWorks.SetUserPreferenceToggle(297, false);
            this.sldWorks.SetUserPreferenceIntegerValue(233, 0);

            this.sldWorks.SetUserPreferenceToggle(317, false);

            // Set shadows in shading user preference to eliminate variance from settings made during prevous task run
            this.sldWorks.SetUserPreferenceToggle(131, this.ShadowsInShadedMode);

            // Enable realview specific preferences to make them synchronized at start of benchmark
            this.sldWorks.SetUserPreferenceToggle(486, true);
            this.sldWorks.SetUserPreferenceToggle(485, true);

            this.sldWorks.SetUserPreferenceToggle(120, false);

            this.sldWorks.SetUserPreferenceToggle(125, true);

            // InitializeRun repeats the same toolbar sweep after a document opens.
            for (int i = 0; i < 40; i++)
            {
                // Disable all visible toolbars that may be shown on benchmark task screenshot
                if(this.sldWorks.GetToolbarVisibility(i))
                    this.sldWorks.SetToolbarVisibility(i, false);
            }

            WriteLog("bring window to top");
            // Polls up to ten times, one second apart, for a running sldworks process. The sleep
            // also runs after a match, so success still costs one second. If no process appears,
            // the loop ends silently and mainWindowHandle keeps its earlier value.
            var windowGood = false;
            int windowAttemptCount = 0;
            while (windowGood == false && windowAttemptCount < 10)
            {
                // The first process found with this name is used.
                Process[] localAll = Process.GetProcessesByName("sldworks");
                foreach (Process thisOne in localAll)
                {
                    if (thisOne.ProcessName.ToLower() == "sldworks")
                    {
                        if (graphicsTest == true && forceTop == true)
                        {
                            // Put the SolidWorks on top so screenshot inputs aren't captured away from the Solidworks window
                            SetWindowPos(thisOne.MainWindowHandle, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_SHOWWINDOW);
                        }
                        mainWindowHandle = thisOne.MainWindowHandle;
                        windowGood = true;
                        break;
                    }
                }
                WriteLog("SetWindowPos");
                Thread.Sleep(1000);
                windowAttemptCount++;
            }
            WriteLog("bring window to top complete");
        }

        /// <summary>
        /// Closes all documents, asks SolidWorks to exit, releases the COM reference and waits up
        /// to 30 seconds for the process to end, throwing if it does not. It must only be called
        /// while a session is open, because sldWorks is dereferenced directly.
        /// </summary>
        public void Deinitialize()
        {
            WriteLog("Exiting SolidWorks");

            // The process list is captured before ExitApp, so there is a handle to wait on while
            // the process shuts down. The wait uses the first process found.
            Process[] processes = Process.GetProcessesByName("sldworks");

            sldWorks.CloseAllDocuments(true);
            sldWorks.ExitApp();

            // FinalReleaseComObject drops every reference the runtime holds on the COM object, so
            // this process no longer keeps it alive.
            if (System.Runtime.InteropServices.Marshal.IsComObject(sldWorks))
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(sldWorks);
            sldWorks = null;
            // Clearing modelDoc makes the next InitializeRun open its model again, even when the
            // path matches currentModelPath.
            modelDoc = null;

            if (!processes.First().WaitForExit(30000))
            {
                WriteLog("SLDWORKS.EXE did not close within 30 seconds! Ending benchmark...");
                throw new Exception("SLDWORKS.EXE did not close within 30 seconds! Ending benchmark...");
            }

            WriteLog("Sucessfully Exited SolidWorks");
        }

        /// <summary>
        /// Opens the model for m, or reuses the one already open, then prepares its view: normal
        /// window, shaded display, RealView on and toolbars hidden. It returns false for a missing
        /// file, an unsupported extension, either of two specific load errors, or a failed
        /// activation. It records the open time in m.modelLoadTime, and drawing picks the default
        /// extension when the path has none.
        /// </summary>
        private bool InitializeRun(ModelBench m, bool drawing)
        {
            string fileName = m.modelPath;

            WriteLog("Opening model: " + fileName);

            // Relative paths are resolved against the folder of the running executable, not the
            // working directory. Example: 'Models\car' becomes '<exe folder>\Models\car'.
            if (!Path.IsPathRooted(fileName))
                fileName = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + fileName;

            string extension = Path.GetExtension(fileName);

            // A path without an extension gets '.SLDASM', or '.SLDDRW' when drawing is true, so
            // one list entry serves both the model tests and the drawing test.
            if (extension == "")
                if (!drawing)
                {
                    fileName += ".SLDASM";
                }
                else
                {
                    fileName += ".SLDDRW";
                }

            bool realViewIsAvailable;

            // Reuse rule: the open document is kept only when one exists and its path equals this
            // one in a case-sensitive comparison. Otherwise all documents are closed before the
            // new open.
            if (modelDoc == null || String.Compare(fileName, currentModelPath) != 0)
            {

                if (modelDoc != null)
                {
                    sldWorks.CloseAllDocuments(true);

                    modelDoc = null;
                }

                if (!File.Exists(fileName))
                {
                    WriteLog("File not found : " + fileName);
                    return false;
                }

                int docType = 0;
                string ext = Path.GetExtension(fileName);

                // Extension matching ignores case. Part, assembly and drawing extensions map to
                // their document types, and anything else is rejected.
                if (String.Compare(ext, ".sldprt", true) == 0 || 
                    String.Compare(ext, ".prt", true) == 0)
                {
                    docType = (int)swDocumentTypes_e.swDocPART;
                }
                else if (String.Compare(ext, ".sldasm", true) == 0 || 
                    String.Compare(ext, ".asm", true) == 0)
                {
                    docType = (int)swDocumentTypes_e.swDocASSEMBLY;
                }
                else if (String.Compare(ext, ".SLDDRW", true) == 0) 
                {
                    docType = (int)swDocumentTypes_e.swDocDRAWING;
                }
                else
                {
                    WriteLog("File format not supported : " + fileName);
                    return false;
                }

                int errors = 0, warnings = 0;

                // Opened silently and read-only, and models flagged LargeDesignReview in the list
                // are also opened view-only.
                int docOptions = (int)(swOpenDocOptions_e.swOpenDocOptions_Silent | swOpenDocOptions_e.swOpenDocOptions_ReadOnly | swOpenDocOptions_e.swOpenDocOptions_AutoMissingConfig);

                if (m.largeDesignReview)
                {
                    docOptions |= (int)swOpenDocOptions_e.swOpenDocOptions_ViewOnly;
                }

                // Disable background processing for running tasks to prevent background loading
                // as desired collecting benchmark task time results only.
                sldWorks.EnableBackgroundProcessing = false;

                // The load time covers OpenDoc6 alone. It is only updated when a document is
                // actually opened, so a reused document keeps the earlier value.
                Stopwatch sw = Stopwatch.StartNew();
                sldWorks.OpenDoc6(fileName, docType, docOptions, "", ref errors, ref warnings);
                sw.Stop();

                WriteLog("Model loaded errors = " + errors + " warnings = " + warnings);
                m.modelLoadTime = sw.Elapsed.TotalSeconds;
                WriteLog("Load time = " + m.modelLoadTime);
                if (errors != 0)
                {
                    // Only these two load errors stop the run; any other nonzero code is logged
                    // above and the document is still activated.
                    switch (errors)
                    {
                        case (int)swFileLoadError_e.swFutureVersion:
                            WriteLog("The document was saved in a future version of SolidWorks : " + fileName);
                            return false;
                        case (int)swFileLoadError_e.swLiquidMachineDoc:
                            WriteLog("File encrypted by Liquid Machines : " + fileName);
                            return false;
                    }
                }

                string modelName = Path.GetFileName(fileName);

                // Activation looks the document up by file name alone, and the returned document
                // becomes modelDoc for every later step.
                modelDoc = sldWorks.IActivateDoc3(modelName, true, ref errors);

                if (modelDoc == null)
                {
                    WriteLog("File format not supported : " + fileName);
                    return false;
                }
                // Hide FeatureManager design tree for consistent benchmarking timings
                modelDoc.SetFeatureManagerWidth(0);

                // Recorded only after a successful open. A failed open leaves the old path and a
                // null modelDoc, so the next call reopens.
                currentModelPath = fileName;
            }
            // These view settings are applied on every call, including when the open document is
            // reused.
            modelView = modelDoc.IActiveView;
            modelView.FrameState = (int)swWindowState_e.swWindowNormal;
            modelView.DisplayMode = (int)swViewDisplayMode_e.swViewDisplayMode_Shaded;
            modelView.HlrQuality = 1;

            // Attempt to enable realview and check whether the document is in realview afterwards.
            modelDoc.Extension.ViewDisplayRealView = true;
            for (int i = 0; i < 40; i++)
            {
                // Disable all visible toolbars that may be shown on benchmark task screenshot
                if (this.sldWorks.GetToolbarVisibility(i))
                    this.sldWorks.SetToolbarVisibility(i, false);
            }
            // The redraw happens before ViewDisplayRealView is read back, and that read decides
            // whether RealView actually took effect.
            modelDoc.GraphicsRedraw2();
            realViewIsAvailable = modelDoc.Extension.ViewDisplayRealView;

            if(m.largeDesignReview)
            {
                // For large design review mode, ignore the realview failure
                m.measureRealView = false;
            }
            else
            {
                // Outside large design review, a document that refuses RealView ends the whole
                // benchmark. The session is closed, a message box waits for the user, and the
                // exception propagates out of Main because no caller catches it.
                if (realViewIsAvailable == false)
                {
                    m.measureRealView = false;
                    Deinitialize();
                    System.Windows.Forms.MessageBox.Show("The installed graphics card does not support the SolidWorks RealView feature which is required to run the ObmeRex SolidWorks 2024 benchmark.");
                    throw new Exception("The installed graphics card does not support the SolidWorks RealView feature and cannot run the ObmeRex SolidWorks 2024 benchmark which enables this feature.");
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the installed image encoder whose format id matches, or null when none matches.
        /// </summary>
        private System.Drawing.Imaging.ImageCodecInfo GetEncoder(System.Drawing.Imaging.ImageFormat format)
        {

            System.Drawing.Imaging.ImageCodecInfo[] codecs = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();

            foreach (System.Drawing.Imaging.ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        /// <summary>
        /// Saves the current view as a BMP under m.grabPath, re-encodes it as a JPEG at quality 100
        /// beside it, deletes the BMP and reports whether the JPEG exists. grabPath must end with a
        /// separator, because the name is appended directly. Example: grabPath 'C:\res\' and name
        /// 'carShaded' give 'C:\res\carShaded.jpg'.
        /// </summary>
        private bool grabScreen(ModelBench m, string grabName)
        {
            string grabPath = m.grabPath;
            // GetDirectoryName of a path ending in a separator returns that folder itself, so this
            // creates grabPath.
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(grabPath));
            string temp = grabPath + grabName + ".bmp";
            modelDoc.SaveBMP(temp, 0, 0);
            string outgrab = temp.Replace(".bmp", ".jpg");
            System.Drawing.Bitmap image;
            System.Drawing.Imaging.ImageCodecInfo myImageCodecInfo;
            System.Drawing.Imaging.Encoder myEncoder;
            System.Drawing.Imaging.EncoderParameter myEncoderParameter;
            System.Drawing.Imaging.EncoderParameters myEncoderParameters;
            myImageCodecInfo = GetEncoder(System.Drawing.Imaging.ImageFormat.Jpeg);

            // for the Parameter encoder.
            myEncoder = System.Drawing.Imaging.Encoder.Quality;
            myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);

            // Save the bitmap as a JPEG file with quality level 100.
            myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, 100L);
            myEncoderParameters.Param[0] = myEncoderParameter;
            // A Bitmap loaded from a file keeps the file locked until it is disposed, so the
            // disposal must come before File.Delete below.
            image = new System.Drawing.Bitmap(temp);
            image.Save(outgrab, myImageCodecInfo, myEncoderParameters);
            myEncoderParameters.Dispose();
            myEncoderParameter.Dispose();
            image.Dispose();
            System.IO.File.Delete(temp);
            // The JPEG's presence is the only success test. Callers turn a false return into a
            // zero result, which keeps the test out of the score file.
            if (!System.IO.File.Exists(@outgrab))
            {
                WriteLog(outgrab + " : grab not successful");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs one GPU test. It sets the display mode and view, times that as a mode transition
        /// added to m's totals, grabs the screen, then times a scripted sequence of view movements.
        /// resultOut gets only the movement time, and is zero when moveModel is false or the grab
        /// fails. grabNameOut is set only after a successful grab.
        /// </summary>
        private void RunGPU(ModelBench m, int displayMode, string displayName, bool moveModel, bool drawing, ref double resultOut, ref string grabNameOut)
        {
            modelView.VisibilityViewTools = false;

            Stopwatch sw = Stopwatch.StartNew();
            // Models get a full view reset, with RealView, shadows and ambient occlusion taken
            // from the fields the caller set; drawings only zoom to fit.
            if (!drawing)
            {
                modelView.DisplayMode = displayMode;
                // Make sure realview, shadows and ambient occlusion are synchronized
                // with the runs intent to use realview or shading modes.
                modelDoc.Extension.ViewDisplayRealView = this.RealView;
                this.sldWorks.SetUserPreferenceToggle(131, this.ShadowsInShadedMode);
                this.sldWorks.SetUserPreferenceToggle(485, this.RealViewAmbientOcclusion);
                // Dimetric view, zoom to fit, perspective, then a 1.4 zoom: the same sequence
                // RunCPUrebuild, RunBooleanAddCPU and RunCPUMassProperties use.
                modelDoc.ShowNamedView2(string.Empty, (int)swStandardViews_e.swDimetricView);
                modelDoc.ViewZoomtofit2();
                modelView.AddPerspective();

                modelView.ZoomByFactor(1.4);

                modelDoc.GraphicsRedraw2();
            }
            else
            {
                modelDoc.ViewZoomtofit2();
                modelDoc.GraphicsRedraw2();
            }

            sw.Stop();

            // Totals are summed over every GPU test of the model and averaged when the score file
            // is written. Example: transitions of 0.4, 0.5 and 0.6 s give a total of 1.5 s and a
            // count of 3, reported as 0.5 s.
            m.modelModeTransitionTime += sw.Elapsed.TotalSeconds;
            m.modelModeTransitionCount++;

            WriteLog("Mode Transition Time " + sw.Elapsed.TotalSeconds);

            // The grab name is the model's file name followed by the test name. Example:
            // 'car.SLDASM' and 'Shaded_RealView' give 'car.SLDASMShaded_RealView'.
            string grabName = Path.GetFileName(currentModelPath) + displayName;
            if(!grabScreen(m, grabName))
            {
                resultOut = 0;
                return;
            }
            else
            {
                grabNameOut = grabName;
            }
            // The timer covers every movement pass of the branch taken below.
            if (moveModel)
            {
                Stopwatch sw2 = Stopwatch.StartNew();
                int frameCount = 0;
                int loopCount = 0;
                // Models get four passes of FrameCount rotation steps of 0.1: about one axis, then
                // the other, then the same two again after a 1.8 zoom. Example: FrameCount 500
                // makes 2000 RotateAboutCenter calls.
                if (!drawing)
                {
                    while (frameCount < FrameCount)
                    {
                        modelView.RotateAboutCenter(0, 0.1);
                        frameCount++;
                    }
                    loopCount = frameCount;
                    frameCount = 0;

                    while (frameCount < FrameCount)
                    {
                        modelView.RotateAboutCenter(0.1, 0);
                        frameCount++;
                    }

                    loopCount += frameCount;

                    modelView.ZoomByFactor(1.8);
                    frameCount = 0;

                    while (frameCount < FrameCount)
                    {
                        modelView.RotateAboutCenter(0, 0.1);
                        frameCount++;
                    }

                    loopCount += frameCount;

                    frameCount = 0;

                    while (frameCount < FrameCount)
                    {
                        modelView.RotateAboutCenter(0.1, 0);
                        frameCount++;
                    }

                    loopCount += frameCount;
                }
                else
                {
                    // Drawings zoom out and in ten steps each, then pan ten steps forward and
                    // fifty back. FrameCount is only checked between whole batches, so counts
                    // round up. With FrameCount 500, the zoom pass makes exactly 500 calls (25 x
                    // 20). The pan pass makes 540 (9 x 60), since 480 is still below 500.
                    while (frameCount < FrameCount)
                    {
                        for (int j = 0; j < 10; j++)
                        {
                            modelView.ZoomByFactor(0.95);
                            frameCount++;
                        }
                        for (int j = 0; j < 10; j++)
                        {
                            modelView.ZoomByFactor(1.05);
                            frameCount++;
                        }
                    }

                    loopCount = frameCount;
                    frameCount = 0;

                    while (frameCount < FrameCount)
                    {
                        for (int j = 0; j < 10; j++)
                        {
                            modelView.TranslateBy(0.01, 0.01);
                            frameCount++;
                        }
                        for (int j = 0; j < 50; j++)
                        {
                            modelView.TranslateBy(-0.01, -0.01);
                            frameCount++;
                        }
                    }
                    loopCount += frameCount;
                }
                sw2.Stop();
                resultOut = sw2.Elapsed.TotalSeconds;
            }
            else
            {
                resultOut = 0;
            }
        }

        /// <summary>
        /// Runs every test in listRunsGPU for each model with GPU tests enabled. Times go into
        /// m.timeResultGPU[iteration] and grab names into m.GPUgrabNames, both at the test's
        /// position in the list. Each model gets its own SolidWorks session, started here and
        /// closed at the end, and drawing tests restart the session and open the drawing.
        /// </summary>
        private void runAllGPUtests(bool fsaa, int nbFrames, Models listModels, ref Runs listRunsGPU, int iteration, int nbIteration)
        {
            string fsaaStr = (fsaa) ? "FSAA" : "";
            foreach (ModelBench m in listModels)
            {
                bool initializedRun = false;
                if (!m.enableGPUtest)
                {
                    continue;
                }
                // A maxFrame of -1 selects the command-line frame count; any other value, from a
                // MaxFrames line, replaces it for this model.
                if (m.maxFrame == -1)
                {
                    FrameCount = nbFrames;
                }
                else
                {
                    FrameCount = m.maxFrame;
                }
                // Open Solidworks for each model to ensure Solidworks is running with unchanging preference settings per model
                Initialize(true);
                // gpuTestCounter advances for every TestRun, skipped ones included, so each result
                // stays at the index of its TestRun. Skipped slots stay zero and are dropped from
                // the score file.
                int gpuTestCounter = 0;
                foreach (TestRun t in listRunsGPU)
                {
                    if (!t.Drawing)
                    {
                        // The model is opened on the first non-drawing test and kept open for the
                        // rest. A failed open leaves initializedRun false, so the next non-drawing
                        // test tries again.
                        if (!initializedRun)
                        {
                            bool success = InitializeRun(m, false);
                            if (!success)
                            {
                                WriteLog("Ignoring bad model:" + Path.GetFileName(m.modelPath));
                                gpuTestCounter++;
                                continue;
                            }
                            initializedRun = true;
                            // valid puts the model into the score file.
                            m.valid = true;
                        }

                        this.RealView = t.RealView;
                        // RealView tests are skipped for models whose measureRealView is off,
                        // which InitializeRun sets for large design review models.
                        if (this.RealView)
                        {
                            if (!m.measureRealView)
                            {
                                WriteLog("Skipping RealView test " + fsaaStr + " not supported " + t.name);
                                gpuTestCounter++;
                                continue;
                            }
                            this.RealViewAmbientOcclusion = t.AO;
                        }
                        else
                        {
                            this.RealViewAmbientOcclusion = t.AO;
                        }
                        this.ShadowsInShadedMode = t.Shadows;
                    }
                    else
                    {
                        if (!m.enableDRAWINGtest)
                        {
                            gpuTestCounter++;
                            continue;
                        }
                        // A drawing test always gets a fresh session with the drawing opened.
                        // initializedRun is cleared so a later model test reopens the assembly,
                        // which InitializeRun sees as a different path.
                        Deinitialize();
                        // Launch SolidWorks for drawing test case
                        Initialize(true);
                        bool success = InitializeRun(m, true);
                        initializedRun = false;
                        if (!success)
                        {
                            WriteLog("Ignoring bad drawing model:" + Path.GetFileName(m.modelPath));
                            gpuTestCounter++;
                            continue;
                        }
                        m.valid = true;
                    }
                    WriteLog("Running GPU test " + fsaaStr + " Start " + t.name);
                    // Storage is allocated on first use: one row per iteration and one slot per
                    // GPU run. Grab names share a single row across iterations, so later
                    // iterations overwrite earlier names.
                    if (m.timeResultGPU == null)
                        m.timeResultGPU = new double[nbIteration][];
                    if (m.GPUgrabNames == null)
                        m.GPUgrabNames = new string[listRunsGPU.Count];
                    if (m.timeResultGPU[iteration] == null)
                        m.timeResultGPU[iteration] = new double[listRunsGPU.Count];

                    RunGPU(m, (int)t.dm, t.name, true, t.Drawing, ref m.timeResultGPU[iteration][gpuTestCounter], ref m.GPUgrabNames[gpuTestCounter]);
                    gpuTestCounter++;
                    WriteLog("Running GPU test " + fsaaStr + " End " + t.name);
                }
                // The model's session is closed after all of its tests, and the next model starts
                // a new one.
                Deinitialize();
            }
        }

        /// <summary>
        /// Runs the external offline renderer on the model's .svpj scene and times the whole
        /// process from launch to exit. cpu adds -nogpu, hybrid passes no device switch, and plain
        /// GPU mode adds -nocpu. resultOut is zero if the scene is missing, the launch throws, or
        /// the expected image is absent afterwards. grabNameOut is set before any of those checks.
        /// </summary>
        private void runRayTraceVisualize(SynchronizationContext context, ModelBench m, bool cpu, bool hybrid, int framesInput, ref double resultOut, ref string grabNameOut)
        {
            String raytraceMsg;

            string tempJpg, imageName;
            string svpj = m.modelPath;
            // framesInput is scaled by 1000; every call shown passes 1, giving -frames 1000.
            int frames = 1000 * framesInput;
            if (cpu)
            {
                raytraceMsg = String.Format("CPU Ray Tracing #{0}", ++CPURayTraceRunCount);
                WriteLog("CPU raytracing model: " + svpj);
            }
            else
            {
                raytraceMsg = String.Format("GPU Ray Tracing #{0}", ++GPURayTraceRunCount);
                WriteLog("GPU raytracing model: " + svpj);
            }

            // Update the status display for the test that will run
            context.Send(delegate { BenchStatusForm.StatusWriteLine("Running Test: " + raytraceMsg + "..."); }, null);

            System.IO.Directory.CreateDirectory(m.grabPath);

            // Grab name: the file name of the model path, then 'Visualize' and a mode suffix.
            // Example: model path 'Models\car' in CPU mode gives 'carVisualizeCPU'.
            grabNameOut = Path.GetFileName(svpj) + "Visualize";

            if (cpu)
            {
                grabNameOut += "CPU";
            }
            else if(hybrid)
            {
                grabNameOut += "GPGPUhybrid";
            }
            else
            {
                grabNameOut += "GPGPU";
            }

            // The -out argument is tempJpg. The success check below looks for imageName instead, a
            // file of the same name inside a folder named after the grab, both under grabPath.
            tempJpg = m.grabPath + grabNameOut + ".jpg";
            string[] imagePathParts = { m.grabPath, grabNameOut, Path.DirectorySeparatorChar.ToString(), grabNameOut, ".jpg" };

            // Rename the Visualize results image name
            imageName = System.String.Concat(imagePathParts);

            // grabNameOut becomes the relative path 'carVisualizeCPU\carVisualizeCPU'.
            // outputTestResult appends '.jpg', which matches imageName relative to grabPath.
            grabNameOut += Path.DirectorySeparatorChar + grabNameOut;

            // The model path names the scene without its extension; '.svpj' is appended after the
            // path is resolved against the executable folder.
            if (!Path.IsPathRooted(svpj))
                svpj = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + svpj;
            svpj += ".svpj";

            if (!File.Exists(svpj))
            {
                WriteLog("File not found");
                resultOut = 0;
                // Benchmark does not exit on failed model load, but instead sets all tests to 0 and continues to write .xml
                return;
            }

            // Hide the renderer console window
            ProcessStartInfo start = new ProcessStartInfo();
            start.CreateNoWindow = false;
            start.UseShellExecute = false;
            start.FileName = SWvisualizeInstallDirectory + "\\offlinerendererconsole.exe";

            start.WindowStyle = ProcessWindowStyle.Hidden;
            if (cpu)
            {
                start.Arguments = "-nogpu";
                // With UseShellExecute false, the renderer inherits this process's environment.
                // The variable is set here for CPU runs and cleared once the renderer has run.
                Environment.SetEnvironmentVariable("CUDA_VISIBLE_DEVICES", "8,-1");
            }
            else if (hybrid)
            {
                start.Arguments = "";
            }
            else
            {
                start.Arguments = "-nocpu";
            }

            // Example argument string for a CPU run: '-nogpu -res 1024 1024  -file "<exe
            // folder>\Models\car.svpj" -out "<grabPath>carVisualizeCPU.jpg" -frames 1000'. A
            // hybrid run starts with a space, since its prefix is empty.
            start.Arguments += " -res 1024 1024 " + " -file \"" + svpj + "\" -out \"" + tempJpg + "\" -frames " + frames;
            WriteLog(start.Arguments);

            // The stopwatch spans process start, rendering and exit, so renderer startup is part
            // of the result.
            Stopwatch sw = Stopwatch.StartNew();

            try
            {
                // run and wait for program to exit before continuing
                using (Process p = Process.Start(start))
                {
                    p.WaitForExit();
                }
            }
            catch
            {
                WriteLog("Visualize failed to launch");
                resultOut = 0;
                // Benchmark does not exit on failed model load, but instead sets all tests to 0 and continues to write .xml
                return;
            }
            finally
            {
                // The finally block clears the variable on every path, including the early return
                // after a failed launch, so processes started later do not inherit it.
                if (cpu)
                {
                    Environment.SetEnvironmentVariable("CUDA_VISIBLE_DEVICES", "");
                }
            }
            sw.Stop();

            if (!File.Exists(imageName))
            {
                WriteLog("Visualize test was not successfull, no grab file in results " + imageName);
                resultOut = 0;
            }
            else
            {
                resultOut = sw.Elapsed.TotalSeconds;
            }
        }

        /// <summary>
        /// Times a single forced rebuild of the open model after resetting the view to shaded with
        /// RealView, shadows and ambient occlusion off, dimetric with perspective. The grab is
        /// optional per model. Without it the grab name is 'none', which outputTestResult writes
        /// without adding '.jpg'.
        /// </summary>
        public void RunCPUrebuild(SynchronizationContext context, ModelBench m, ref double resultOut, ref string grabNameOut)
        {
            // The CPU tests all start from the same shaded, non-RealView dimetric view so that
            // screenshots are comparable.
            modelView.DisplayMode = (int)swViewDisplayMode_e.swViewDisplayMode_Shaded;
            modelDoc.Extension.ViewDisplayRealView = false;
            // Disable shadows and ambient occlusion when running with realview disabled
            this.sldWorks.SetUserPreferenceToggle(131, false);
            this.sldWorks.SetUserPreferenceToggle(485, false);
            modelDoc.ShowNamedView2(string.Empty, (int)swStandardViews_e.swDimetricView);
            modelDoc.ViewZoomtofit2();
            modelView.AddPerspective();
            modelView.ZoomByFactor(1.4);

            modelDoc.GraphicsRedraw2();

            context.Send(delegate { BenchStatusForm.StatusWriteLine(String.Format("Running Test: CPU Rebuild #{0}...", ++RebuildRunCount)); }, null);

            // The timer covers only ForceRebuild3; the view setup and status update above are
            // excluded.
            Stopwatch sw1 = Stopwatch.StartNew();

            WriteLog("Rebuilding #0");
            modelDoc.ForceRebuild3(false);
            sw1.Stop();

            if (m.cpuScreenGrab)
            {
                grabNameOut = Path.GetFileName(currentModelPath)+ "cpuRebuild";
                if(!grabScreen(m, grabNameOut))
                {
                    resultOut = 0;
                    return;
                }
            }
            else
            {
                grabNameOut = "none";
            }

            resultOut = sw1.Elapsed.TotalSeconds;
        }

        /// <summary>
        /// Times combining all solid bodies of the open part into one, then deletes the new feature
        /// so the part returns to its earlier state for the tests that follow. The open document
        /// must be a part, because it is cast to PartDoc. A part with no solid bodies gives a zero
        /// result.
        /// </summary>
        public void RunBooleanAddCPU(SynchronizationContext context, ModelBench m, ref double resultOut, ref string grabNameOut)
        {
            modelView.DisplayMode = (int)swViewDisplayMode_e.swViewDisplayMode_Shaded;
            modelDoc.Extension.ViewDisplayRealView = false;
            this.sldWorks.SetUserPreferenceToggle(131, false);
            this.sldWorks.SetUserPreferenceToggle(485, false);
            modelDoc.ShowNamedView2(string.Empty, (int)swStandardViews_e.swDimetricView);
            modelDoc.ViewZoomtofit2();
            modelView.AddPerspective();
            modelView.ZoomByFactor(1.4);

            modelDoc.GraphicsRedraw2();

            context.Send(delegate { BenchStatusForm.StatusWriteLine(String.Format("Running Test: CPU Boolean #{0}...", ++BooleanCPURunCount)); }, null);

            SelectionMgr selection = (SelectionMgr)modelDoc.SelectionManager;
            SelectData selectData = selection.CreateSelectData();
            FeatureManager featureMgr = modelDoc.FeatureManager;
            ModelDocExtension modelDocExt = modelDoc.Extension;
            PartDoc partDoc;
            object[] bodies = null;

            partDoc = ((PartDoc)(modelDoc));
            // All solid bodies are selected as a group, then each one is selected again by its id
            // with append set and mark 2. The combine feature is inserted against this selection.
            bodies = (object[])partDoc.GetBodies(((int)(swBodyType_e.swSolidBody)));
            modelDocExt.MultiSelect2(bodies, true, null);

            if (bodies != null)
            {
                Body2 body;
                string bodyName;

                for (int bodyIndex = 0; bodyIndex <= bodies.Length - 1; bodyIndex = bodyIndex + 1)
                {
                    body = ((Body2)(bodies[bodyIndex]));
                    bodyName = body.GetSelectionId();
                    bool status;
                    status = modelDocExt.SelectByID2(bodyName, "SOLIDBODY", 0, 0, 0, true, 2, null, 0);
                }

                // Only InsertCombineFeature runs inside this timer. Reading the definition and
                // deleting the feature happen after the stopwatch stops.
                Stopwatch sw1 = Stopwatch.StartNew();
                Feature myFeature;
                CombineBodiesFeatureData combBodyData = null;
                bool doSelection;

                // Creates body addition feature with body options
                myFeature = ((Feature)(featureMgr.InsertCombineFeature(15903, null, null)));
                sw1.Stop();

                // AccessSelections and ReleaseSelectionAccess are called as a pair on the feature
                // definition.
                combBodyData = ((CombineBodiesFeatureData)(myFeature.GetDefinition()));
                doSelection = combBodyData.AccessSelections(modelDoc, null);

                // Allow Solidworks to perform selection into feature
                combBodyData.ReleaseSelectionAccess();

                string boolFeatureName;
                bool selection1;
                boolFeatureName = myFeature.Name;
                // Selecting the new feature by name and deleting it undoes the combine before the
                // grab, so the screenshot and later tests see the original bodies.
                selection1 = modelDocExt.SelectByID2(boolFeatureName, "BODYFEATURE", 0, 0, 0, false, 0, null, 0);
                modelDoc.EditDelete();

                WriteLog("Boolean time: " + sw1.Elapsed.TotalSeconds);

                if (m.cpuScreenGrab)
                {
                    grabNameOut = Path.GetFileName(currentModelPath) + "booleanAdd";
                    if (!grabScreen(m, grabNameOut))
                    {
                        resultOut = 0;
                        return;
                    }
                }
                else
                {
                    grabNameOut = "none";
                }

                resultOut = sw1.Elapsed.TotalSeconds;
            }
            else
            {
                resultOut = 0;
            }
        }

        /// <summary>
        /// Times the creation of a mass property object through the document extension, after the
        /// standard view reset. It follows the same grab and zero-result rules as the other CPU
        /// tests.
        /// </summary>
        public void RunCPUMassProperties(SynchronizationContext context, ModelBench m, ref double resultOut, ref string grabNameOut)
        {
            modelView.DisplayMode = (int)swViewDisplayMode_e.swViewDisplayMode_Shaded;
            modelDoc.Extension.ViewDisplayRealView = false;
            this.sldWorks.SetUserPreferenceToggle(131, false);
            this.sldWorks.SetUserPreferenceToggle(485, false);
            modelDoc.ShowNamedView2(string.Empty, (int)swStandardViews_e.swDimetricView);
            modelDoc.ViewZoomtofit2();
            modelView.AddPerspective();
            modelView.ZoomByFactor(1.4);

            modelDoc.GraphicsRedraw2();

            context.Send(delegate { BenchStatusForm.StatusWriteLine(String.Format("Running Test: CPU MassPorps #{0}...", ++MassPropsCPURunCount)); }, null);

            ModelDocExtension objExt = modelDoc.Extension;
            MassProperty2 massProps = (MassProperty2)(objExt.CreateMassProperty2());
            // Only the second CreateMassProperty2 call is inside the timer.
            Stopwatch sw1 = Stopwatch.StartNew();
            massProps = (MassProperty2)(objExt.CreateMassProperty2());
            sw1.Stop();

            WriteLog("Massprop time: " + sw1.Elapsed.TotalSeconds);

            if (m.cpuScreenGrab)
            {
                grabNameOut = Path.GetFileName(currentModelPath) + "massProp";
                if (!grabScreen(m, grabNameOut))
                {
                    resultOut = 0;
                    return;
                }
            }
            else
            {
                grabNameOut = "none";
            }

            resultOut = sw1.Elapsed.TotalSeconds;
        }
        /// <summary>
        /// Times saving a copy of the open model as STEP into the results folder, retrying once if
        /// SaveAs3 throws. A second throw closes SolidWorks and ends the benchmark. The view is
        /// reset like the other CPU tests, but without the final 1.4 zoom. app supplies the results
        /// directory, and the caller shown passes the same instance.
        /// </summary>
        public void RunCPUconvert(ref Benchmark app, SynchronizationContext context, ModelBench m, ref double resultOut, ref string grabNameOut)
        {
            modelView.DisplayMode = (int)swViewDisplayMode_e.swViewDisplayMode_Shaded;
            modelDoc.Extension.ViewDisplayRealView = false;
            this.sldWorks.SetUserPreferenceToggle(131, false);
            this.sldWorks.SetUserPreferenceToggle(485, false);
            modelDoc.ShowNamedView2(string.Empty, (int)swStandardViews_e.swDimetricView);
            modelDoc.ViewZoomtofit2();
            modelView.AddPerspective();

            modelDoc.GraphicsRedraw2();

            context.Send(delegate { BenchStatusForm.StatusWriteLine(String.Format("Running Test: CPU Conversion #{0}...", ++ConvertRunCount)); }, null);

            string dir = app.resultsDirectory + "\\";
            Stopwatch sw1 = Stopwatch.StartNew();
            WriteLog("converting to STEP");

            // tries = 2 allows the first attempt plus one retry, and the retry's time stays inside
            // the stopwatch.
            int tries = 2;
            while (true)
            {
                try
                {
                    // The Copy option writes the STEP file without making it the open document, so
                    // later tests keep working on the original model.
                    modelDoc.SaveAs3(dir + "temp.STEP", (int)swSaveAsVersion_e.swSaveAsCurrentVersion, (int)swSaveAsOptions_e.swSaveAsOptions_Copy);
                }
                catch
                {
                    tries = tries - 1;
                    if (tries == 0)
                    {
                        WriteLog("converting to STEP FAILED");
                        Deinitialize();
                        throw new Exception("STEP operation did not complete exiting benchmark");
                    }
                    WriteLog("converting to STEP failed, trying again");
                    continue;
                }
                break;
            }

            WriteLog("Convert complete");
            sw1.Stop();

            // File.Delete does not throw for a file that does not exist, so deleting names that
            // were never written has no effect.
            File.Delete(dir + "temp.STL");
            File.Delete(dir + "temp.IGEST");
            File.Delete(dir + "temp.STEP");

            if (m.cpuScreenGrab)
            {
                grabNameOut = Path.GetFileName(currentModelPath) + "convert";
                if (!grabScreen(m, grabNameOut))
                {
                    resultOut = 0;
                    return;
                }
            }
            else
            {
                grabNameOut = "none";
            }

            resultOut = sw1.Elapsed.TotalSeconds;
        }

        /// <summary>
        /// Loads the simulation add-in from the install folder, takes the first study of the active
        /// document, meshes it and runs the analysis, timing mesh and analysis together.
        /// licenseCheck selects one of two fixed mesh argument sets, and Main passes false. A
        /// missing add-in, study or mesh, or a nonzero return code, gives a zero result.
        /// </summary>
        public void RunCPUsimulate(SynchronizationContext context, bool licenseCheck, ModelBench m, ref double resultOut, ref string grabNameOut)
        {
            WriteLog("CPU Simulate");

            // The counter is incremented here and reused unchanged in the 'Running' message below,
            // so both lines show the same run number.
            context.Send(delegate { BenchStatusForm.StatusWriteLine(String.Format("Configuring Test: CPU Simulation #{0}...", ++SimulateRunCount)); }, null);

            // Set Real View and ambient occlusion up for maintaining recorded benchmark settings to be consistent
            modelDoc.Extension.ViewDisplayRealView = false;
            this.sldWorks.SetUserPreferenceToggle(131, false);
            this.sldWorks.SetUserPreferenceToggle(485, false);

            modelDoc.ShowNamedView2(string.Empty, (int)swStandardViews_e.swDimetricView);
            modelDoc.ViewZoomtofit2();
            modelDoc.GraphicsRedraw2();

            // Check if add-in is loaded
            int bLoaded;
            CwAddincallback swAddin = null;
            CosmosWorks cosmosWorks = null;

            string swAddinPath;

            // The add-in path is built from SWinstallDirectory. The value LoadAddIn returns is not
            // examined; only GetAddInObject below decides whether the test runs.
            swAddinPath = this.SWinstallDirectory + "\\Simulation\\cosworks.dll";
            bLoaded = this.sldWorks.LoadAddIn(swAddinPath);

            swAddin = this.sldWorks.GetAddInObject("SldWorks.Simulation");

            if (swAddin == null)
            {
                WriteLog("Simulation not run - No Simulation add-in found or Solidworks 2024 may not be the most recently installed version.");
                resultOut = 0;
                return;
            }

            // Retrieve pointer to CosmosWorks object
            cosmosWorks = swAddin.CosmosWorks;
            if (cosmosWorks == null)
            {
                WriteLog("No COSMOSWORKS object");
                resultOut = 0;
                return;
            }

            // Get active document and study manager
            CWModelDoc swDoc;
            swDoc = cosmosWorks.ActiveDoc;
            CWStudyManager swStudyMgr;
            swStudyMgr = swDoc.StudyManager;

            // Get study pointer
            CWStudy swStudy;
            // Study index 0 is the first study of the model; a model with no study gives a zero
            // result.
            swStudy = swStudyMgr.GetStudy(0);
            if (swStudy == null)
            {
                WriteLog("No study");
                resultOut = 0;
                return;
            }
            WriteLog("Name of study: " + swStudy.Name);

            // Cast Mesh
            CWMesh swMesh;
            swMesh = swStudy.Mesh;

            if (swMesh == null)
            {
                WriteLog("No mesh");
                resultOut = 0;
                return;
            }

            modelDoc.GraphicsRedraw2();

            WriteLog("start simulate");

            context.Send(delegate { BenchStatusForm.StatusWriteLine(String.Format("Running Test: CPU Simulation #{0}...", SimulateRunCount)); }, null);

            Stopwatch sw1 = Stopwatch.StartNew();

            // Creating a fast mesh
            int hr;

            // licenseCheck picks between two fixed argument sets for CreateMesh, and the values
            // are passed through as given.
            if(!licenseCheck)
            {
                hr = swStudy.CreateMesh(2, 0.025, 0.00125);
            }
            else
            {
                hr = swStudy.CreateMesh(1, 1, 1);
            }

            // A nonzero return from CreateMesh or RunAnalysis ends the test with a zero result and
            // no grab.
            if (hr != 0)
            {
                WriteLog("Mesh failed; check error code " + hr);
                resultOut = 0;
                return;
            }

            WriteLog("CreateMesh sucessful");

            // Run analysis
            hr = swStudy.RunAnalysis();
            if (hr != 0)
            {
                WriteLog("Mesh failed; check error code " + hr);
                resultOut = 0;
                return;
            }

            WriteLog("Analysis sucessful");

            // The timer stops only after the analysis finishes, so the result is mesh time plus
            // solve time.
            sw1.Stop();

            WriteLog("end simulate");

            modelDoc.GraphicsRedraw2();

            if (m.cpuScreenGrab)
            {
                grabNameOut = Path.GetFileName(currentModelPath) + "simulate";
                if (!grabScreen(m, grabNameOut))
                {
                    resultOut = 0;
                    return;
                }
            }
            else
            {
                grabNameOut = "none";
            }

            resultOut = sw1.Elapsed.TotalSeconds;
        }

        /// <summary>
        /// Writes one line prefixed with the current local time. runLog has AutoFlush on, so each
        /// line reaches the file at once. It can only be called after Main has created runLog.
        /// </summary>
        public static void WriteLog(string line)
        {
            runLog.WriteLine("{0} - {1}", DateTime.Now, line);
        }

        /// <summary>
        /// Parses the comma-separated model list. Blank lines and lines starting with '#' are
        /// skipped. ITERATION and ADDRUN lines apply to the whole run. MaxFrames, CPU, GPU,
        /// SIMULATE, DRAWING, LargeDesignReview, MASSPROP, BOOLADD and GPURAYTRACE lines change the
        /// most recently added model, so they must follow a model line. Any other line is a new
        /// model path.
        /// </summary>
        private void ReadInputFile(string modelList, ref int nbIteration, ref Runs listRunsGPU, ref Runs listRunsCPU, ref Runs listRunsGPGPU, ref Models listModels, string modelPath, bool noCpuTest, bool noGPUtest, bool fsaa, string grabPath)
        {
            using (StreamReader file = new StreamReader(modelList))
            {
                string line;
                string[] list;
                ModelBench m = null;
                int lineNb = 0;

                while ((line = file.ReadLine()) != null)
                {
                    lineNb++;
                    if (line.Length == 0 || line[0] == '#')
                        continue;

                    list = line.Split(new char[] { ',' });
                    int n = list.GetLength(0);

                    // A line of a single character is ignored.
                    if (line.Length == 1 || n < 1)
                        continue;

                    // Read test parameters
                    if (n == 2 && list[0] == "ITERATION")
                    {
                        // Parse ITERATION
                        nbIteration = int.Parse(list[1]);
                        // Values below 1 are raised to 1. int.Parse throws on a non-numeric count,
                        // which aborts the run.
                        if (nbIteration < 1)
                            nbIteration = 1;
                        continue;
                    }
                    else
                    if (list[0] == "GPURAYTRACE")
                    {
                        // GPURAYTRACE matches with any number of fields and flags the current
                        // model for the GPGPU phase.
                        m.measureGPGPUvisualize = true;
                        continue;
                    }
                    else
                    if (n > 1 && list[0] == "ADDRUN")
                    {
                        // Parse additionals runs
                        TestRun t = new TestRun();
                        // gpuTest is set by the display-mode, RealView, shadow, AO and drawing
                        // tokens. Filing below: any CPU token puts the run in the CPU list even
                        // when GPU tokens are present. Otherwise gpuTest selects the GPU list, and
                        // runs with neither kind, such as 'ADDRUN,GPURAYTRACEvisualize', go to the
                        // GPGPU list.
                        bool gpuTest = false;
                        // Tokens are applied left to right and each one appends to the name.
                        // Example: 'ADDRUN,SH,REALVIEW,AO' gives name 'Shaded_RealView_AO',
                        // display mode Shaded and bit field SH|REALVIEW|AO. Unknown tokens are
                        // ignored, and when several display modes appear, the last one sets dm.
                        for (int i = 1; i < n; i++)
                        {
                            if (list[i] == "SH")
                            {
                                t.name += "Shaded";
                                t.dm = DisplayMode.Shaded;
                                t.DmB |= DisplayModeBitField.SH;
                                gpuTest = true;
                            }
                            else
                            if (list[i] == "SHE")
                            {
                                t.name += "ShadedWithEdges";
                                t.dm = DisplayMode.ShadedWithEdges;
                                t.DmB |= DisplayModeBitField.SHE;
                                gpuTest = true;
                            }
                            else
                            if (list[i] == "HLG")
                            {
                                t.name += "HiddeLinesGrayed";
                                t.dm = DisplayMode.HiddenLinesGrayed;
                                t.DmB |= DisplayModeBitField.HLG;
                                gpuTest = true;
                            }
                            else
                            if (list[i] == "HLR")
                            {
                                t.name += "HiddenLinesRemoved";
                                t.dm = DisplayMode.HiddenLinesRemoved;
                                t.DmB |= DisplayModeBitField.HLR;
                                gpuTest = true;
                            }
                            else
                            if (list[i] == "WF")
                            {
                                t.name += "Wireframe";
                                t.dm = DisplayMode.Wireframe;
                                t.DmB |= DisplayModeBitField.WF;
                                gpuTest = true;
                            }
                            else
                            if (list[i] == "REALVIEW")
                            {
                                t.RealView = true;
                                t.name += "_RealView";
                                t.DmB |= DisplayModeBitField.REALVIEW;
                                gpuTest = true;
                            }
                            else
                            if (list[i] == "SHADOW")
                            {
                                t.Shadows = true;
                                t.name += "_Shadow";
                                t.DmB |= DisplayModeBitField.SHADOW;
                                gpuTest = true;
                            }
                            else
                            if (list[i] == "AO")
                            {
                                t.AO = true;
                                t.name += "_AO";
                                t.DmB |= DisplayModeBitField.AO;
                                gpuTest = true;
                            }
                            else
                            if (list[i] == "DRAWING")
                            {
                                t.Drawing = true;
                                t.name += "Drawing";
                                gpuTest = true;
                            }
                            else
                            if (list[i] == "CPURENDER")
                            {
                                t.CPUrender = true;
                                t.name += "CPU Raytrace";
                            }
                            else
                            if (list[i] == "CPUTESS")
                            {
                                t.CPUrebuild = true;
                                t.name += "CPU Rebuild";
                            }
                            else
                            if (list[i] == "CPUSIMULATE")
                            {
                                t.CPUsimulate = true;
                                t.name += "CPU Simulate";
                            }
                            else
                            if (list[i] == "CPUCONVERT")
                            {
                                t.CPUconvert = true;
                                t.name += "CPU Convert";
                            }
                            else
                            if (list[i] == "GPURAYTRACEvisualize")
                            {
                                t.GPUvisualize = true;
                                t.name += "GPGPU Visualize";
                            }
                            else
                            if (list[i] == "GPURAYTRACEvisualizeHybrid")
                            {
                                t.GPUvisualizeHybrid= true;
                                t.name += "GPGPU Visualize Hybrid";
                            }
                            else
                            if (list[i] == "CPUBOOLADD")
                            {
                                t.CPUbooleanAdd = true;
                                t.name += "CPU Boolean Addition";
                            }
                            else
                            if (list[i] == "CPUMASSPROP")
                            {
                                t.CPUmassProp = true;
                                t.name += "CPU Mass Properties";
                            }
                        }
                        // Set FSAA parameters if needed
                        if (measureFsaa && gpuTest)
                        {
                            t.FSAA = true;
                            t.DmB |= DisplayModeBitField.FSAA;
                        }

                        // Store the video test
                        if (t.CPUrender || t.CPUrebuild || t.CPUsimulate|| t.CPUconvert || t.CPUbooleanAdd ||t.CPUmassProp)
                            listRunsCPU.Add(t);
                        else if (gpuTest)
                            listRunsGPU.Add(t);
                        else
                            listRunsGPGPU.Add(t);
                        continue;
                    }
                    else
                    if (n == 2 && list[0] == "MaxFrames")
                    {
                        // Parse MaxFrames
                        m.maxFrame = int.Parse(list[1]);
                        continue;
                    }
                    else
                    if (n == 2 && list[0] == "CPU")
                    {
                        // 'CPU,NO' disables the model's CPU tests; any other value enables them
                        // only while -nocpu is off. With -nocpu on, the line leaves the chain
                        // without effect rather than becoming a model path.
                        if (list[1] == "NO")
                        {
                            m.enableCPUtest = 0;
                            continue;
                        }
                        else
                        {
                            if (!noCpuTest)
                            {
                                m.enableCPUtest = 1;
                                continue;
                            }
                        }
                    }
                    else
                    if (n == 2 && list[0] == "GPU")
                    {
                        // Only 'GPU,NO' changes anything; other values leave the model's GPU
                        // setting as it was.
                        if (list[1] == "NO")
                        {
                            m.enableGPUtest = false;
                            continue;
                        }
                    }
                    else
                    if (n == 2 && list[0] == "SIMULATE")
                    {
                        // SIMULATE is enabled only by 'YES' with -nocpu off; every other value
                        // disables it.
                        if (list[1] == "YES" && !noCpuTest)
                        {
                            m.enableSIMULATEtest = true;
                            continue;
                        }
                        else
                        {
                            m.enableSIMULATEtest = false; continue;
                        }
                    }
                    else
                    if (n == 2 && list[0] == "DRAWING")
                    {
                        // 'DRAWING,YES' enables the drawing test unless -nogpu is set; other
                        // values leave it unchanged.
                        if (list[1] == "YES" && !noGPUtest)
                        {
                            m.enableDRAWINGtest = true;
                            continue;
                        }
                    }
                    else
                    if (n == 1 && list[0] == "LargeDesignReview")
                    {
                        m.largeDesignReview = true; continue;
                    }
                    else
                    if (n == 2 && list[0] == "MASSPROP")
                    {
                        // 'MASSPROP,YES' and 'BOOLADD,YES' set their flag to the opposite of
                        // -nocpu; other values are ignored.
                        if (list[1] == "YES")
                            m.enableCPUMASSPROPtest = !noCpuTest;
                        continue;
                    }
                    else
                     if (n == 2 && list[0] == "BOOLADD")
                    {
                        if (list[1] == "YES")
                            m.enableCPUBOOLADDtest = !noCpuTest;
                        continue;
                    }
                    else
                    {
                        // Not a test parameter *create a new model*
                        ModelBench newModel = new ModelBench();
                        // The model path is the -d folder, then '/', then the line as written with
                        // no extension, which InitializeRun adds later. grabPath gets a trailing
                        // backslash because grabScreen appends names to it directly.
                        newModel.modelPath = modelPath + "/" + line;
                        newModel.grabPath = grabPath + "\\";

                        // -nocpu and -nogpu switch off the new model's flags here, and the keyword
                        // lines that follow check the same switches before enabling anything.
                        listModels.Add(newModel);
                        newModel.valid = false;
                        if (noCpuTest)
                        {
                            newModel.enableCPUtest = 0;
                            newModel.enableSIMULATEtest = false;
                        }

                        if (noGPUtest)
                        {
                            newModel.enableGPUtest = false;
                            newModel.enableDRAWINGtest = false;
                        }
                        // The new model becomes the target of the keyword lines that follow it.
                        m = newModel;
                    }
                }
            }
        }

        /// <summary>
        /// Warm-up run on a teapot part: opens it, turns RealView and shadows on and ambient
        /// occlusion off, and performs one GPU mode transition and screen grab without movement.
        /// Its timings go to a ModelBench that is never written to the score file. A missing model
        /// only logs and returns, but a RealView refusal throws from InitializeRun.
        /// </summary>
        public static void TeapotTest(ref Benchmark app, SynchronizationContext context)
        {
            app.FrameCount = 10;
            ModelBench m = new ModelBench();

            // Relative path, resolved by InitializeRun against the executable folder. It already
            // has an extension, so none is added.
            m.modelPath = "..\\SWModels\\TeapotOIT\\teapot.sldprt";
            m.grabPath = app.resultsDirectory + "\\";

            bool success = app.InitializeRun(m, false);
            
            if (!success)
            {
                WriteLog("Ignoring bad model Teapot OIT");
                return;
            }
            app.RealView = true;
            app.RealViewAmbientOcclusion = false;
            app.ShadowsInShadedMode = true;
            double resultOut = 0;
            string grabNameOut = "";
            // moveModel is false, so RunGPU returns zero after the view change and grab, and the
            // movement passes that read FrameCount are not reached.
            app.RunGPU(m, (int)DisplayMode.Shaded, "TeapotOIT_test", false, false, ref resultOut, ref grabNameOut);
        }

        /// <summary>
        /// Writes 1 or 0 as a DWORD under the current user's SolidWorks performance key. Main
        /// writes it before the first session starts and writes 1 again at the end when -oldpipe
        /// had set 0.
        /// </summary>
        private static void setBoost(bool boostMode)
        {
            int boost = boostMode ? 1 : 0;
            Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\Solidworks\SOLIDWORKS 2024\Performance", "Use Performance Pipeline 2024", boost);
        }

        /// <summary>
        /// Writes one TestCase element. A time of exactly zero writes nothing, which is how failed
        /// and skipped tests are left out. The grab name 'none' is written as is, and any other
        /// name gets '.jpg' appended. Element text is escaped with SecurityElement.Escape.
        /// </summary>
        private static void outputTestResult(StreamWriter file, string testType, string name, double time, double weighting, string grabName)
        {
            // A zero result implies the task was not able to run and produce a screen grab
            if (time == 0)
                return;

            file.WriteLine("  <TestCase TestType=\"" + testType + "\">");
            file.WriteLine("     <Name>" + System.Security.SecurityElement.Escape(name) + "</Name>");
            file.WriteLine("     <Time>" + time + "</Time>");
            file.WriteLine("     <Weighting>" + weighting + "</Weighting>");
            if (grabName != "none")
            {
                grabName += ".jpg";
            }
            file.WriteLine("     <GrabName>" + System.Security.SecurityElement.Escape(grabName) + "</GrabName>");
            file.WriteLine("  </TestCase>");
        }
        /// <summary>
        /// Small top-left status window holding a read-only, scrolling text box. With ControlBox
        /// off it has no close button, and it is closed by setting DialogResult at the end of Main.
        /// </summary>
        public class StatusForm : Form
        {
            public TextBox statusTextBox;

            public StatusForm()
            {
                this.Text = "ObmeRex for Solidworks 2024";

                MaximizeBox = false;
                MinimizeBox = false;
                ControlBox = false;
                ShowIcon = false;
                TopMost = true;

                FormBorderStyle = FormBorderStyle.FixedSingle;
                StartPosition = FormStartPosition.Manual;
                Location = new Point(0, 0);
                Size = new Size(400, 280);

                statusTextBox = new TextBox();

                statusTextBox.WordWrap = true;
                statusTextBox.Multiline = true;
                statusTextBox.ReadOnly = true;
                statusTextBox.ScrollBars = ScrollBars.Vertical;
                statusTextBox.Location = new Point(5, 5);
                statusTextBox.Width = 384;
                statusTextBox.Height = 242;

                Controls.Add(statusTextBox);
            }

            /// <summary>
            /// Prefixes each message with the local time in brackets and ends it with CRLF.
            /// </summary>
            public void StatusWriteLine(string message) => StatusWrite(string.Format("[{0}] {1}\r\n", DateTime.Now, message));

            /// <summary>
            /// Callable from any thread: off the form's thread it queues itself with BeginInvoke
            /// and returns at once, and on the form's thread it appends the text and repaints.
            /// </summary>
            public void StatusWrite(string message)
            {
                if (statusTextBox.InvokeRequired)
                {
                    statusTextBox.BeginInvoke(new MethodInvoker(() => { StatusWrite(message); }));
                }
                else
                {
                    statusTextBox.AppendText(message);
                    statusTextBox.Refresh();
                }
            }
        }
        // Status window shown while benchmark is running.
        private static StatusForm BenchStatusForm;

        /// <summary>
        /// Entry point: starts the status window, parses arguments, runs the warm-up, runs the GPU,
        /// CPU and GPGPU phases in that order and writes the XML scores. Arguments read: -l model
        /// list (required), -log, -s score file, -d model folder, -g grab folder, -f frames (500),
        /// -r rebuild count (20), -fsaa, -all, -nocpu, -nogpu, -notop, -cfg, -oldpipe and
        /// -installDir.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // https://stackoverflow.com/a/43228094
            // Kick off GUI logging statements
            var context = SynchronizationContext.Current ?? new SynchronizationContext();
            // With no current context, the base SynchronizationContext runs Send callbacks
            // synchronously on the calling thread. So the new thread creates the form and blocks
            // in ShowDialog. Later Send calls from the main thread run inline there and reach the
            // form through StatusWrite's BeginInvoke.
            Thread displayThread = new Thread(() => context.Send(delegate{
                BenchStatusForm = new StatusForm();
                // Write status to the internal status message window box
                BenchStatusForm.StatusWriteLine("Starting ObmeRex for Solidworks 2024...");

                BenchStatusForm.StatusWriteLine("Configuring Benchmark...");
                BenchStatusForm.ShowDialog();
            }, null));
            displayThread.Start();
            // End GUI logging

            CommandLine.Utility.Arguments CommandLine = new CommandLine.Utility.Arguments(args);

            string logFilePath = CommandLine["log"];
            // The default log is RunLog.txt in the working directory, and the log's folder also
            // becomes resultsDirectory.
            if (logFilePath == null) logFilePath = Path.GetFullPath("RunLog.txt");
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(logFilePath));
            runLog = new StreamWriter(logFilePath);
            runLog.AutoFlush = true;

            bool useOldPipeline = false;

            Benchmark app = new Benchmark();
            app.resultsDirectory = Path.GetDirectoryName(logFilePath);
            string scoreFilePath = CommandLine["s"];
            if (scoreFilePath == null) scoreFilePath = Path.GetFullPath("Score.txt");
            WriteLog("Starting Test");

            string modelList = CommandLine["l"];
            if (modelList == null)
            {
                // -l is mandatory; there is no default model list.
                throw new Exception("must set model list");
            }
            string modelPath = CommandLine["d"];
            string grabPath = CommandLine["g"];
            // Without -g the grabs go to the results directory, beside the warm-up's own grab.
            if (grabPath == null) grabPath = app.resultsDirectory;
            int nbframe = 500;
            string nbf = CommandLine["f"];
            // int.Parse throws on a non-numeric -f or -r value.
            if (nbf == null) nbframe = 500; else nbframe = int.Parse(nbf);
            int rebuildCount = 20;
            string nbr = CommandLine["r"];
            if (nbr == null) rebuildCount = 20; else rebuildCount = int.Parse(nbr);
            // These flags switch on from the argument's presence alone; any value given is
            // ignored.
            bool FSAA = CommandLine["fsaa"] != null;
            app.measureFsaa = FSAA;
            bool allTests = CommandLine["all"] != null;
            bool noCpuTest = CommandLine["nocpu"] != null;
            bool noGPUtest = CommandLine["nogpu"] != null;
            if (CommandLine["notop"] != null)
            {
                app.forceTop = false;
            }
            string cfg_f = CommandLine["cfg"];
            string oldpipe_f = CommandLine["oldpipe"];
            // When given, the folder skips the registry search in solidworksRegistryInit, and
            // Visualize is looked for beside it.
            app.SWinstallDirectory = CommandLine["installDir"];
            Models listModels;
            Runs listRunsCPU;
            Runs listRunsGPU;
            Runs listRunsGPGPU;
            int nbIteration;
            int nbLigne = 0;
            // Counting lines first makes a missing or empty list fail before any SolidWorks
            // session starts. StreamReader throws on a missing file, and an empty file throws
            // below.
            using (StreamReader file = new StreamReader(modelList))
            {
                string line;
                while ((line = file.ReadLine()) != null)
                    nbLigne++;
            }
            if (nbLigne == 0)
                throw new Exception("model list empty or model list file not found.");
            listModels = new Models();
            listRunsGPU = new Runs();
            listRunsCPU = new Runs();
            listRunsGPGPU = new Runs();
            nbIteration = 1;

            // The pipeline value is written before the warm-up session, so every session in the
            // run starts with it.
            if (oldpipe_f != null)
            {
                setBoost(false);
                useOldPipeline = true;
            }
            else
            {
                setBoost(true);
            }

            // Warm-up session. Initialize also runs solidworksRegistryInit, which sets the
            // Visualize folder that is checked after the warm-up.
            app.Initialize(true);

            // Start graphics card warmup application to enable boost performance and prevent
            // automatic media adaptation from beginning the shading sequence in lower power mode
            // due to workload inadequacy for causing boost mode to manifest.
            TeapotTest(ref app, context);

            // After this call the Visualize folder is known. A missing renderer sets noCpuTest
            // before the list is read, so CPU keyword lines in the list cannot enable CPU tests
            // again.
            app.Deinitialize();

            // Disable CPU tests if the Visualize offline renderer is not available.
            if (!File.Exists(app.SWvisualizeInstallDirectory + "\\offlinerenderer.exe"))
            {
                WriteLog("Visualize not found.. disabling CPU and GPGPU tests");
                WriteLog(app.SWvisualizeInstallDirectory + "\\offlinerenderer.exe NOT FOUND");
                noCpuTest = true;
                app.useVisualize = false;
            }

            app.ReadInputFile(modelList, ref nbIteration, ref listRunsGPU, ref listRunsCPU, ref listRunsGPGPU, ref listModels, modelPath, noCpuTest, noGPUtest, FSAA, grabPath);
            // aaMode is set before runAllGPUtests because each Initialize inside it writes the
            // mode to SolidWorks: full-scene with -fsaa, edges and sketches otherwise.
            if (listRunsGPU.Count > 0)
            {
                if (app.IsRunning())
                {
                    app.Deinitialize();
                }
                if (FSAA)
                {
                    app.aaMode = AntiAliasing.FullScene;
                }
                else
                {
                    app.aaMode = AntiAliasing.EdgesAndSketches;
                }
                app.RebuildCount = rebuildCount;

                // Update the status display
                context.Send(delegate { BenchStatusForm.StatusWriteLine("Running GPU Tests..."); }, null);

                // Each iteration reruns every GPU test and stores its results in row i, but only
                // row 0 is written to the score file.
                for (int i = 0; i < nbIteration; i++)
                {
                    app.runAllGPUtests(FSAA, nbframe, listModels, ref listRunsGPU, i, nbIteration);
                }
            }

            if (listRunsCPU.Count > 0)
            {
                for (int i = 0; i < nbIteration; i++)
                {
                    foreach (ModelBench m in listModels)
                    {
                        // A model is skipped only when all four CPU-side flags are off. Otherwise
                        // it gets a fresh non-graphics session, and every CPU run is offered to
                        // it.
                        if (m.enableCPUtest == 0 &&
                             m.enableCPUBOOLADDtest == false &&
                             m.enableCPUMASSPROPtest == false &&
                             m.enableSIMULATEtest == false)
                            continue;

                        context.Send(delegate { BenchStatusForm.StatusWriteLine("Loading Model for CPU Tests..."); }, null);

                        // CPU sessions always use edges-and-sketches anti-aliasing, whatever -fsaa
                        // says, and Initialize applies it on start.
                        app.aaMode = AntiAliasing.EdgesAndSketches;

                        app.FrameCount = nbframe;
                        app.RebuildCount = rebuildCount;
                        app.Initialize(false);

                        // The model is opened once per session and every CPU run reuses it. A
                        // failed open closes the session and skips the model for this iteration.
                        bool success = app.InitializeRun(m, false);
                        if (!success)
                        {
                            WriteLog("Ignoring bad model:" + Path.GetFileName(m.modelPath));
                            app.Deinitialize();
                            continue;
                        }

                        m.valid = true;

                        // testCounter follows the position in listRunsCPU, so each run's time and
                        // grab name land in the slot the score writer reads back. Runs the model's
                        // flags do not allow leave their slot at zero.
                        int testCounter = 0;
                        foreach (TestRun t in listRunsCPU)
                        {
                            WriteLog("Running CPU test " + t.name);
                            if (m.timeResultCPU == null)
                                m.timeResultCPU = new double[nbIteration][];
                            if (m.CPUgrabNames == null)
                                m.CPUgrabNames = new string[listRunsCPU.Count];

                            if (m.timeResultCPU[i] == null)
                                m.timeResultCPU[i] = new double[listRunsCPU.Count];

                            // enableCPUtest gates the render, rebuild and convert runs; boolean
                            // addition, mass properties and simulation each have their own flag.
                            if (m.enableCPUtest != 0)
                            {
                                if (t.CPUrender)
                                    app.runRayTraceVisualize(context, m, true, false, 1, ref m.timeResultCPU[i][testCounter], ref m.CPUgrabNames[testCounter]);
                                else if (t.CPUrebuild)
                                    app.RunCPUrebuild(context, m, ref m.timeResultCPU[i][testCounter], ref m.CPUgrabNames[testCounter]);
                                else if (t.CPUconvert)
                                    app.RunCPUconvert( ref app, context, m, ref m.timeResultCPU[i][testCounter], ref m.CPUgrabNames[testCounter]);
                            }

                            if (m.enableCPUBOOLADDtest)
                            {
                                if (t.CPUbooleanAdd)
                                    app.RunBooleanAddCPU(context, m, ref m.timeResultCPU[i][testCounter], ref m.CPUgrabNames[testCounter]);
                            }

                            if (m.enableCPUMASSPROPtest)
                            {
                                if (t.CPUmassProp)
                                    app.RunCPUMassProperties(context, m, ref m.timeResultCPU[i][testCounter], ref m.CPUgrabNames[testCounter]);
                            }

                            if (m.enableSIMULATEtest)
                            {
                                if (t.CPUsimulate)
                                {
                                    app.RunCPUsimulate(context, false, m, ref m.timeResultCPU[i][testCounter], ref m.CPUgrabNames[testCounter]);
                                    String modelDirectory = Path.GetDirectoryName(m.modelPath);
                                    String currentDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                                    String fName = Path.GetFileNameWithoutExtension(m.modelPath);
                                    // The solver report is copied from the model folder beside the
                                    // executable into the results folder, replacing any earlier
                                    // copy. A simulation that ended early wrote no report to copy.
                                    if (File.Exists(app.resultsDirectory + "\\" + fName + "-Static 1-BenchMark-Solver.txt"))
                                    {
                                        // File.Copy without overwrite throws when the destination
                                        // exists, so the old copy is removed first.
                                        File.Delete(app.resultsDirectory + "\\" + fName + "-Static 1-BenchMark-Solver.txt");
                                    }
                                       
                                    // modelDirectory is the folder part of the model path from the
                                    // list, and the source path is built under the executable
                                    // folder.
                                    if (File.Exists(currentDirectory + "\\" + modelDirectory + "\\" + fName + "-Static 1-BenchMark-Solver.txt"))
                                        File.Copy(currentDirectory + "\\" + modelDirectory + "\\" + fName + "-Static 1-BenchMark-Solver.txt", app.resultsDirectory + "\\" + fName + "-Static 1-BenchMark-Solver.txt");
                                }
                            }
                            testCounter++;
                        }   // foreach
                        // Each model's CPU session is closed before the next model starts its own.
                        app.Deinitialize();
                    }
                }
            }

            // The GPGPU phase runs only the external renderer and opens no SolidWorks session.
            if (listRunsGPGPU.Count > 0)
            {
                for (int i = 0; i < nbIteration; i++)
                {
                    foreach (ModelBench m in listModels)
                    {
                        // Only models tagged with GPURAYTRACE run the GPGPU tests
                        if (m.measureGPGPUvisualize)
                        {
                            if (m.timeResultGPGPU == null)
                                m.timeResultGPGPU = new double[nbIteration][];
                            if (m.GPGPUgrabNames == null)
                                m.GPGPUgrabNames = new string[listRunsGPGPU.Count];
                            if (m.timeResultGPGPU[i] == null)
                                m.timeResultGPGPU[i] = new double[listRunsGPGPU.Count];
                            // Slots are zeroed before each run, so a run type this loop does not
                            // handle stays out of the score file.
                            int gpgpuRayTraceTestCount = 0;
                            foreach (TestRun t in listRunsGPGPU)
                            {
                                // Capture default value when test is not selected
                                m.timeResultGPGPU[i][gpgpuRayTraceTestCount] = 0;

                                if (m.measureGPGPUvisualize)
                                {
                                    context.Send(delegate { BenchStatusForm.StatusWriteLine("Running GPGPU Tests..."); }, null);

                                    if (t.GPUvisualize)
                                    {
                                        app.runRayTraceVisualize(context, m, false, false, 1, ref m.timeResultGPGPU[i][gpgpuRayTraceTestCount], ref m.GPGPUgrabNames[gpgpuRayTraceTestCount]);
                                    }
                                    else if (t.GPUvisualizeHybrid)
                                    {
                                        app.runRayTraceVisualize(context, m, false, true, 1, ref m.timeResultGPGPU[i][gpgpuRayTraceTestCount], ref m.GPGPUgrabNames[gpgpuRayTraceTestCount]);
                                    }
                                }
                                gpgpuRayTraceTestCount++;
                            }
                        }
                    }
                }
            }

            // Writes the pipeline value 1 back when -oldpipe had set it to 0 at the start.
            if (useOldPipeline)
            {
                setBoost(true);
            }
            // Write results
            WriteLog("Writing benchmark file");

            // Update the status display
            context.Send(delegate { BenchStatusForm.StatusWriteLine("Generating Benchmark Results..."); }, null);

            WriteLog("Writing scores");

            Directory.CreateDirectory(Path.GetDirectoryName(scoreFilePath));

            // The score file is XML written line by line; the Graphics and Resolution attributes
            // are written with fixed values.
            using (StreamWriter file = new StreamWriter(scoreFilePath))
            {
                string AASetting = "none";
                if (FSAA)
                {
                    AASetting = "FSAA";
                }
                file.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                file.WriteLine("<Results Graphics=\"\" Resolution=\"[0,0]\" Date=\"" + DateTime.Now + "\" AASetting=\"" + AASetting + "\">");
                // Models that never opened successfully (valid false) are left out entirely. For
                // each remaining model the file gets load time, average mode transition, then each
                // run list in order. Every run time comes from iteration 0, and the load time is
                // the one from the model's most recent open.
                foreach (ModelBench m in listModels)
                {
                    if (m.valid == false)
                        continue;
                    outputTestResult(file, "ModelLoad", Path.GetFileName(m.modelPath), m.modelLoadTime, 1.0, "none");
                    if (m.modelModeTransitionCount > 0)
                    {
                        // Average over every GPU mode transition of the model, across all
                        // iterations.
                        outputTestResult(file, "AvgModeTransition", Path.GetFileName(m.modelPath), m.modelModeTransitionTime / m.modelModeTransitionCount, 1.0, "none");
                    }
                    if (listRunsGPU.Count > 0)
                    {
                        if (m.timeResultGPU != null)
                        {
                            int gpuTestCounter = 0;
                            foreach (TestRun t in listRunsGPU)
                            {
                                // RealView runs are left out for models with measureRealView off,
                                // matching the skip in runAllGPUtests.
                                if (m.measureRealView == false && t.RealView == true)
                                {
                                    gpuTestCounter++;
                                    continue;
                                }
                                outputTestResult(file, t.name, Path.GetFileName(m.modelPath), m.timeResultGPU[0][gpuTestCounter], 1.0, m.GPUgrabNames[gpuTestCounter]);
                                gpuTestCounter++;
                            }
                        }
                    }
                    if (listRunsCPU.Count > 0)
                    {
                        if (m.timeResultCPU != null)
                        {
                            int cpuTestCounter = 0;
                            foreach (TestRun t in listRunsCPU)
                            {
                                outputTestResult(file, t.name, Path.GetFileName(m.modelPath), m.timeResultCPU[0][cpuTestCounter], 1.0, m.CPUgrabNames[cpuTestCounter]);
                                cpuTestCounter++;
                            }
                        }
                    }
                    if (listRunsGPGPU.Count > 0)
                    {
                        if (m.timeResultGPGPU != null)
                        {
                            int gpgpuTestCounter = 0;
                            foreach (TestRun t in listRunsGPGPU)
                            {
                                outputTestResult(file, t.name, Path.GetFileName(m.modelPath), m.timeResultGPGPU[0][gpgpuTestCounter], 1.0, m.GPGPUgrabNames[gpgpuTestCounter]);
                                gpgpuTestCounter++;
                            }
                        }
                    }
                }
                file.WriteLine("</Results>");
                file.Close();
            }
            // After this line, setting the status window's DialogResult ends ShowDialog on the
            // display thread. The log is then closed, so WriteLog cannot be used afterwards.
            WriteLog("Ending Test");

            // Close the GUI display
            context.Send(delegate { BenchStatusForm.StatusWriteLine("Benchmark Complete..."); BenchStatusForm.DialogResult = DialogResult.Cancel; }, null);
            // Dispose the log file
            runLog.Close();
        }
    }
}
