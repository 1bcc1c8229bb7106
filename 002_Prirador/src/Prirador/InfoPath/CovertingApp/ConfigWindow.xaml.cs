/*
 * Dialog that collects the connection settings (login, password, domain and Central Administration
 * site URL) through four text controls exposed as properties, and closes when Apply is clicked.
 */
using System;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Prirador.InfoPath.CovertingApp {
    /// <summary>
    /// Interaction logic for ConfigWindow.xaml
    /// </summary>
    public partial class ConfigWindow : Window {
        #region ConnectData

        /// <summary>
        /// Each getter trims surrounding whitespace from the control's text, while the setter
        /// writes the value unchanged, so a value set with spaces reads back trimmed.
        /// </summary>
        internal string Login {
            get { return this.txbLogin.Text.Trim(); }
            set { this.txbLogin.Text = value; }
        }

        internal string Password {
            get { return this.txbPassword.Password.Trim(); }
            set { this.txbPassword.Password = value; }
        }

        internal string Domain {
            get { return this.txbDomain.Text.Trim(); }
            set { this.txbDomain.Text = value; }
        }

        internal string CASiteURL {
            get { return this.txbCAURL.Text.Trim(); }
            set { this.txbCAURL.Text = value; }
        }

        #endregion

        public ConfigWindow() {
            InitializeComponent();

            this.Icon = BitmapFrame.Create(new Uri(Helper.Constants.IconPath, UriKind.RelativeOrAbsolute));
            this.ResizeMode = ResizeMode.NoResize;
            AddSubscription();
        }

        private void AddSubscription() {
            this.btnApply.Click += new RoutedEventHandler(btnApply_Click);
        }

        /// <summary>
        /// Apply only closes the window; nothing is checked or stored here, so the entered settings
        /// stay in the controls.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
    }
}
