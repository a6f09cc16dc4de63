/*
 * A settings dialog that reads the root logging level from Log4Net.config to preselect the
 * threshold combo box, and on OK writes the chosen level back to that file. Engine and FileType
 * return the current text of their combo boxes, each starting at its first item, so a caller can
 * read them after the dialog ends. Cancel only sets a false dialog result and closes.
 */
using System;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TapiocaWpf.Views
{
    public partial class AppSetting : Window
    {
        public string Engine
        {
            get { return cbEngine.Text; }
        }

        public string FileType
        {
            get { return cbFileType.Text;}
        }

        public AppSetting() 
        {  
            InitializeComponent();

            XDocument xDoc = XDocument.Load("Log4Net.config");
            XElement levelElement = xDoc.Root.Element("log4net").Element("root").Element("level");
            for (var i = 0; i < cbThreshold.Items.Count; ++i)
            {
                // The match ignores case, so "debug" in the file still selects DEBUG. If nothing
                // matches, no item is selected, and OK then leaves the level in the file as it is.
                if ((cbThreshold.Items[i] as ComboBoxItem).Content.ToString().ToLower() == levelElement.Attribute("value").Value.ToLower())
                {
                    cbThreshold.SelectedIndex = i;
                }
            }

            cbFileType.SelectedIndex = 0;
            cbEngine.SelectedIndex = 0;
        }

        /// <summary>
        /// Reloads the file rather than reusing the constructor's document, so the save writes back
        /// the file's contents as they are now, with only the value attribute of root/level
        /// replaced.
        /// </summary>
        private void SetLogLevel(string threshold)
        {
            XDocument xDoc = XDocument.Load("Log4Net.config");
            XElement levelElement = xDoc.Root.Element("log4net").Element("root").Element("level");
            levelElement.SetAttributeValue("value", threshold);
            
            xDoc.Save("Log4Net.config"); 
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;

            if (cbThreshold.SelectedIndex >= 0)
                SetLogLevel(cbThreshold.Text);
            
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
