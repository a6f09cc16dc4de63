/*
 * Dialog for entering proxy settings, with each property reading and writing one input control
 * directly. A caller sets the properties, shows the dialog, and reads the values back when the
 * result is true.
 */
using System.Windows;

namespace TapiocaWpf.Views
{
    /// <summary>
    /// Interaction logic for ProxySetting.xaml
    /// </summary>
    public partial class ProxySetting : Window
    {
        public string Server
        {
            get { return this.txtServer.Text; }
            set { this.txtServer.Text = value; }
        }

        public string Domain
        {
            get { return this.txtDomain.Text; }
            set { this.txtDomain.Text = value; }
        }

        public string Port
        {
            // Returned as raw text, with no check that it is a number.
            get { return this.txtPort.Text; }
            set { this.txtPort.Text = value; }
        }

        public string Username
        {
            get { return this.txtUser.Text; }
            set { this.txtUser.Text = value; }
        }

        public string Password
        {
            // Read from a PasswordBox, which keeps the password in its Password property rather
            // than in Text.
            get { return this.txtPassword.Password; }
            set { this.txtPassword.Password = value; }
        }

        public ProxySetting()
        {
            this.InitializeComponent();
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // When shown with ShowDialog, setting DialogResult also closes the window and becomes
            // the value ShowDialog returns.
            this.DialogResult = true;
            this.Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
