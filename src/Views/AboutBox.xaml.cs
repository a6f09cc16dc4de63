using System.Reflection;
using System.Windows;

namespace TapiocaWpf.Views
{
    /// <summary>
    /// Interaction logic for AboutBox.xaml. OK is the cancel button, so it closes the dialog.
    /// </summary>
    public partial class AboutBox : Window
    {
        public AboutBox()
        {
            InitializeComponent();
            versionTextBlock.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
