/*
 * Runs a WPF window that, while online, polls a SharePoint task list every two minutes, converts
 * each pending task and logs progress into a text box. Credentials and the site URL are edited in
 * a separate ConfigWindow and copied back into this window's properties when that window closes.
 * The Start/Stop button flips the state field, and ToggleState applies it. Going online first
 * validates the four values, then creates the timer and runs one pass at once. Going offline stops
 * and disposes the timer, and a connection failure during a pass forces offline again. Minimizing
 * hides the window behind a tray icon that restores it on double-click.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace Prirador.InfoPath.CovertingApp
{
    public partial class MainWindow : Window
    {
        private System.Windows.Forms.NotifyIcon trayIcon;

        private ConvertApplicationState state;

        private string Domain { get; set; }
        private string UserLogin { get; set; }
        private string CASiteURL { get; set; }
        private string UserPassword { get; set; }
        private System.Windows.Forms.Timer timer;

        public MainWindow()
        {
            InitializeComponent();

            // InitTrayIcon must run before AddSubscription, which subscribes to the tray icon's
            // DoubleClick event.
            InitTrayIcon();
            AddSubscription();

            Icon = BitmapFrame.Create(new Uri(Helper.Constants.IconPath, UriKind.RelativeOrAbsolute));
            ResizeMode = System.Windows.ResizeMode.CanMinimize;
            Title = Title + " " + Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            state = ConvertApplicationState.offline;

            // Because state is offline here, ToggleState shows Start in red, and DestroyTimer
            // finds no timer yet.
            ToggleState();
        }

        private void AddSubscription()
        {
            btnConfigWindow.Click += btnConfigWindow_Click;
            trayIcon.DoubleClick += OnIconDoubleClick;
            btnToggleState.Click += btnToggleState_Click;
        }

        private void InitTrayIcon()
        {
            trayIcon = new System.Windows.Forms.NotifyIcon();
            trayIcon.Icon = new System.Drawing.Icon(Helper.Constants.IconPath);
            trayIcon.Visible = true;
        }

        void OnIconDoubleClick(object sender, System.EventArgs args)
        {
            this.Show();
			this.WindowState = System.Windows.WindowState.Normal;
        }

        protected override void OnStateChanged(System.EventArgs e)
        {
            // Minimizing hides the window completely; OnIconDoubleClick shows it again and
            // restores the Normal state.
            if (WindowState == System.Windows.WindowState.Minimized) Hide();
            base.OnStateChanged(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            trayIcon.Visible = false;
            base.OnClosed(e);
        }

        private void btnConfigWindow_Click(object sender, RoutedEventArgs e)
        {
            var configWindow = new ConfigWindow();
            configWindow.Login = UserLogin;
            configWindow.Password = UserPassword;
            configWindow.Domain = Domain;
            configWindow.CASiteURL = CASiteURL;
            // Show is non-modal, so the edited values are read back only in the Closed handler,
            // however the window was closed.
            configWindow.Show();

            configWindow.Closed += (obj, args) =>
            {
                UserLogin = configWindow.Login;
                UserPassword = configWindow.Password;
                Domain = configWindow.Domain;
                CASiteURL = configWindow.CASiteURL;
            };
        }

        private void btnToggleState_Click(object sender, RoutedEventArgs e)
        {
            // Flips online to offline and back; ToggleState may still revert online to offline if
            // validation fails.
            state = state == ConvertApplicationState.online ? ConvertApplicationState.offline : ConvertApplicationState.online;

            ToggleState();
        }

        private void ToggleState()
        {
            if (state == ConvertApplicationState.online)
            {
                if(ValidateConnectData())
                {
                    btnToggleState.Content = "Stop";
                    lblState.Foreground = Brushes.Green;
                    lblState.Content = "online";
                    CreateAndExecuteTimer();
                }
                else
                {
                    // On failed validation, state returns to offline without touching the button
                    // or label. They already show offline, since this branch is only reached from
                    // the offline state.
                    state = ConvertApplicationState.offline;
                }
            }
            else if (state == ConvertApplicationState.offline)
            {
                btnToggleState.Content = "Start";
                lblState.Foreground = Brushes.Red;
                lblState.Content = "offline";
                DestroyTimer();
            }
        }

        private void CreateAndExecuteTimer()
        {
            timer = new System.Windows.Forms.Timer();
            // 120000 ms means one pass every two minutes; the direct call below runs the first
            // pass immediately instead of waiting for the first tick.
            timer.Interval = 120000;
            timer.Tick += new EventHandler(RunConverting); 
            timer.Start();

            RunConverting(null, null);
        }

        private bool ValidateConnectData()
        {
            StringBuilder stB = new StringBuilder();
            bool result = true;

            // Each missing value adds its own line, so all gaps are reported together. With none
            // missing, the builder stays empty and WriteToLog ignores it.
            if (string.IsNullOrEmpty(CASiteURL))
            {
                stB.Append("Please specify the CA site URL \n");
                result = false;
            }
            if (string.IsNullOrEmpty(UserLogin))
            {
                stB.Append("Please specify the user login \n");
                result = false;
            }
            if (string.IsNullOrEmpty(UserPassword))
            {
                stB.Append("Please specify the password \n");
                result = false;
            }
            if (string.IsNullOrEmpty(Domain))
            {
                stB.Append("Please specify the domain \n");
                result = false;
            }

            WriteToLog(stB.ToString());

            return result;
        }

        private void RunConverting(object sender, EventArgs e)
        { 
            try
            {
                // A new list object is built from the current credentials on every pass, so edits
                // made in ConfigWindow take effect on the next tick.
                var convertTasksList = new Converting.ConvertTasksList(CASiteURL, Domain, UserLogin, UserPassword);
                var tasksList = convertTasksList.GetTasks();

                WriteToLog("Connecting to SharePoint was successful");

                foreach (var task in tasksList)
                {
                    try
                    {
                        WriteToLog(string.Format("{0} is processing", task.SourceURL));
                        task.Execute();
                        WriteToLog(string.Format("{0} is processed", task.SourceURL));

                        // Only a task that executed without throwing is removed. A failing task
                        // stays in the list with its exception recorded, and the loop moves on.
                        convertTasksList.RemoveTask(task);
                    }
                    catch (Exception ex)
                    {
                        convertTasksList.WriteException(task, ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // A message saying the converting list does not exist is logged as a successful
                // connection and keeps the app online. Any other failure switches to offline,
                // which stops the timer.
                if(ex.Message.Contains("List 'Prirador Converting List' does not exist at site with URL"))
                {
                    WriteToLog("Connecting to SharePoint was successful");
                }
                else
                {
                    WriteToLog(ex.Message);

                    //set the offline state
                    state = ConvertApplicationState.offline;
                    ToggleState();
                }
            }
        }

        private void DestroyTimer()
        {
            // Timer is null if none has been created yet, as in the first ToggleState call from
            // the constructor.
            if(timer != null)
            {
                timer.Stop();
                timer.Dispose();
            }
        }

        private void WriteToLog(string message)
        {
            // Once the log exceeds 10000 characters, it is cleared entirely before the new entry
            // is added.
            if(txbLog.Text.Length > 10000)
            {
                txbLog.Text = string.Empty;
            }

            if (!string.IsNullOrEmpty(message))
            {
                // Entries look like "14:05: text" followed by a newline, and are inserted at
                // position 0, so the newest entry appears at the top.
                var formatedMessage = string.Format("{0}: {1} \n", DateTime.Now.ToShortTimeString(), message);

                if (string.IsNullOrEmpty(txbLog.Text))
                {
                    txbLog.Text = formatedMessage;
                }
                else
                {
                    txbLog.Text = txbLog.Text.Insert(0, formatedMessage);
                }
            }
        }
    }
}
