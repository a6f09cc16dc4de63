using System;
using System.Windows;
using log4net.Appender;
using log4net.Core;
using TapiocaWpf.Views;

namespace TapiocaWpf.Utilities
{
    /// <summary>
    /// Appends each log event to the Messages tab (richTextBox1) of the main window, through its
    /// Dispatcher, since the library logs from the background workers.
    /// </summary>
    public class RichTextBoxAppender : AppenderSkeleton
    {
        protected override void Append(LoggingEvent loggingEvent)
        {
            Application application = Application.Current;
            if (application == null)
            {
                return;
            }
            string text = RenderLoggingEvent(loggingEvent);
            application.Dispatcher.BeginInvoke((Action)(() =>
            {
                MainWindow mainWindow = application.MainWindow as MainWindow;
                if (mainWindow != null)
                {
                    mainWindow.richTextBox1.AppendText(text);
                    mainWindow.richTextBox1.ScrollToEnd();
                }
            }));
        }
    }
}
