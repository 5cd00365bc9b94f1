/*
 * Runs a countdown that keeps Windows awake by sending a synthetic mouse X-button press and
 * release every 45 seconds while it runs, and lives mostly in the system tray. The hour, minute
 * and second labels are themselves the countdown state: the arrow buttons edit them with carry and
 * borrow between fields, Button_Click reads them and starts or stops a one-second DispatcherTimer,
 * and each tick takes one second off through secondsDownCounter, which stops the timer at
 * 00:00:00. The constructor first enforces a single instance through SingleInstance, then builds
 * the tray icon and menu and checks a remote XML file for a newer version. Closing or minimizing
 * only hides the window; the tray Exit item is what shuts the application down.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Diagnostics;
using System.Reflection;


namespace Insomniate
{
    public partial class MainWindow : Window
    {
                //Check for another instance  before starting
        public MainWindow()
        {

            // Start creates the named mutex, and a false result means another process already
            // holds that name.
            if (!SingleInstance.Start())
            {
                //If another instance exists, bring it to the front and end this process.
                SingleInstance.ShowFirstInstance();
                // Exiting here, before InitializeComponent, means the second process never shows a
                // window, while the broadcast above brings the first one forward instead.
                System.Environment.Exit(0);
            }

            //Default Windows Forms code, added after single instance code.
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            InitializeComponent();

            //Free mutex in case program crashes.
            SingleInstance.Stop();

            //assign actions to timer
            this.dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            // Each tick counts as one second both for the display countdown and for the 45-tick
            // mouse cycle.
            this.dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
           

            //handlers and menus
            minimized = new NotifyIcon();
            minimized.Icon = new System.Drawing.Icon(Properties.Resources.systray, SystemInformation.SmallIconSize);
            minimized.DoubleClick += OpenApp;
            minimized.Text = "Insomniate";
            minimized.Visible = true;
            ContextMenu contextMenu = new ContextMenu();

            MenuItem item1 = new MenuItem();
            item1.Text = "Open";
            item1.Click += OpenApp;
            contextMenu.MenuItems.Add(item1);
            item1.DefaultItem = true;

            // A "-" caption makes a separator line in a Windows Forms context menu.
            contextMenu.MenuItems.Add("-");

            MenuItem item2 = new MenuItem();
            item2.Text = "About Insomniate";
            item2.Click += OpenAbout;
            contextMenu.MenuItems.Add(item2);

            contextMenu.MenuItems.Add("-");

            MenuItem item3 = new MenuItem();
            item3.Text = "Exit";
            item3.Click += ExitApp;
            contextMenu.MenuItems.Add(item3);

            //Check to see if there is an update available
            try
            {
                XmlDocument infoXml = new XmlDocument();
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // Prohibit makes the reader throw on any DTD in the downloaded file instead of
                // processing it, and that exception lands in the catch below.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                using (XmlReader reader = XmlReader.Create("http://app-site.example/appinfo.xml", readerSettings))
                {
                    infoXml.Load(reader);
                }
                // If the node path is missing, SelectSingleNode returns null and reading InnerText
                // throws, which the catch also swallows, so no update UI appears.
                string version = infoXml.DocumentElement.SelectSingleNode("/app/info/version").InnerText;
                // ProductVersion of the running executable is the local version string compared
                // against the remote one.
                string vinfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;

                // Compared as version numbers, so 1.10 is newer than 1.9; the local build's
                // "+commit" suffix is left out.
                if (new Version(version) > new Version(vinfo.Split('+')[0]))
                {
                    //Show update button in app
                    update.Visibility = Visibility.Visible;

                    //System tray pop up window
                    updateNotify = new System.Windows.Forms.NotifyIcon();
                    updateNotify.Text = "Insomniate - Update available. Click here to download";
                    updateNotify.Visible = true;
                    updateNotify.Icon = System.Drawing.SystemIcons.Exclamation;
                    // The balloon, a double-click and a single click on this second icon all open
                    // the download page through update_Click.
                    updateNotify.BalloonTipClicked += new EventHandler(update_Click);
                    updateNotify.DoubleClick += new EventHandler(update_Click);
                    updateNotify.Click += new EventHandler(update_Click);

                    updateNotify.BalloonTipText = "Update available. Click here to download";
                    updateNotify.BalloonTipIcon = ToolTipIcon.Info;
                    updateNotify.ShowBalloonTip(500);
                }
            }
            catch
            {
                //do nothing
            }
            // The menu is attached after the try/catch, so it is set whether or not the update
            // check threw.
            minimized.ContextMenu = contextMenu;

            
        }

        //default settings
        private int actionSeconds = 45;
        /// <summary>
        /// Starts at 1 and drops to 0 the first time the background balloon is shown from either
        /// OnStateChanged or OnClosing, so it appears once per run.
        /// </summary>
        private int balloonCounter = 1;

       
       


        //declarations
        private DispatcherTimer dispatcherTimer = new DispatcherTimer();
        
        /// <summary>
        /// Main tray icon, kept visible for the session and hidden in OnClosed and ExitApp.
        /// </summary>
        private NotifyIcon minimized;
        /// <summary>
        /// Created only when the update check finds a newer version, so it stays null otherwise.
        /// </summary>
        private NotifyIcon updateNotify;
        private int hours;
        private int minutes;
        private int seconds;
        /// <summary>
        /// Set from the labels in Button_Click and decremented on each tick; the labels, not this
        /// field, decide when the countdown ends.
        /// </summary>
        private int totalSeconds;
        /// <summary>
        /// x and y are passed as the dx and dy arguments of every mouse_event call.
        /// </summary>
        private int x;
        private int y;

        /// <summary>
        /// dwFlags values for an X-button press and release, always sent as a pair so no button is
        /// left held down.
        /// </summary>
        public const int MOUSEEVENTF_XDOWN = 0x0080;
        public const int MOUSEEVENTF_XUP = 0x0100;

        /// <summary>
        /// Win32 mouse_event injects a synthetic mouse event that the system counts as user input,
        /// which resets its idle timer.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "mouse_event")]
        public extern static void mouse_event(int dwFlags, int dx, int dy, int cButtons, int dwExtraInfo);

        //ticker for running the program in the background
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            totalSeconds--;
            actionSeconds--;
            secondsDownCounter();
            // Example: starting from 45, the 45th tick brings it to 0, the press and release are
            // sent and the count restarts at 45. Button_Click does not reset it, so after a stop
            // and restart it continues from where it was.
            if (actionSeconds == 0)
            {
                //simulate mouse input to avoid sleep
                mouse_event(MOUSEEVENTF_XDOWN, x, y, 0, 0);
                mouse_event(MOUSEEVENTF_XUP, x, y, 0, 0);
                actionSeconds = 45;
            }
        }

       

        

        /// <summary>
        /// Start/stop toggle. Example: labels 02, 30 and 15 give 2*3600 + 30*60 + 15 = 9015 total
        /// seconds. int.Parse relies on the labels holding only digits, which the arrow handlers
        /// keep true.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            hours = (int.Parse(hoursDisplay.Content.ToString())) * (60 * 60);
            minutes = (int.Parse(minutesDisplay.Content.ToString())) * (60);
            seconds = int.Parse(secondsDisplay.Content.ToString());

            totalSeconds = hours + minutes + seconds;

            // The timer's own running state decides whether this click starts or stops the
            // countdown.
            if (!dispatcherTimer.IsEnabled)
            {
                //Toggle visibility of repeat buttons
                foreach (UIElement c in controlsGrid.Children)
                {
                    // Hiding every RepeatButton in controlsGrid locks the arrows so the labels
                    // can't be edited while ticks are counting them down.
                    if (c is System.Windows.Controls.Primitives.RepeatButton)
                    {
                        c.Visibility = Visibility.Hidden;
                    }
                }

                //Let's begin
                dispatcherTimer.Start();
                //change template from start to stop
                startStop.Template = (System.Windows.Controls.ControlTemplate)this.FindResource("stop");
            }
            else
            {
                //Toggle visibility of repeat buttons
                foreach (UIElement c in controlsGrid.Children)
                {
                    if (c is System.Windows.Controls.Primitives.RepeatButton)
                    {
                        c.Visibility = Visibility.Visible;
                    }
                }

                //Stop
                dispatcherTimer.Stop();
                //change template from stop to start
                startStop.Template = (System.Windows.Controls.ControlTemplate)this.FindResource("start");
            }
        }

        private void hoursUp_Click(object sender, RoutedEventArgs e)
        {
            // A string compare against "999" caps hours at three digits; ToString("00") pads to at
            // least two, e.g. 5 becomes "05" and 100 stays "100".
            if (hoursDisplay.Content.ToString() != "999")
            {
                hoursDisplay.Content = (int.Parse(hoursDisplay.Content.ToString()) + 1).ToString("00");
                // Any increase makes the total nonzero, so start is enabled and drawn at full
                // opacity.
                startStop.IsEnabled = true;
                startStop.Opacity = 1;
            }
        }

        private void hoursDown_Click(object sender, RoutedEventArgs e)
        {
            // At "00" nothing happens, so hours never go negative.
            if (hoursDisplay.Content.ToString() != "00")
            {
                hoursDisplay.Content = (int.Parse(hoursDisplay.Content.ToString()) - 1).ToString("00");
                //set timer active
                startStop.IsEnabled = true;
                startStop.Opacity = 1;

                //disable timer
                if (hoursDisplay.Content.ToString() == "00" && minutesDisplay.Content.ToString() == "00" && secondsDisplay.Content.ToString() == "00")
                {
                    // An all-zero display greys out and disables start, since there would be
                    // nothing to count.
                    startStop.IsEnabled = false;
                    startStop.Opacity = .7;
                }
            }
        }

        private void minutesUp_Click(object sender, RoutedEventArgs e)
        {
            // At 59 the minute carries into hours, e.g. 01:59 becomes 02:00; at 999 hours the
            // carry would pass the cap, so the click is ignored.
            if (minutesDisplay.Content.ToString() == "59")
            {
                if ((int.Parse(hoursDisplay.Content.ToString())) != 999)
                {
                    hoursDisplay.Content = (int.Parse(hoursDisplay.Content.ToString()) + 1).ToString("00");
                    minutesDisplay.Content = "00";
                }
            }
            else
            {
                minutesDisplay.Content = (int.Parse(minutesDisplay.Content.ToString()) + 1).ToString("00");
                //set timer active
                startStop.IsEnabled = true;
                startStop.Opacity = 1;
            }
        }

        private void minutesDown_Click(object sender, RoutedEventArgs e)
        {
            // At 00 the minute borrows from hours, e.g. 02:00 becomes 01:59; with zero hours the
            // click does nothing, so the display never goes below zero.
            if (minutesDisplay.Content.ToString() == "00")
            {
                if ((int.Parse(hoursDisplay.Content.ToString())) != 0)
                {
                    hoursDisplay.Content = (int.Parse(hoursDisplay.Content.ToString()) - 1).ToString("00");
                    minutesDisplay.Content = "59";
                }
            }
            else
            {
                minutesDisplay.Content = (int.Parse(minutesDisplay.Content.ToString()) - 1).ToString("00");
                //disable timer
                if (hoursDisplay.Content.ToString() == "00" && minutesDisplay.Content.ToString() == "00" && secondsDisplay.Content.ToString() == "00")
                {
                    startStop.IsEnabled = false;
                    startStop.Opacity = .7;
                }
            }
        }

        private void secondsUp_Click(object sender, RoutedEventArgs e)
        {
            // Carry chain across all three fields, e.g. 00:59:59 becomes 01:00:00 and 00:05:59
            // becomes 00:06:00; at 999:59:59 the click is ignored.
            if (secondsDisplay.Content.ToString() == "59")
            {
                if (minutesDisplay.Content.ToString() == "59")
                {
                    if (hoursDisplay.Content.ToString() != "999")
                    {
                        hoursDisplay.Content = (int.Parse(hoursDisplay.Content.ToString()) + 1).ToString("00");
                        minutesDisplay.Content = "00";
                        secondsDisplay.Content = "00";
                    }
                }
                else
                {
                    minutesDisplay.Content = (int.Parse(minutesDisplay.Content.ToString()) + 1).ToString("00");
                    secondsDisplay.Content = "00";
                }
            }
            else
            {
                secondsDisplay.Content = (int.Parse(secondsDisplay.Content.ToString()) + 1).ToString("00");
                //set timer active
                startStop.IsEnabled = true;
                startStop.Opacity = 1;
            }

        }

        private void secondsDown_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same routine as the timer tick, so manual and automatic decrements borrow
            // the same way.
            secondsDownCounter();
        }

        //logic to prevent weird behaviours when decrementing seconds
        private void secondsDownCounter()
        {
            // Borrow chain: 01:00:00 becomes 00:59:59 and 00:05:00 becomes 00:04:59, while
            // 00:00:00 is left unchanged. Zero is reached only through the last branch, since a
            // borrow always leaves 59 seconds.
            if (secondsDisplay.Content.ToString() == "00")
            {
                if (minutesDisplay.Content.ToString() == "00")
                {
                    if (hoursDisplay.Content.ToString() != "00")
                    {
                        hoursDisplay.Content = (int.Parse(hoursDisplay.Content.ToString()) - 1).ToString("00");
                        minutesDisplay.Content = "59";
                        secondsDisplay.Content = "59";
                    }
                }
                else
                {
                    minutesDisplay.Content = (int.Parse(minutesDisplay.Content.ToString()) - 1).ToString("00");
                    secondsDisplay.Content = "59";
                }
            }
            else
            {
                secondsDisplay.Content = (int.Parse(secondsDisplay.Content.ToString()) - 1).ToString("00");
                //disable timer
                if (hoursDisplay.Content.ToString() == "00" && minutesDisplay.Content.ToString() == "00" && secondsDisplay.Content.ToString() == "00")
                {
                    // Reaching zero sends one last press and release and disables start; if the
                    // timer was running it also restores the arrows, stops ticking and swaps back
                    // the start template, matching the stop path in Button_Click.
                    mouse_event(MOUSEEVENTF_XDOWN, x, y, 0, 0);
                    mouse_event(MOUSEEVENTF_XUP, x, y, 0, 0);
                    startStop.IsEnabled = false;
                    startStop.Opacity = .7;

                    if (dispatcherTimer.IsEnabled)
                    {
                        foreach (UIElement c in controlsGrid.Children)
                        {
                            if (c is System.Windows.Controls.Primitives.RepeatButton)
                            {
                                c.Visibility = Visibility.Visible;
                            }
                        }
                        dispatcherTimer.Stop();
                        startStop.Template = (System.Windows.Controls.ControlTemplate)this.FindResource("start");
                    }
                }
            }
        }

      

        #region Window Hooks

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The window handle exists only once the source is initialized, so the message hook is
            // added here rather than in the constructor.
            IntPtr handle = (PresentationSource.FromVisual(this) as HwndSource).Handle;
            HwndSource source = HwndSource.FromHwnd(handle);
            source.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // This registered message is what SingleInstance.ShowFirstInstance broadcasts from a
            // second launch. For every message, handled stays false and zero is returned, so
            // normal processing continues.
            if (msg == SingleInstance.WM_SHOWFIRSTINSTANCE)
            {
                ShowWindow();
            }
            return IntPtr.Zero;
        }

        //Brings main window to front.
        public void ShowWindow()
        {
            Show();
            WinApi.ShowToFront(new WindowInteropHelper(this).Handle);
        }
        #endregion

        #region System Tray Menu actions 
        //Minimizes to system tray
        protected override void OnStateChanged(EventArgs e)
        {
            // Minimizing hides the window entirely, leaving the tray icon as the way back through
            // OpenApp.
            if (WindowState == System.Windows.WindowState.Minimized)
            {
                Hide();
            }

            //pops up tray balloon window only once
            if (WindowState == System.Windows.WindowState.Minimized && balloonCounter == 1)
            {
                minimized.BalloonTipText = "Insomniate is still running in the background";
                minimized.BalloonTipIcon = ToolTipIcon.Info;
                minimized.ShowBalloonTip(500);
                balloonCounter--;
            }
        }

        //Hides window instead of closing it
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {

            // Shares balloonCounter with OnStateChanged, so whichever of close or minimize happens
            // first shows the balloon and the other stays silent.
            if (balloonCounter == 1)
            {
                minimized.BalloonTipText = "Insomniate is still running in the background";
                minimized.BalloonTipIcon = ToolTipIcon.Info;
                minimized.ShowBalloonTip(500);
                balloonCounter--;
            }

            base.OnClosing(e);
            // Cancel is set after the base call, so the close is always cancelled and the window
            // only hides while the app keeps running in the tray.
            e.Cancel = true;
            Hide();
        }

        //for good measure
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            minimized.Visible = false;
        }

        //Open from system tray
        private void OpenApp(object sender, EventArgs e)
        {
            // Show reverses the Hide used by minimize and close before the window is brought
            // forward.
            Show();
            WinApi.ShowToFront(new WindowInteropHelper(this).Handle);
        }

        //Open About window
        private void OpenAbout(object sender, EventArgs e)
        {
            // Each call creates a new About window, so repeated clicks open several.
            About about = new About();
            about.Show();
        }

        //Exit app
        private void ExitApp(object sender, EventArgs e)
        {
            minimized.Visible = false;
            updateNotify?.Dispose();
            // The icons are removed first so they disappear at once instead of staying in the tray.
            System.Windows.Application.Current.Shutdown();
        }

        //open browser if there is an update
        private void update_Click(object sender, EventArgs e)
        {
            // The same handler serves the update button and the three update tray events, so
            // sender and e are ignored.
            Process.Start("http://app-site.example");
        }

        #endregion
    }
}
