/*
 * Loads an XBRL instance, taxonomy schema, linkbase or plain XML file and shows it several ways: a
 * document tree, an XML editor, one relationship tree per link type, formula and dimension trees,
 * and a concept grid. Opening a file records it in the recent list and builds an
 * XmlCachingResolver, with a proxy when one is configured. A BackgroundWorker then parses the
 * file, and its completion handler calls BuildViews on the UI thread. The loaded document is held
 * in xbrlDoc, which every later action reads; DTS validation, calculation and formula runs each
 * use their own worker and then show their output in the message tabs. Graphs are written as dot
 * files, rendered by an external dot executable on another worker and shown in a browser tab.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.XPath;
using WMM.Tapioca;
using WMM.Tapioca.Formula;
using WMM.Tapioca.Formula.Filters;
using WMM.Tapioca.Instance;
using WMM.Tapioca.Linkbase;
using WMM.Tapioca.Taxonomy;
using WMM.Tapioca.Utilities;
using WMM.Tapioca.Validate;
using WMM.Tapioca.XbrlDimension;
using TapiocaWpf.Utilities;
using TapiocaWpf.Views;
using TapiocaWpf.Model;
using TapiocaWpf.Rendering;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using System.Runtime.CompilerServices;

namespace TapiocaWpf.Views
{
    public partial class MainWindow : System.Windows.Window, IView
    {
        /// <summary>
        /// Path of the current document. OpenFile, OpenRecentFile and SaveAsFile set it; the load
        /// worker, the editor and both save commands read it.
        /// </summary>
        private string fileName;
        /// <summary>
        /// Path of the dot file last written. It is static and handed to DiagramGraphs by ref, and
        /// the diagram worker derives the image path from it.
        /// </summary>
        private static string pathToDotFile;
        /// <summary>
        /// Image written by the diagram worker in DoWork and read by its completion handler, which
        /// navigates the graph browser to it.
        /// </summary>
        private string diagramFile;    

        /// <summary>
        /// Each tree is created afresh on every load and lives inside a tab that ClearViews
        /// removes. Context-menu handlers find a tree again through PlacementTarget, and graph
        /// generation reads its SelectedItem.
        /// </summary>
        private TreeView treeViewDts;
        private TreeView tvPresentation;
        private TreeView tvDefinition;
        private TreeView tvCalculation;
        private TreeView tvDimension;
        private TreeView tvFormula;
        /// <summary>
        /// Holds whichever generic-link tree was handled last. During the fill pass it is looked up
        /// again for each network by tab header.
        /// </summary>
        private TreeView tvGeneric;
        /// <summary>
        /// The loaded document. It is assigned on the load worker thread and read on the UI thread
        /// from RunWorkerCompleted on; it is null after a failed load.
        /// </summary>
        private XbrlDocument xbrlDoc;
        /// <summary>
        /// A single progress window, shown before each diagram render and hidden when the render
        /// completes.
        /// </summary>
        private ProgressWindow progressWindow = new ProgressWindow();
        private UserSettings userSettings = new UserSettings();
        /// <summary>
        /// A no-op delegate invoked at Render priority through a Dispatcher. The call returns only
        /// after queued work of higher priority, rendering included, has run, so status text is
        /// painted before a long step goes on.
        /// </summary>
        private static Action EmptyDelegate = delegate() { };
        /// <summary>
        /// There is one worker per long task, and each is wired once in
        /// InitializeBackgroundWorkers. Calling RunWorkerAsync on a worker that is still busy
        /// throws InvalidOperationException.
        /// </summary>
        private BackgroundWorker backgroundWorkerOpenFile = new BackgroundWorker();
        private BackgroundWorker backgroundWorkerValidateDTS = new BackgroundWorker();
        private BackgroundWorker backgroundWorkerGenDiagram = new BackgroundWorker();
        private BackgroundWorker backgroundWorkerFormula = new BackgroundWorker();
        private BackgroundWorker backgroundWorkerCalculation = new BackgroundWorker();
        internal ICSharpCode.AvalonEdit.TextEditor textEditor;
        /// <summary>
        /// Built anew for each open, with a proxy when one is configured. Every document
        /// constructor of that load receives it, and it is later passed to the rendering window.
        /// </summary>
        private XmlCachingResolver resolver;
        private Stopwatch stopWatch;
        private TabItem TabItemFile;
        /// <summary>
        /// True from the first edit until a save. It keeps textEditor_TextChanged from adding the
        /// asterisk to the tab header more than once.
        /// </summary>
        private bool dirty = false;
        private Stopwatch stopWatchDTS;
        private Microsoft.Win32.SaveFileDialog saveFileDialog1;
        /// <summary>
        /// The item selected at double-click time; it is selected again after the browser has taken
        /// focus.
        /// </summary>
        private TreeViewItem m_OldSelectNode = null;

        /// <summary>
        /// A static command. Every MainWindow that is constructed adds a Ctrl+T gesture to it in
        /// AddHotKeys.
        /// </summary>
        public static RoutedCommand MyCommand = new RoutedCommand();

        public MainWindow()
        {
            // The UI culture is set before InitializeComponent, so resources loaded while the XAML
            // is built use the installed UI language.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InstalledUICulture;
            Application.Current.MainWindow = this;
            InitializeComponent();
            // The workers must be wired before any open, because OpenFile and OpenRecentFile start
            // backgroundWorkerOpenFile directly.
            InitializeBackgroundWorkers();

            //Create recent file list menu item
            CreateRecentFileMenuItem();

            // Add hot keys    
            AddHotKeys();
            // Default values, until the user chooses an engine and a file type in Settings
            if (userSettings.LayoutEngine.Length == 0)
            {
                // An empty LayoutEngine means the settings were never configured, so both engine
                // and output type are defaulted and saved. The diagram worker later passes them to
                // dot as -K and -T.
                userSettings.LayoutEngine = "dot";
                userSettings.FileType = "png";
                userSettings.Save();
            }
        }

        #region "Initializations"

        /// <summary>
        /// Initialize the background  workers.
        /// </summary>
        private void InitializeBackgroundWorkers()
        {
            // Each pair splits a task into thread-pool work (DoWork) and a UI-thread follow-up
            // (RunWorkerCompleted), which may touch controls directly.
            backgroundWorkerGenDiagram.DoWork += new DoWorkEventHandler(backgroundWorkerGenDiagram_DoWork);
            backgroundWorkerGenDiagram.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorkerGenDiagram_RunWorkerCompleted);
            
            backgroundWorkerFormula.DoWork += new DoWorkEventHandler(backgroundWorkerFormula_DoWork);
            backgroundWorkerFormula.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorkerFormula_RunWorkerCompleted);

            backgroundWorkerCalculation.DoWork += new DoWorkEventHandler(backgroundWorkerCalculation_DoWork);
            backgroundWorkerCalculation.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorkerCalculation_RunWorkerCompleted);

            backgroundWorkerOpenFile.DoWork += new DoWorkEventHandler(backgroundWorkerOpenFile_DoWork);
            backgroundWorkerOpenFile.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorkerOpenFile_RunWorkerCompleted);

            backgroundWorkerValidateDTS.DoWork += new DoWorkEventHandler(backgroundWorkerValidateDTS_DoWork);
            backgroundWorkerValidateDTS.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorkerValidateDTS_RunWorkerCompleted);
        }

        /// <summary>
        /// Create the list of menu item open recent documents.
        /// </summary>
        private void CreateRecentFileMenuItem()
        {
            // When settings hold no list, the result is an empty submenu instead of an exception.
            List<string> recentfiles = userSettings.RecentlyOpenedFiles;
            if (recentfiles == null)
            {
                recentfiles = new List<string>();
            }

            int counter = 1;
            foreach (string recentfile in recentfiles)
            {
                MenuItem recentFileMenuItem = new MenuItem();
                // Names are numbered in list order, so the third saved path becomes
                // recentFile3ToolStripMenuItem. The header holds the full path, which the click
                // handler reads back as the file to open.
                recentFileMenuItem.Name = "recentFile" + counter + "ToolStripMenuItem";
                recentFileMenuItem.Header = recentfile;
                // All items share one handler, which tells them apart only by Header.
                recentFileMenuItem.Click += new RoutedEventHandler(recentFile1MenuItem_Click);
                // The submenu is built only at construction, so paths added during this session
                // show up after the next start.
                recentFilesMenuItem.Items.Add(recentFileMenuItem);
                counter++;
            }
        }

        private void InitializeViews()
        {
            ResourceManager resources = new ResourceManager(
               "Tapioca.Views.MainForm",
               System.Reflection.Assembly.GetExecutingAssembly());         
        }

        /// <summary>
        /// Show the model change message in the status bar.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ModelChange(Object sender, ModelChangeEventArgs e)
        {
            // Invoke blocks until the UI thread has set the text, which lets this method be called
            // from a worker thread.
            this.Dispatcher.Invoke((Action)(() =>
            {
                this.MessageTextBlock.Text = e.Message;
            }));

            //// Avoid to block the ui with a long process
            this.MessageTextBlock.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }
        #endregion

        #region "Events and Methods of UI"
        /// <summary>
        /// Paired with Window_Closed, so the Controller holds this view only while the window is
        /// open.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Register this view with the Controller object.
            Controller.Instance.RegisterView(this);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Unregister this view with the Controller object.
            Controller.Instance.UnregisterView(this);

        }

        private void ButtonOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenFile();
        }

        /// <summary>
        /// Open Open XBRL instance file(xbrl) or taxonomy schema(xsd).
        /// </summary>
        private void OpenFile()
        {            
            // Any file may be picked. The load worker decides how to treat it from the parsed
            // DocType, not from the extension.
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.FileName = string.Empty;

            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            // ShowDialog returns a nullable bool, and only an explicit true means a file was
            // chosen; cancel or close leaves the current views as they were.
            if (result == true)
            {
                // Views are cleared and the file is added to the recent list before the proxy is
                // set up. A proxy error that returns below therefore leaves empty views with the
                // new path already recorded.
                ClearViews();
                this.tabControlMessages.SelectedIndex = 0;
                this.richTextBox1.Focus();
                fileName = dlg.FileName;
                UpdateListOfRecentFiles();

                resolver = new XmlCachingResolver(true);
                // A proxy is assigned only when a server name has been saved; otherwise
                // ProxyServer is not set on the new resolver.
                if (userSettings.Server.Length > 0)
                {
                    // The domain of your organization for autentication
                    ICredentials credentials = new NetworkCredential(userSettings.UserName, userSettings.Password, userSettings.Domain);
                    try
                    {
                        // The address is server and port joined by a colon, so server 'proxy' and
                        // port '8080' give 'proxy:8080'. True bypasses the proxy for local
                        // addresses, and the empty array adds no other bypass entries. A malformed
                        // address makes WebProxy throw UriFormatException.
                        resolver.ProxyServer = new WebProxy(userSettings.Server + ":" + userSettings.Port, true, new string[0], credentials);
                    }
                    catch (UriFormatException uriFormatException)
                    {
                        if (userSettings.Server.Length == 0)
                        {
                            MessageBox.Show("The proxy server must be configured");
                            return;
                        }
                        // With a bad proxy address the load is not started.
                        MessageBox.Show("Error on proxy: " + userSettings.Server + ":" + userSettings.Port + Environment.NewLine + uriFormatException.Message);
                        return;
                    }
                }
                // The timer is read in RunWorkerCompleted, so the reported load time covers
                // parsing and DTS discovery on the worker but not view building, which is timed
                // separately.
                stopWatch = Stopwatch.StartNew();
                this.MessageTextBlock.Text = "DTS discovery...";

                this.MessageTextBlock.InvalidateVisual();
                // The worker reads fileName and resolver, so neither may change until it
                // completes.
                this.backgroundWorkerOpenFile.RunWorkerAsync();
            }
        }

        private void ClearViews()
        {
            // Every view that BuildViews fills is emptied, so a new load or a close starts from
            // nothing. The trees sit inside the removed tabs and are recreated on the next load.
            this.richTextBox1.Document.Blocks.Clear();
            // Navigating to about:blank empties both browsers without loading a page.
            this.webBrowserMsg.Navigate("about:blank");
            this.webBrowserGraph.Navigate("about:blank");
            this.dgConcepts.ItemsSource = null;           
            this.tabControlLinkbases.Items.Clear();
            this.tabControlDTS.Items.Clear();   
            this.InvalidateVisual();         
        }

        private void UpdateListOfRecentFiles()
        {
            // The list is changed in place, then written back and saved. It is not reordered, so a
            // path already present keeps its position.
            List<string> recentfiles = userSettings.RecentlyOpenedFiles;

            if (!recentfiles.Contains(fileName))
            {
                recentfiles.Add(fileName);
            }

            // Each call adds at most one path, so the count never passes 11, and trimming at
            // exactly 11 keeps ten. For example, ten saved paths plus a new one give 11, and the
            // oldest entry at index 0 is dropped.
            if (recentfiles.Count == 11) //10 file max.
            {
                recentfiles.RemoveAt(0);
            }

            userSettings.RecentlyOpenedFiles = recentfiles;
            userSettings.Save();
        }

        /// <summary>
        /// This runs on a thread-pool thread. Controls are touched only through the Dispatcher, and
        /// every exception is caught here so that RunWorkerCompleted always runs. The document
        /// before is let go first, so a load that fails leaves none.
        /// </summary>
        private void backgroundWorkerOpenFile_DoWork(object sender, DoWorkEventArgs e)
        {
            xbrlDoc = null;
            try
            {
                // This first parse only finds out what kind of document this is; DocType then
                // decides which richer type wraps it.
                XbrlDocument doc = new XbrlDocument(null,fileName, string.Empty, string.Empty, resolver);

                if(doc.DocType == "xbrl")
                {
                    // An instance is wrapped as InstanceDocument over the same parse and resolver,
                    // and a ValidateInstance is then constructed for it. The validator object is
                    // not stored.
                    xbrlDoc = new InstanceDocument(doc, resolver);
                    ValidateInstance validateInstance = new ValidateInstance(xbrlDoc as InstanceDocument);                   
                }               
                else if (doc.DocType == "schema")
                {
                    // The status text goes through the Dispatcher because this runs on the worker
                    // thread, and Invoke waits until the UI thread has applied it.
                    MessageTextBlock.Dispatcher.Invoke((Action)(() =>
                    {
                        this.MessageTextBlock.Text = "Loading schema..." + doc.FileName;
                    }));
                    xbrlDoc = new TaxonomySchema(doc, resolver);
                }               
                else if (doc.DocType == "linkbase")
                {
                    MessageTextBlock.Dispatcher.Invoke((Action)(() =>
                    {
                        this.MessageTextBlock.Text = "Loading linkbase..." + doc.FileName;
                    }));
                    xbrlDoc = new LinkbaseDocument(doc, resolver);

                }
                else
                {
                    MessageTextBlock.Dispatcher.Invoke((Action)(() =>
                    {
                        this.MessageTextBlock.Text = "Loading xml document..." + doc.FileName;
                    }));
                    // A document that is not an instance, schema or linkbase keeps the generic
                    // parse. A DTS is still built for it, so the trees and the concept grid have
                    // schemas to show, and it is then validated against those schemas.
                    xbrlDoc = doc;
                    xbrlDoc.Dts = new DTS(doc, resolver);
                    ValidateXmlDoc();
                }

                // The status is cleared only after a successful load; when an exception is thrown
                // it is left as it was.
                MessageTextBlock.Dispatcher.Invoke((Action)(() =>
                {
                    this.MessageTextBlock.Text = "";
                }));

                //// Avoid to block the ui with a long process
                MessageTextBlock.Dispatcher.Invoke((Action)(() =>
                {
                    this.MessageTextBlock.InvalidateVisual();
                }));
                
            }
            catch (XmlException ex)
            {
                // Each failure kind ends in a message box, and the worker then completes normally.
                MessageBox.Show(ex.Message);
            }
            catch (WebException ex)
            {
                // A WebException is a network error while a referenced file is being fetched, so
                // the message points to the proxy settings.
                MessageBox.Show("The proxy server must be configured\n" + ex.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void backgroundWorkerOpenFile_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // xbrlDoc stays null when the load failed, because DoWork swallowed the exception.
            // Without this return, the view building below would fail on a null document; what
            // acts on a document is turned off, as the document before is gone.
            if (xbrlDoc == null)
            {
                ButtonValidateDTS.IsEnabled = false;
                ButtonCalculation.IsEnabled = false;
                ButtonFormula.IsEnabled = false;
                ButtonClose.IsEnabled = false;
                renderingMenuItem.IsEnabled = false;
                return;
            }
            // From here on xbrlDoc is a loaded document, and the window title shows its file name.
            Title = "Tapioca - " + xbrlDoc.FileName;
            this.stopWatch.Stop();
            TimeSpan ts = this.stopWatch.Elapsed;          
            // The format is mm:ss.fff, so 83.5 seconds prints as 01:23.500; hours are not shown.
            this.richTextBox1.AppendText("Document loaded in " + ts.ToString(@"mm\:ss\.fff") + "\n");

            // Views are built on the UI thread because they create controls, so a large DTS holds
            // the window for the whole of BuildViews.
            BuildViews();

            // Enabled button to validate and display xml document 
            ButtonValidateDTS.IsEnabled = true;
            // The calculation and formula buttons are enabled later, by CreateTreeViewLinkbases
            // and CreateTreeViewFormula, and only when the DTS has calculation networks or a
            // formula linkbase.
            ButtonClose.IsEnabled = true;

            // Enable rendering menu item
            if (xbrlDoc.NamespaceManager.HasNamespace("us-gaap"))
            {
                renderingMenuItem.IsEnabled = true;
            }
        }

        private void BuildViews()
        {
            // The status is set and rendered first, because the tree building below runs on the UI
            // thread and nothing repaints until it returns.
            MessageTextBlock.Text = "Building Views...";
            MessageTextBlock.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
            Stopwatch buildViewsTime = Stopwatch.StartNew();

            // Order matters here. The DTS tree goes to its own tab control, while the editor tab
            // is added to tabControlLinkbases before any linkbase tab. Index 0 there, which
            // CreateTreeViewLinkbases selects at its end, is therefore the file editor.
            CreateTreeViewDTS();
            CreateXmlEditor();
            CreateTreeViewLinkbases();
            // The concept grid comes last; its rows are taken from xbrlDoc.Dts.GetAllConcepts.
            ListAllConcepts();

            buildViewsTime.Stop();
            TimeSpan ts = buildViewsTime.Elapsed;

            this.MessageTextBlock.Text = "";
            this.MessageTextBlock.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);            
            this.richTextBox1.AppendText("Build Views in " + ts.ToString(@"mm\:ss\.fff") + "\n");
            this.richTextBox1.ScrollToEnd();
        }

        /// <summary>
        /// Builds the DTS tab: a root for the loaded document, then schemas, imported schemas and
        /// linkbases, each nested under whatever refers to it. The Tag of every node holds the path
        /// or URL that treeViewDts_MouseDoubleClick navigates to.
        /// </summary>
        private void CreateTreeViewDTS()
        {
            TabItem tabDTS = new TabItem
            {
                Header = "DTS"
            };

            treeViewDts = new TreeView();
            treeViewDts.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            treeViewDts.VerticalContentAlignment = VerticalAlignment.Stretch;
            treeViewDts.BorderThickness = new Thickness(2);
            // FindResource throws when the key is not found, so a FontStyle resource must be in
            // scope. The other trees and the editor rely on the same key.
            treeViewDts.Style = (Style)treeViewDts.FindResource("FontStyle");
            treeViewDts.Name = "treeViewDts";
            treeViewDts.Margin = new Thickness(0, 0, 0, 0);
            treeViewDts.MouseDoubleClick += new MouseButtonEventHandler(treeViewDts_MouseDoubleClick);
            tabDTS.Content = treeViewDts;
            tabControlDTS.Items.Add(tabDTS);
            tabControlDTS.SelectedIndex = 0;

            //// Add ContextMenu
            ContextMenu cm = this.FindResource("cmDTS") as ContextMenu;
            //// Set the ContextMenu property of the TreeView
            treeViewDts.ContextMenu = cm;
            
            // Determine the rootNode File    
            TreeViewItem documentNode = new TreeViewItem(){Header = xbrlDoc.FileName, Tag = xbrlDoc.PathFile};
            // The root's Tag is the document path. It also serves as the base for any child whose
            // own Tag is a relative reference.
            treeViewDts.Items.Add(documentNode);

            // Every schema of the DTS is visited, but what gets attached depends on the kind of
            // document loaded.
            foreach (TaxonomySchema schema in xbrlDoc.Dts.TaxonomySchemas)
            {
                // For an instance, only schemas it refers to directly (ParentDocument is the
                // instance) become children, with their imports and linkbases hung below them.
                if (xbrlDoc.DocType == "xbrl")
                {
                    if (schema.ParentDocument != null
                       && schema.ParentDocument == xbrlDoc)
                    {                     
                       TreeViewItem schemaNode = new TreeViewItem(){ Header = schema.FileName, Foreground = Brushes.Black, Tag = schema.PathFile };

                       documentNode.Items.Add(schemaNode);
                        
                       // GetExternalSchema adds children to schemaNode in place and returns that
                       // same node, so the assignment does not change which node is used.
                       schemaNode = GetExternalSchema(schema.XmlSchema, schemaNode);

                       foreach (LinkbaseDocument linkbase in xbrlDoc.Dts.LinkbaseDocuments)
                       {
                           // A linkbase belongs to a schema when its Schema is the same XmlSchema
                           // object.
                           if (linkbase.Schema != null && linkbase.Schema == schema.XmlSchema)
                           {
                               TreeViewItem linkbaseNode = new TreeViewItem(){ Header = linkbase.FileName + " - linkbase", Foreground = Brushes.Black, Tag = linkbase.PathFile };                               

                               schemaNode.Items.Add(linkbaseNode);
                               linkbaseNode = GetSchemaFromLinkbase(linkbase, linkbaseNode);
                           }
                       }

                     }
                }
                else if (xbrlDoc.DocType == "schema")
                {
                    // For a schema document, the schemas it refers to directly are listed. The DTS
                    // entry for the document itself, matched by file name, puts its imports and
                    // linkbases directly under the root.
                    if (schema.ParentDocument == xbrlDoc)
                    {
                        TreeViewItem schemaNode = new TreeViewItem() { Header = schema.FileName, Foreground = Brushes.Black, Tag = schema.PathFile };
                        documentNode.Items.Add(schemaNode);
                    }

                    if (schema.FileName == xbrlDoc.FileName)
                    {
                        documentNode = GetExternalSchema(schema.XmlSchema, documentNode);
                        
                        foreach (LinkbaseDocument linkbase in xbrlDoc.Dts.LinkbaseDocuments)
                        {
                            // In this branch xbrlDoc is a TaxonomySchema, since the load worker
                            // creates one for DocType 'schema'.
                            if (linkbase.Schema != null && linkbase.Schema == ((TaxonomySchema)(xbrlDoc)).XmlSchema)
                            {
                                TreeViewItem linkbaseNode = new TreeViewItem() { Header = linkbase.FileName + " - linkbase", Foreground = Brushes.Black, Tag = linkbase.PathFile };

                                documentNode.Items.Add(linkbaseNode);
                                linkbaseNode = GetSchemaFromLinkbase(linkbase, linkbaseNode);
                            }
                        }
                    }                   

                }               
                else // Xml document
                {
                    // For a plain XML document, the schemas it refers to directly are listed. The
                    // imports of every schema in the DTS are then added under the root, not under
                    // their own schema's node.
                    if (schema.ParentDocument == xbrlDoc)
                    {
                        TreeViewItem schemaNode = new TreeViewItem() { Header = schema.FileName, Foreground = Brushes.Black, Tag = schema.PathFile };
                        documentNode.Items.Add(schemaNode);
                    }

                    documentNode = GetExternalSchema(schema.XmlSchema, documentNode);
                }  
            }

           // Add Linkbase Document node
            AddLinkbaseNode(documentNode);
        }

        private void CreateXmlEditor()
        {
            // The header is the bare file name; textEditor_TextChanged appends an asterisk to it
            // and the save commands remove it.
            TabItemFile = new TabItem
            {
                Header = GetFileName(fileName)
            };

            textEditor = new ICSharpCode.AvalonEdit.TextEditor();

            // Enable/Disable line numbers
            this.textEditor.ShowLineNumbers = true;

            // Set editor font
            textEditor.Style = (Style)textEditor.FindResource("FontStyle");


            // Add ContextMenu
            ContextMenu cm = this.FindResource("cmAvalonEdit") as ContextMenu;
            // Set the ContextMenu property of the editor
            textEditor.ContextMenu = cm;          

            // The editor reads the file from disk again, not from the parsed document, so it shows
            // the file's exact text.
            textEditor.Load(fileName);
            // XML highlighting is used for every document kind, since instances, schemas and
            // linkbases are all XML.
            textEditor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinitionByExtension(".xml");
            TabItemFile.Content = textEditor;
            this.tabControlLinkbases.Items.Add(TabItemFile);           

            // The focus events switch the Find button, so Find is enabled only while the editor
            // has focus.
            textEditor.GotFocus +=new RoutedEventHandler(textEditor_GotFocus);
            textEditor.LostFocus +=new RoutedEventHandler(textEditor_LostFocus);           
            textEditor.TextChanged += new EventHandler(textEditor_TextChanged);

        }

        /// <summary>
        /// Attaches every linkbase whose Instance is the loaded document, each one expanded with
        /// the schemas it refers to.
        /// </summary>
        private void AddLinkbaseNode(TreeViewItem instanceNode)
        {
            foreach (LinkbaseDocument linkbase in xbrlDoc.Dts.LinkbaseDocuments)
            {
                if (linkbase.Instance != null && linkbase.Instance == xbrlDoc)
                {
                    TreeViewItem linkbaseNode = new TreeViewItem(){ Header = linkbase.FileName + " - linkbase", Foreground = Brushes.Black, Tag = linkbase.PathFile};
                    instanceNode.Items.Add(linkbaseNode);
                    linkbaseNode = GetSchemaFromLinkbase(linkbase, linkbaseNode);
                }
            }
        }

        /// <summary>
        /// Expands a linkbase node from three sources in turn: xsi:schemaLocation, arcroleRef hrefs
        /// and roleRef hrefs. Each schema found is expanded through GetExternalSchema, which calls
        /// back into this method for linkbases of imported schemas, so the tree grows recursively.
        /// </summary>
        private TreeViewItem GetSchemaFromLinkbase(LinkbaseDocument linkbase, TreeViewItem linkbaseNode)
        {
            GetSchemaInXsiLocation(linkbase, linkbaseNode);
            GetSchemaInArcRoleRef(linkbase, linkbaseNode);
            GetSchemaInRoleRef(linkbase, linkbaseNode);
            return linkbaseNode;
        }

        private void GetSchemaInArcRoleRef(LinkbaseDocument linkbase, TreeViewItem linkbaseNode)
        {
            // Looking for element <link:arcroleRef roleURI="http://fasb.org/us-gaap/role/exp/StmtScenarioUnclassifiedAndAmountNotSum" xlink:type="simple" xlink:href="http://xbrl.fasb.org/us-gaap/2011/us-gaap-stm-soc-eq-2011-01-31.xsd#StmtScenarioUnclassifiedAndAmountNotSum" />
            IEnumerable<XElement> arcroles = from c in linkbase.ThisXDocument.Root.Elements() where c.Name.LocalName.Equals("arcroleRef") select c;
            // Only direct children of the linkbase root named arcroleRef are read, in any
            // namespace.
            foreach (XElement element in arcroles)
            {
                XNamespace ns = @"http://www.w3.org/1999/xlink";
                
                string arcroleURI = (string)element.Attribute("arcroleURI") ?? string.Empty;
                // The href is looked up in the XLink namespace; an unqualified href attribute does
                // not match.
                XAttribute hrefAttribute = element.Attribute(ns + "href");
                
                if (hrefAttribute != null)
                {                   
                    // An href whose Url part is empty is skipped. So is one whose Url already tags
                    // a child of this linkbase node, which keeps each referenced schema to one
                    // entry per linkbase.
                    HyperlinkReference xp = new HyperlinkReference(hrefAttribute.Value);
                    if (xp.Url.Length != 0 && !ContainNodeName(linkbaseNode, xp))
                    {
                        // The header is the last path segment of the Url, so '../dir/x.xsd' shows
                        // 'x.xsd'. The Tag keeps the Url as written, which may be relative.
                        TreeViewItem schemaNode = new TreeViewItem(){ Header = GetFileName(xp.Url), Foreground = Brushes.Black, Tag = xp.Url };

                        linkbaseNode.Items.Add(schemaNode);

                        // GetSchemaFromLinkbase returns null when no DTS schema matches;
                        // GetExternalSchema then leaves the node without children.
                        schemaNode = GetExternalSchema(GetSchemaFromLinkbase(xp.Url), schemaNode);
                    }
                }
            }
        }

        /// <summary>
        /// Works like GetSchemaInArcRoleRef for roleRef elements. Both use the same duplicate
        /// check, so a schema referred to by both kinds of element appears once.
        /// </summary>
        private void GetSchemaInRoleRef(LinkbaseDocument linkbase, TreeViewItem linkbaseNode)
        {
            IEnumerable<XElement> roleRef = from c in linkbase.ThisXDocument.Root.Elements() where c.Name.LocalName.Equals("roleRef") select c;
            foreach (XElement element in roleRef)
            {
                XNamespace ns = @"http://www.w3.org/1999/xlink";
                string roleURI = (string)element.Attribute("roleURI") ?? string.Empty;
                XAttribute hrefAttribute = element.Attribute(ns + "href");
                
                if (hrefAttribute != null)
                {
                    HyperlinkReference xp = new HyperlinkReference(hrefAttribute.Value);
                    if (xp.Url.Length != 0 && !ContainNodeName(linkbaseNode, xp))
                    {                        
                        TreeViewItem schemaNode = new TreeViewItem(){ Header = GetFileName(xp.Url), Foreground = Brushes.Black, Tag = xp.Url };

                        linkbaseNode.Items.Add(schemaNode);

                        schemaNode = GetExternalSchema(GetSchemaFromLinkbase(xp.Url), schemaNode);
                    }
                }
            }
        }

        /// <summary>
        /// Compares only the direct children of the node, by Tag. Children added from
        /// xsi:schemaLocation carry the raw location as their Tag and count too.
        /// </summary>
        private bool ContainNodeName(TreeViewItem linkbaseNode, HyperlinkReference xp)
        {
            foreach (TreeViewItem treeNode in linkbaseNode.Items)
            {
                if (treeNode.Tag as string == xp.Url)
                {                    
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lists the schemas named in the root's xsi:schemaLocation, which holds
        /// whitespace-separated pairs of namespace and location. Only the locations, the odd
        /// positions, become nodes.
        /// </summary>
        private void GetSchemaInXsiLocation(LinkbaseDocument linkbase, TreeViewItem linkbaseNode)
        {
            XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
            //
            //Attention: schemaLocation can contain  [namespace anyURI]
            //
            string locationUri = (string)linkbase.ThisXDocument.Root.Attribute(xsi + "schemaLocation") ?? string.Empty;
            
            if (locationUri != null)
            {
                // Runs of whitespace collapse to single spaces, so Split(' ') yields the bare
                // tokens. 'nsA  a.xsd\n nsB b.xsd' gives four tokens; i then takes 0 and 2 and
                // reads 'a.xsd' and 'b.xsd'.
                locationUri = locationUri.TrimEnd().TrimStart().Replace("  ", " ");
                locationUri = Regex.Replace(locationUri, @"\s+", " ");                
                string[] pathArray = locationUri.ToString().Split(' ');
                
                // A missing or empty attribute gives one empty token, and nothing is added.
                if (pathArray.Length > 1)
                {
                    string baseAttribute = (string)linkbase.ThisXDocument.Root.Attribute("base") ?? string.Empty;
                    var baseUri = linkbase.ThisXDocument.Root.BaseUri;

                    for (int i = 0; i < pathArray.Length; i += 2)
                    {
                        string name = pathArray[i + 1];
                        TreeViewItem schemaNode = new TreeViewItem(){ Header = GetFileName(name), Foreground = Brushes.Black, Tag = name };

                        linkbaseNode.Items.Add(schemaNode);

                        schemaNode = GetExternalSchema(GetSchemaFromLinkbase(name), schemaNode);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the text after the last '/' or, when there is no '/', after the last '\'. So
        /// 'a/b/c.xsd' gives 'c.xsd' and 'C:\t\d.xsd' gives 'd.xsd'. A bare 'e.xsd' has neither, so
        /// start stays -1 and Substring(0) returns it whole.
        /// </summary>
        private string GetFileName(string href)
        {
            string fileName = href;

            int start = href.LastIndexOf('/');
            if (start == -1)
            {
                start = href.LastIndexOf('\\');
                if (start != -1)
                {
                    fileName = href.Substring(start + 1);
                }
            }
            fileName = href.Substring(start + 1);

            return fileName;
        }

        /// <summary>
        /// Finds the XmlSchema for a referenced location, checking each DTS schema in turn. A
        /// schema with the same file name wins first, so equal names in different folders match
        /// whichever comes first; after that, a direct import whose SourceUri equals the location
        /// exactly is taken. Returns null when neither is found.
        /// </summary>
        private XmlSchema GetSchemaFromLinkbase(string fileName)
        {
            foreach (TaxonomySchema schema in xbrlDoc.Dts.TaxonomySchemas)
            {
                if (schema.FileName == GetFileName(fileName))
                {
                    return schema.XmlSchema;
                }                

                //search in schema.Includes for the current schemaLocation
                foreach (XmlSchemaObject xso in schema.XmlSchema.Includes)
                {
                    XmlSchema currentSchema = null;
                    // Only imports are followed; include and redefine entries in Includes are
                    // passed over.
                    if (xso is XmlSchemaImport)
                    {
                        currentSchema = ((XmlSchemaImport)xso).Schema;
                        if (currentSchema.SourceUri == fileName)
                        {
                            return currentSchema;
                        }
                    }
                }
            } 
            return null;
        }

        /// <summary>
        /// Recursively adds each import of currentSchema as a child, putting the import's own
        /// imports and the linkbases attached to it below that child. Null input returns the node
        /// unchanged, which ends the recursion for unresolved references.
        /// </summary>
        private TreeViewItem GetExternalSchema(XmlSchema currentSchema, TreeViewItem schemaNode)
        {
            if (currentSchema == null)
            {
                return schemaNode;
            }

            //search in schema.Includes for the current schemaLocation
            foreach (XmlSchemaObject xso in currentSchema.Includes)
            {
                XmlSchema externalSchema = null;
                if (xso is XmlSchemaImport)
                {
                    externalSchema = ((XmlSchemaImport)xso).Schema;

                    // The header is the last segment of SourceUri, and the Tag keeps the full
                    // SourceUri for navigation.
                    string filename = System.IO.Path.GetFileName(externalSchema.SourceUri);
                    TreeViewItem schemaNode2 = new TreeViewItem(){ Header = filename, Foreground = Brushes.Black, Tag = externalSchema.SourceUri };                   

                    schemaNode.Items.Add(schemaNode2);

                    // The depth of the recursion follows the import chain, and a schema imported
                    // from several places is added under each of them.
                    schemaNode2 = GetExternalSchema(externalSchema, schemaNode2);

                    // Find Linkbase Document for theschemaNode
                    foreach (LinkbaseDocument linkbase in xbrlDoc.Dts.LinkbaseDocuments)
                    {
                        if (linkbase.Schema != null && linkbase.Schema == externalSchema)
                        {
                            TreeViewItem linkbaseNode = new TreeViewItem(){ Header = linkbase.FileName + " - linkbase", Foreground = Brushes.Black, Tag = linkbase.PathFile};
                            schemaNode2.Items.Add(linkbaseNode);
                            linkbaseNode = GetSchemaFromLinkbase(linkbase, linkbaseNode);
                        }
                    }
                }
            }                      

            return schemaNode;
        }

        /// <summary>
        /// Validation of the xml document. 
        /// </summary>
        private void ValidateXmlDoc()
        {
            // Because a handler is supplied, XDocument.Validate reports problems to it instead of
            // throwing XmlSchemaValidationException for each one.
            ValidationEventHandler eventHandler = new ValidationEventHandler(ValidationHandler);

            try
            {                
                XmlSchemaSet xmlSchemaSet = new XmlSchemaSet();
                
                foreach (TaxonomySchema schema in xbrlDoc.Dts.TaxonomySchemas)
                {
                    // Only the schemas that the document itself names are added to the validation
                    // set.
                    if (schema.ParentDocument == xbrlDoc)
                    {
                        xmlSchemaSet.Add(schema.XmlSchemaSet);
                    }
                }
                this.Dispatcher.Invoke((Action)(() =>
                {
                    this.richTextBox1.AppendText("Validating xml document: " + xbrlDoc.FileName + " targetNamespace:");
                }));
                
                // The final true adds schema information to the validated XDocument's nodes.
                xbrlDoc.ThisXDocument.Validate(xmlSchemaSet, eventHandler, true);

            }
            catch (XmlSchemaValidationException ex)
            {                
                this.richTextBox1.AppendText("Validation error on ValidateInstance:" + ex.Message);
            }
        }

        /// <summary>
        /// Runs on the load worker thread, so the output goes through the Dispatcher. Only the
        /// error's position is printed, line then column, not its message.
        /// </summary>
        private void ValidationHandler(object sender, ValidationEventArgs e)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                this.richTextBox1.AppendText("Validation error on ValidateInstance, LineNumber:" + e.Exception.LineNumber + ":" + e.Exception.LinePosition);
            }));
        }
        /// <summary>
        /// Build a tree of linkbase of type specified. 
        /// </summary>
        private void CreateTreeViewLinkbases()
        {
            // Makes two passes over NetworkGraphs: the first creates at most one tab per link
            // type, and the second fills the trees. TupleNG.Item1 is the link element name, Item2
            // the role URI and Item4 the arcrole shown for each network.
            TabItem tabDefinition = null;
            TabItem tabCalculation = null;
            TabItem tabPresentation = null;

            // One context menu is shared by all linkbase trees; its handlers tell the trees apart
            // by the name of the PlacementTarget.
            ContextMenu cm = this.FindResource("contextMenu") as ContextMenu;

            //Create a tree view by Linkbase Type (Presentation, Calculation, Definition ...)            
            foreach (NetworkGraph ng in xbrlDoc.Dts.NetworkGraphs)
            {
                if (ng.TupleNG.Item1.Equals("presentationLink"))
                {
                    if (tabPresentation == null)
                    {
                        tabPresentation = new TabItem
                        {
                            Header = "Presentation"
                        };

                        tvPresentation = new TreeView();
                        tvPresentation.Style = (Style)tvPresentation.FindResource("FontStyle");
                        tvPresentation.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                        tvPresentation.VerticalContentAlignment = VerticalAlignment.Stretch;
                        tvPresentation.Name = "tvPresentation";
                        tabPresentation.Content = tvPresentation;
                        tabControlLinkbases.Items.Add(tabPresentation);

                        tvPresentation.ContextMenu = cm;                                              
                        tvPresentation.PreviewMouseRightButtonDown += new MouseButtonEventHandler(treeView_MouseRightButtonDown);
                    }
                }
                else if (ng.TupleNG.Item1.Equals("definitionLink"))
                {
                    if (tabDefinition == null)
                    {
                        tabDefinition = new TabItem
                                            {
                                                Header = "Definition"
                                            };

                        tvDefinition = new TreeView();
                        tvDefinition.Style = (Style)tvDefinition.FindResource("FontStyle");
                        tvDefinition.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                        tvDefinition.VerticalContentAlignment = VerticalAlignment.Stretch;
                        tvDefinition.Name = "tvDefinition";
                        tabDefinition.Content = tvDefinition;
                        tabControlLinkbases.Items.Add(tabDefinition);
                        tvDefinition.ContextMenu = cm;
                        tvDefinition.PreviewMouseRightButtonDown += new MouseButtonEventHandler(treeView_MouseRightButtonDown);
                    }
                    
                }
                else if (ng.TupleNG.Item1.Equals("calculationLink"))
                {
                    if (tabCalculation == null)
                    {
                        // Calculation is offered only when at least one calculation network
                        // exists.
                        ButtonCalculation.IsEnabled = true;
                        tabCalculation = new TabItem
                        {
                            Header = "Calculation"
                        };
                        tvCalculation = new TreeView();
                        tvCalculation.Style = (Style)tvCalculation.FindResource("FontStyle");
                        tvCalculation.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                        tvCalculation.VerticalContentAlignment = VerticalAlignment.Stretch;
                        tvCalculation.Name = "tvCalculation";
                        tabCalculation.Content = tvCalculation;
                        tabControlLinkbases.Items.Add(tabCalculation);
                        tvCalculation.ContextMenu = cm;
                        tvCalculation.PreviewMouseRightButtonDown += new MouseButtonEventHandler(treeView_MouseRightButtonDown);
                    }
                }
                else if (!ng.TupleNG.Item1.Equals("labelLink") && !ng.TupleNG.Item1.Equals("referenceLink"))
                {
                    // Generic tabs are not created when the set contains a formula linkbase. In
                    // that case the formula tree built later takes their place. Networks of one
                    // link type share one tab.
                    if (!IsFormulaLinkbase() && !tabControlLinkbases.Items.OfType<TabItem>().Any(t => ng.TupleNG.Item1.Equals(t.Header)))
                    {
                        // The header is the link name itself, which the fill pass uses to find
                        // this tab again.
                        TabItem tabGeneric = new TabItem
                        {
                            Header = ng.TupleNG.Item1
                        };

                        tvGeneric = new TreeView();                       
                        tvGeneric.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                        tvGeneric.VerticalContentAlignment = VerticalAlignment.Stretch;
                        // The name is 'tv' plus the link name with 'Link' removed, so 'fooLink'
                        // becomes 'tvfoo'. The context-menu handlers strip 'tv' to get the type
                        // back.
                        tvGeneric.Name = "tv" + ng.TupleNG.Item1.Replace("Link", "");
                        tvGeneric.ContextMenu = cm;                       
                        tvGeneric.PreviewMouseRightButtonDown += new MouseButtonEventHandler(treeView_MouseRightButtonDown);

                        tabGeneric.Content = tvGeneric;
                        tabControlLinkbases.Items.Add(tabGeneric);                        
                    }

                }
            }
            foreach (NetworkGraph ng in xbrlDoc.Dts.NetworkGraphs)
            {
                if (ng.TupleNG.Item1.Equals("presentationLink"))
                {
                    // Networks with the same role definition share one root. Each network adds a
                    // child headed by its arcrole, with one 'from --> to' line per relationship.
                    string roleType = GetDefinitionOfRoleType(ng.TupleNG.Item2);
                    TreeViewItem root = null;
                    ContainsNode(tvPresentation, roleType);

                    if (!ContainsNode(tvPresentation, roleType))
                    { 
                        root = new TreeViewItem(){Header = roleType};
                        tvPresentation.Items.Add(root);
                    }
                    else
                    {
                        root = GetTreeViewItem(tvPresentation, roleType);
                    }

                    TreeViewItem graphTypenode = new TreeViewItem(){Header = ng.TupleNG.Item4}; // Display the link Type 
                    root.Items.Add(graphTypenode);
                    
                    foreach (Arc networkRelationship in ng.NetworkRelationships)
                    {
                        TreeViewItem itemNode = new TreeViewItem(){Header = networkRelationship.FromId + " --> " + networkRelationship.ToId };
                        graphTypenode.Items.Add(itemNode);                      
                    }

                    // Set default selected item in treeview
                    (tvPresentation.Items[0] as TreeViewItem).IsSelected = true;
                }
                else if (ng.TupleNG.Item1.Equals("definitionLink"))
                {
                    string roleType = GetDefinitionOfRoleType(ng.TupleNG.Item2);
                    TreeViewItem root = null;

                    if (!ContainsNode(tvDefinition, roleType))
                    {
                        root = new TreeViewItem(){Header = roleType};
                        tvDefinition.Items.Add(root);
                    }
                    else
                    {
                         root = GetTreeViewItem(tvDefinition, roleType);
                    }
                                      
                    TreeViewItem graphTypenode = new TreeViewItem(){Header = ng.TupleNG.Item4};
                    root.Items.Add(graphTypenode);
                   
                    foreach (Arc networkRelationship in ng.NetworkRelationships)
                    {
                        TreeViewItem itemNode = new TreeViewItem(){Header = networkRelationship.FromId + " --> " + networkRelationship.ToId };
                        graphTypenode.Items.Add(itemNode);                      

                    }
                    // Set default selected item in treeview
                    (tvDefinition.Items[0] as TreeViewItem).IsSelected = true;

                }
                else if (ng.TupleNG.Item1.Equals("calculationLink"))
                {
                    string roleType = GetDefinitionOfRoleType(ng.TupleNG.Item2);
                    TreeViewItem root = null;

                    if (!ContainsNode(tvCalculation, roleType))
                    {
                        root = new TreeViewItem(){Header = roleType};
                       
                        tvCalculation.Items.Add(root);
                    }
                    else
                    {
                        root = GetTreeViewItem(tvCalculation, roleType);
                    }
                                      

                    TreeViewItem graphTypenode = new TreeViewItem() { Header = ng.TupleNG.Item4 };
                    root.Items.Add(graphTypenode);
                   
                    // Calculation networks are shown by summation: the label of each summation
                    // concept, with the labels of its contributing concepts below it.
                    foreach (Summation summation in ng.SummationConcepts)
                    {                        
                        TreeViewItem itemNode = new TreeViewItem() { Header = summation.SummationLocator.Label };
                        graphTypenode.Items.Add(itemNode);

                        foreach (Locator locator in summation.ContributingLocators)
                        {
                            TreeViewItem childItemNode = new TreeViewItem() { Header = locator.Label };                           
                            itemNode.Items.Add(childItemNode);
                        }
                    }
                    // Set default selected item in treeview
                    (tvCalculation.Items[0] as TreeViewItem).IsSelected = true;

                }               
                else if (!ng.TupleNG.Item1.Equals("labelLink") && !ng.TupleNG.Item1.Equals("referenceLink") && !ng.TupleNG.Item1.Equals("link"))
                {                   
                    // Generic networks are keyed by Item2 directly, without looking up a role
                    // definition, in the tree of the tab of their link type.
                    tvGeneric = tabControlLinkbases.Items.OfType<TabItem>().First(t => ng.TupleNG.Item1.Equals(t.Header)).Content as TreeView;
                    TreeViewItem root = new TreeViewItem() { Header = ng.TupleNG.Item2 };
                    tvGeneric.Items.Add(root);

                    foreach (Arc networkRelationship in ng.NetworkRelationships)
                    {
                        // Generic relationships use ' to ' as the separator instead of ' --> '.
                        TreeViewItem itemNode = new TreeViewItem() { Header = networkRelationship.FromId + " to " + networkRelationship.ToId };
                        root.Items.Add(itemNode);                       
                    }
                    // Set default selected item in treeview
                    (tvGeneric.Items[0] as TreeViewItem).IsSelected = true;
                }
            }

            // The formula and dimension tabs are added after the link-type tabs, in that order.
            if (IsFormulaLinkbase())
            {
                CreateTreeViewFormula();
            }

            if(IsDimensionalTaxonomy())
            {
                CreateTreeViewDimension();
            }

            // Default selection of tabControlLinkbases
            this.tabControlLinkbases.SelectedIndex = 0;


        }

        /// <summary>
        /// Matches root items by Header equality, so a root is found by its role definition text;
        /// two roles with the same definition text share one root.
        /// </summary>
        private bool ContainsNode(TreeView treeView, string definition)
        {
            foreach (TreeViewItem item in treeView.Items)
            {
                if (item.Header.Equals(definition))
                {
                    return true;
                }
            }
            return false;
        }

        private TreeViewItem GetTreeViewItem(TreeView treeView, string definition)
        {
            foreach (TreeViewItem item in treeView.Items)
            {
                if (item.Header.Equals(definition))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the Definition of the first role type whose RoleUri equals roleUri. It returns
        /// roleUri itself when that role has no definition or no role matches. The result keys the
        /// root nodes of the linkbase and dimension trees.
        /// </summary>
        private string GetDefinitionOfRoleType(string roleUri)
        {
            foreach (RoleType item in xbrlDoc.Dts.RoleTypes)
            {
                if (item.RoleUri.Equals(roleUri))
                    if(item.Definition != null)
                    return item.Definition;
                    else
                    return roleUri;
            }
            return roleUri;
        }

        /// <summary>
        /// Builds the Formula tab and enables the Formula button. Assertion sets with their
        /// assertions come first, then the DTS-level value, existence and consistency assertions,
        /// then the formulas.
        /// </summary>
        private void CreateTreeViewFormula()
        {
            ButtonFormula.IsEnabled = true;
            TabItem tabFormula = new TabItem
            {
                Header = "Formula"
            };

            tvFormula = new TreeView();
            tvFormula.Style = (Style)tvFormula.FindResource("FontStyle");
            tvFormula.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            tvFormula.VerticalContentAlignment = VerticalAlignment.Stretch;
            tvFormula.Name = "tvFormula";
            tabFormula.Content = tvFormula;
            tabControlLinkbases.Items.Add(tabFormula);

            // Add ContextMenu
            ContextMenu cm = this.FindResource("contextMenu") as ContextMenu;        
            // Set the ContextMenu property of the TreeView
            tvFormula.ContextMenu = cm;
            tvFormula.PreviewMouseRightButtonDown += new MouseButtonEventHandler(treeView_MouseRightButtonDown);

            CreateAssertionsSet();
            CreateValueAssertions(tvFormula.Items, xbrlDoc.Dts.DtsFormula.ValueAssertions);
            CreateExistenceAssertions(tvFormula.Items, xbrlDoc.Dts.DtsFormula.ExistenceAssertions);
            CreateConsistencyAssertions(tvFormula.Items, xbrlDoc.Dts.DtsFormula.ConsistencyAssertions);
            CreateFormula();
            // Set default selected item in treeview
            (tvFormula.Items[0] as TreeViewItem).IsSelected = true;
        }

        private void CreateAssertionsSet()
        {            
            foreach (AssertionSet assertionSet in xbrlDoc.Dts.DtsFormula.AssertionSets)
            {              
                TreeViewItem rootItemNode = new TreeViewItem(){ Header = "assertionSet " + assertionSet.Label};
                tvFormula.Items.Add(rootItemNode);

                CreateValueAssertions(rootItemNode.Items, assertionSet.ValueAssertions);
                CreateExistenceAssertions(rootItemNode.Items, assertionSet.ExistenceAssertions);
                CreateConsistencyAssertions(rootItemNode.Items, assertionSet.ConsistencyAssertions);
            }
        }

        /// <summary>
        /// Shared by assertion sets and the top level. It appends one node per value assertion to
        /// the given collection, labelled by Id or by Label when Id is null. Below it come the fact
        /// variables, their filters and any satisfied or unsatisfied message.
        /// </summary>
        private void CreateValueAssertions(ItemCollection nodes, List<ValueAssertion> valueAssertions)
        {            
            foreach (ValueAssertion valueAssertion in valueAssertions)
            {
                TreeViewItem valueAssertionItemNode = new TreeViewItem() { Header = "valueAssertion " + (valueAssertion.Id != null ? valueAssertion.Id : valueAssertion.Label) };
                nodes.Add(valueAssertionItemNode);

                foreach (FactVariable factVariable in valueAssertion.FactVariables)
                {
                    TreeViewItem factVariableItemNode = new TreeViewItem() { Header = "factVariable " + factVariable.Label };
                    valueAssertionItemNode.Items.Add(factVariableItemNode);

                    foreach (Filter filter in factVariable.Filters)
                    {
                        TreeViewItem filterItemNode = new TreeViewItem() { Header = "filter " + filter.ResourceName };
                        factVariableItemNode.Items.Add(filterItemNode);

                        // Only concept-name filters show detail. A ResourceName of 'conceptName'
                        // is taken to mean the object is a ConceptNameFilter, and the cast throws
                        // InvalidCastException if it is not.
                        if (filter.ResourceName.Equals("conceptName"))
                        {
                            foreach (string concept in ((ConceptNameFilter)filter).ConceptNameValues)
                            {
                                TreeViewItem conceptNameItemNode = new TreeViewItem() { Header = "concept " + concept };
                                filterItemNode.Items.Add(conceptNameItemNode);
                            }
                        }
                    }
                }

                if (valueAssertion.MessageSatisfied != null)
                {
                    TreeViewItem messageSatisfiedItemNode = new TreeViewItem() { Header = "message satisfied" + valueAssertion.MessageSatisfied.Label + " " + valueAssertion.MessageSatisfied.Content };
                    valueAssertionItemNode.Items.Add(messageSatisfiedItemNode);
                }

                if (valueAssertion.MessageUnsatisfied != null)
                {
                    TreeViewItem messageUnsatisfiedItemNode = new TreeViewItem() { Header = "message unsatisfied" + valueAssertion.MessageUnsatisfied.Label + " " + valueAssertion.MessageUnsatisfied.Content };
                    valueAssertionItemNode.Items.Add(messageUnsatisfiedItemNode);
                }
            }
        }

        /// <summary>
        /// Builds the same tree shape as CreateValueAssertions, for existence assertions.
        /// </summary>
        private void CreateExistenceAssertions(ItemCollection nodes, List<ExistenceAssertion> existenceAssertions)
        {
            foreach (ExistenceAssertion existenceAssertion in existenceAssertions)
            {
                TreeViewItem existenceAssertionItemNode = new TreeViewItem() { Header = "existenceAssertion " + (existenceAssertion.Id != null ? existenceAssertion.Id : existenceAssertion.Label) };                
                nodes.Add(existenceAssertionItemNode);

                foreach (FactVariable factVariable in existenceAssertion.FactVariables)
                {
                    TreeViewItem factVariableItemNode = new TreeViewItem() { Header = "factVariable " + factVariable.Label };
                    existenceAssertionItemNode.Items.Add(factVariableItemNode);

                    foreach (Filter filter in factVariable.Filters)
                    {
                        TreeViewItem filterItemNode = new TreeViewItem() { Header = "filter " + filter.ResourceName };
                        factVariableItemNode.Items.Add(filterItemNode);

                        if (filter.ResourceName.Equals("conceptName"))
                        {
                            foreach (string concept in ((ConceptNameFilter)filter).ConceptNameValues)
                            {
                                TreeViewItem conceptNameItemNode = new TreeViewItem() { Header = "concept " + concept };
                                filterItemNode.Items.Add(conceptNameItemNode);
                            }
                        }
                    }
                }

                if (existenceAssertion.MessageSatisfied != null)
                {
                    TreeViewItem messageSatisfiedItemNode = new TreeViewItem() { Header = "message satisfied" + existenceAssertion.MessageSatisfied.Label + " " + existenceAssertion.MessageSatisfied.Content };
                    existenceAssertionItemNode.Items.Add(messageSatisfiedItemNode);
                }

                if (existenceAssertion.MessageUnsatisfied != null)
                {
                    TreeViewItem messageUnsatisfiedItemNode = new TreeViewItem() { Header = "message unsatisfied" + existenceAssertion.MessageUnsatisfied.Label + " " + existenceAssertion.MessageUnsatisfied.Content };
                    existenceAssertionItemNode.Items.Add(messageUnsatisfiedItemNode);
                }
            }
        }

        /// <summary>
        /// Consistency assertions nest one level deeper: each lists its formulas, and the fact
        /// variables hang under each formula.
        /// </summary>
        private void CreateConsistencyAssertions(ItemCollection nodes, List<ConsistencyAssertion> consistencyAssertions)
        {
            foreach (ConsistencyAssertion consistencyAssertion in consistencyAssertions)
            {
                TreeViewItem consistencyAssertionItemNode = new TreeViewItem() { Header = "consistencyAssertion " + (consistencyAssertion.Id != null ? consistencyAssertion.Id : consistencyAssertion.Label) };
                nodes.Add(consistencyAssertionItemNode);

                foreach (FormulaXBRL resultFormula in consistencyAssertion.FormulasXbrl)
                {
                    TreeViewItem formulaItemNode = new TreeViewItem(){ Header = "formula " + (resultFormula.Id != null ? resultFormula.Id : resultFormula.Label)};
                    consistencyAssertionItemNode.Items.Add(formulaItemNode); 

                    foreach (FactVariable factVariable in resultFormula.FactVariables)
                    {
                        TreeViewItem factVariableItemNode = new TreeViewItem() { Header = "factVariable " + factVariable.Label };
                        formulaItemNode.Items.Add(factVariableItemNode);

                        foreach (Filter filter in factVariable.Filters)
                        {
                            TreeViewItem filterItemNode = new TreeViewItem() { Header = "filter " + filter.ResourceName };
                            factVariableItemNode.Items.Add(filterItemNode);

                            if (filter.ResourceName.Equals("conceptName"))
                            {
                                foreach (string concept in ((ConceptNameFilter)filter).ConceptNameValues)
                                {
                                    TreeViewItem conceptNameItemNode = new TreeViewItem() { Header = "concept " + concept };
                                    filterItemNode.Items.Add(conceptNameItemNode);
                                }
                            }
                        }
                    }
                }

                if (consistencyAssertion.MessageSatisfied != null)
                {
                    TreeViewItem messageSatisfiedItemNode = new TreeViewItem() { Header = "message satisfied" + consistencyAssertion.MessageSatisfied.Label + " " + consistencyAssertion.MessageSatisfied.Content };                    
                    consistencyAssertionItemNode.Items.Add(messageSatisfiedItemNode);
                }

                if (consistencyAssertion.MessageUnsatisfied != null)
                {
                    TreeViewItem messageUnsatisfiedItemNode = new TreeViewItem() { Header = "message unsatisfied" + consistencyAssertion.MessageUnsatisfied.Label + " " + consistencyAssertion.MessageUnsatisfied.Content };
                    consistencyAssertionItemNode.Items.Add(messageUnsatisfiedItemNode);
                }
            }
        }       

        /// <summary>
        /// Standalone formulas go directly under the tree root, after all assertions.
        /// </summary>
        private void CreateFormula()
        {            
            foreach (FormulaXBRL resultFormula in xbrlDoc.Dts.DtsFormula.Formulas)
            {
                TreeViewItem rootItemNode = new TreeViewItem() { Header = "formula " + (resultFormula.Id != null ? resultFormula.Id : resultFormula.Label) };
                tvFormula.Items.Add(rootItemNode);

                foreach (FactVariable factVariable in resultFormula.FactVariables)
                {
                    TreeViewItem factVariableItemNode = new TreeViewItem() { Header = "factVariable " + factVariable.Label };
                    rootItemNode.Items.Add(factVariableItemNode);

                    foreach (Filter filter in factVariable.Filters)
                    {
                        TreeViewItem filterItemNode = new TreeViewItem() { Header = "filter " + filter.ResourceName };
                        factVariableItemNode.Items.Add(filterItemNode);

                        if (filter.ResourceName.Equals("conceptName"))
                        {
                            foreach (string concept in ((ConceptNameFilter)filter).ConceptNameValues)
                            {
                                TreeViewItem conceptNameItemNode = new TreeViewItem() { Header = "concept " + concept };
                                filterItemNode.Items.Add(conceptNameItemNode);
                            }
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// Builds the dimension tab from the DTS's dimensional relationship sets. A role definition
        /// forms the root; under it, each consecutive relationship set gives a chain of primary
        /// item, hypercube, dimensions, domains and members.
        /// </summary>
        private void CreateTreeViewDimension()
        {
            TabItem tabDimension = new TabItem
            {
                Header = "Dimension(DRS)"
            };

            tvDimension = new TreeView();
            tvDimension.Style = (Style)tvDimension.FindResource("FontStyle");
            tvDimension.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            tvDimension.VerticalContentAlignment = VerticalAlignment.Stretch;
            tvDimension.Name = "tvDimension";
            tabDimension.Content = tvDimension;
            tabControlLinkbases.Items.Add(tabDimension);
            // Add ContextMenu
            ContextMenu cm = this.FindResource("contextMenu") as ContextMenu;
        
            // Set the ContextMenu property of the TreeView
            tvDimension.ContextMenu = cm;            
            tvDimension.PreviewMouseRightButtonDown += new MouseButtonEventHandler(treeView_MouseRightButtonDown);

            foreach (DimensionalRelationshipSet drs in xbrlDoc.Dts.DtsDimension.DimensionalRelationshipSets)
            {               
                string currentRoleType = GetDefinitionOfRoleType(drs.DRSRole);
                TreeViewItem root = null;

                if (!ContainsNode(tvDimension, currentRoleType))
                {
                    root = new TreeViewItem() { Header = currentRoleType };
                    // The Tag keeps the role definition text that also serves as the root's key.
                    root.Tag = currentRoleType;// DRSRole
                    tvDimension.Items.Add(root);
                }
                else
                {
                    root = GetTreeViewItem(tvDimension, currentRoleType);
                }                

                foreach (ConsecutiveRelationshipsSet item in drs.ConsecutiveRelationshipsSets)
                {                   
                    TreeViewItem primaryItemNode = new TreeViewItem() { Header = item.HasHypercube.PrimaryItem.Name };
                    root.Items.Add(primaryItemNode);

                    // When a TargetRole is present, ' via TargetRole -> ' and its absolute URI are
                    // appended to show where the chain continues.
                    TreeViewItem firstHypercubetItemNode = new TreeViewItem(){
                                                            Header = item.HasHypercube.Hypercube.Concept.Name +
                                                            (item.HasHypercube.TargetRole == null ? "" : " via TargetRole -> " +
                                                             item.HasHypercube.TargetRole.AbsoluteUri)
                                                        };
                    primaryItemNode.Items.Add(firstHypercubetItemNode);

                    foreach (HypercubeDimension hypercubeDimension in item.HypercubeDimensions)
                    {                        
                        TreeViewItem dimensionItemNode = new TreeViewItem(){
                                                                            Header = hypercubeDimension.Dimension.Concept.Name +
                                                                            (hypercubeDimension.TargetRole == null? "" : " via TargetRole -> " +
                                                                             hypercubeDimension.TargetRole.AbsoluteUri)
                                                                        };
                        firstHypercubetItemNode.Items.Add(dimensionItemNode);

                        foreach (DimensionDomain dimensionDomain in item.DimensionDomains)
                        {
                            // A domain is placed under a dimension when both refer to the same
                            // dimension object.
                            if (dimensionDomain.Dimension == hypercubeDimension.Dimension)
                            {                                
                                TreeViewItem dimensionDomainItemNode = new TreeViewItem(){
                                                                                        Header = dimensionDomain.Domain.Concept.Name +
                                                                                        (dimensionDomain.TargetRole == null? "" : " via TargetRole -> " +
                                                                                        dimensionDomain.TargetRole.AbsoluteUri)
                                                                                      };
                                dimensionItemNode.Items.Add(dimensionDomainItemNode);

                                foreach (DomainMember domainMember in item.DomainMembers)
                                {                                    
                                    // A member is placed under a domain when the domain concept
                                    // names are equal, so this link is made by name, not by
                                    // object.
                                    if (dimensionDomain.Domain.Concept.Name.Equals(domainMember.Domain.Name))
                                    {
                                        TreeViewItem domainMemberItemNode = new TreeViewItem(){ Header = domainMember.Member.Name};
 
                                        dimensionDomainItemNode.Items.Add(domainMemberItemNode);
                                    }
                                }
                            }
                        }                        
                    }
                }
            }
            // Set default selected item in treeview
            (tvDimension.Items[0] as TreeViewItem).IsSelected = true;
        }

        /// <summary>
        /// True when any linkbase's namespace manager has one of the prefixes 'generic', 'gen' or
        /// 'xbrl-gen' together with 'variable'. The same test picks the linkbase in
        /// viewlinkbaseFileMenuItem_Click and switches off the generic tabs in
        /// CreateTreeViewLinkbases.
        /// </summary>
        private bool IsFormulaLinkbase()
        {
            foreach (LinkbaseDocument linkbase in xbrlDoc.Dts.LinkbaseDocuments)
            {
                if (linkbase.NamespaceManager.HasNamespace("generic") ||
                    linkbase.NamespaceManager.HasNamespace("gen") ||
                    linkbase.NamespaceManager.HasNamespace("xbrl-gen"))
                {
                    if (linkbase.NamespaceManager.HasNamespace("variable"))
                        return true;
                }                
            }            
                return false;
        }

        /// <summary>
        /// True when the link name of any network contains the text, so 'calculation' matches
        /// 'calculationLink'.
        /// </summary>
        private bool HasLinkbase(string linkbase)
        {
            foreach (NetworkGraph ng in xbrlDoc.Dts.NetworkGraphs)
            {
                if (ng.TupleNG.Item1.Contains(linkbase))
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsDimensionalTaxonomy()
        {
            foreach (NetworkGraph ng in xbrlDoc.Dts.NetworkGraphs)
            {
                if (ng.TupleNG.Item1.Contains("definition"))
                {
                    // The six XBRL Dimensions arcrole URIs are joined into one string, so a single
                    // Contains tests whether a whole arcrole equals one of them.
                    string dimArcrole = "http://xbrl.org/int/dim/arcrole/all" +
                                        "http://xbrl.org/int/dim/arcrole/notAll" +
                                        "http://xbrl.org/int/dim/arcrole/hypercube-dimension" +
                                        "http://xbrl.org/int/dim/arcrole/dimension-domain" +
                                        "http://xbrl.org/int/dim/arcrole/domain-member" +
                                        "http://xbrl.org/int/dim/arcrole/dimension-default";
                    // Only definition networks are tested, and the first match decides; the
                    // Dimension tab is built when this returns true.
                    if (dimArcrole.Contains(ng.TupleNG.Item4)) // Item4 Arcrole
                    {
                        return true;
                    }
                }            
            }
            return false;
        }


        /// <summary>
        /// Fills the concept grid with one row per concept from GetAllConcepts. The DataTable's
        /// DefaultView is bound, and columns are generated from the seven defined here.
        /// </summary>
        private void ListAllConcepts()
        {
            // List of Concepts
            List<Concept> concepts = xbrlDoc.Dts.GetAllConcepts();
            DataTable dt = new DataTable();

            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Id", typeof(string));
            dt.Columns.Add("Abstract", typeof(string));
            dt.Columns.Add("Substitution Group", typeof(string));
            dt.Columns.Add("Type", typeof(string));
            dt.Columns.Add("Period Type", typeof(string));
            dt.Columns.Add("Balance", typeof(string));

            foreach (Concept concept in concepts)
            {               
                // Values go in column order. The substitution group contributes only the Name part
                // of its qualified name, and the type contributes only the Name of TypeName.
                dt.Rows.Add(concept.Name,
                            concept.Id,
                            concept.SchemaElement.IsAbstract,
                            concept.SchemaElement.SubstitutionGroup.Name,
                            concept.TypeName.Name,
                            concept.PeriodTypeString,
                            concept.BalanceString
                            );               
            }
            this.dgConcepts.AutoGenerateColumns = true;
            this.dgConcepts.ItemsSource = dt.DefaultView;
            
        }

        /// <summary>
        /// Switches to the text message tab and forces a render before the worker starts, so the
        /// switch shows at once. stopWatchDTS is read in the completion handler.
        /// </summary>
        private void ButtonValidateDTS_Click(object sender, RoutedEventArgs e)
        {
            this.tabControlMessages.SelectedIndex = 0;
            this.richTextBox1.Focus();
            this.richTextBox1.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
            stopWatchDTS = Stopwatch.StartNew();
            backgroundWorkerValidateDTS.RunWorkerAsync();
        }

        private void backgroundWorkerValidateDTS_DoWork(object sender, DoWorkEventArgs e)
        {
            // The invariant culture on this worker thread keeps number and date formatting and
            // parsing independent of the user's locale during validation.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;          

            // Four validators are built in sequence on the same DTS: DTS, linkbases, dimensional
            // rules and formula linkbases. None of them is stored, so only what their constructors
            // do takes effect.
            ValidateDts validateDTS = new ValidateDts(xbrlDoc.Dts);
            ValidateLinkbases validateLinkbases = new ValidateLinkbases(xbrlDoc.Dts);
            ValidateDimensionalTaxonomy validateDimensionalTaxonomy = new ValidateDimensionalTaxonomy(xbrlDoc.Dts);
            ValidateLinkbaseFormula validateFormulaLinkbases = new ValidateLinkbaseFormula(xbrlDoc.Dts);

        }

        private void backgroundWorkerValidateDTS_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.MessageTextBlock.Text = "";
            this.richTextBox1.Focus();
            this.richTextBox1.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
            this.stopWatchDTS.Stop();          
            TimeSpan ts = this.stopWatchDTS.Elapsed;                      
            // The elapsed time covers the whole worker run and uses the same format as the load
            // report.
            this.richTextBox1.AppendText("\nProcessing time of DTS validation:" + ts.ToString(@"mm\:ss\.fff") + "\n");            
            this.richTextBox1.ScrollToEnd();
        }

        private void ButtonCalculation_Click(object sender, RoutedEventArgs e)
        {
            this.tabControlMessages.SelectedIndex = 0;
            this.richTextBox1.Focus();
            this.richTextBox1.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
            // No timer is started for calculations; the completion handler shows a results page
            // instead of a time.
            backgroundWorkerCalculation.RunWorkerAsync();
        }

        private void backgroundWorkerCalculation_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // The window reads no result from this object; the completion handler instead opens
            // CalculationMessages.html in the Tapioca folder under the user's Documents folder.
            ValidateCalculations validateCalculations = new ValidateCalculations(xbrlDoc.Dts, true);
        }

        private void backgroundWorkerCalculation_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Clear Status bar text.
            this.MessageTextBlock.Text = "";
            this.MessageTextBlock.InvalidateVisual();
            // The page opened is the Documents folder followed by
            // '/Tapioca/CalculationMessages.html'.
            webBrowserMsg.Navigate(new Uri(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Tapioca/CalculationMessages.html"));
            
            this.tabControlMessages.SelectedItem = tabItemWebBrowser;
            this.tabControlMessages.SelectedIndex = 2;
            webBrowserMsg.Focus();
            webBrowserMsg.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }

        private void ButtonFormula_Click(object sender, RoutedEventArgs e)
        {
            this.tabControlMessages.SelectedIndex = 0;
            this.richTextBox1.Focus();
            this.richTextBox1.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
            backgroundWorkerFormula.RunWorkerAsync();
        }

        private void backgroundWorkerFormula_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // As with calculations, the processor is not stored; the completion handler shows
            // FormulaMessages.html from the same folder.
            FormulaProcessor process = new FormulaProcessor(xbrlDoc.Dts, true);
        }

        private void backgroundWorkerFormula_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Clear Status bar text.
            this.MessageTextBlock.Text = "";
            this.MessageTextBlock.InvalidateVisual();
            // The browser tab is selected, focused and rendered, and layout is updated, before
            // navigating, so the page loads with the browser tab already showing.
            this.tabControlMessages.SelectedItem = tabItemWebBrowser;
            this.tabControlMessages.Focus();
            this.tabControlMessages.SelectedIndex = 2;
            this.tabItemWebBrowser.IsSelected = true;
            this.tabItemWebBrowser.Focus();
            this.tabControlMessages.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
            UpdateLayout();
            webBrowserMsg.Navigate(new Uri(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Tapioca/FormulaMessages.html"));
            webBrowserMsg.Focus();

            webBrowserMsg.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }
        #region "RichTextBox"
        private void MenuItemClear_Click(object sender, RoutedEventArgs e)
        {
            this.richTextBox1.Document.Blocks.Clear();
        }

        private void MenuItemCopy_Click(object sender, RoutedEventArgs e)
        {
              // Copies the whole message log, from document start to end, as plain text.
              Clipboard.SetText(new TextRange(richTextBox1.Document.ContentStart, richTextBox1.Document.ContentEnd).Text);             
        }

        private void MenuItemFile_Click(object sender, RoutedEventArgs e)
        {
            // Writing happens in FileOk, not after ShowDialog. The dialog is kept in a field so
            // that handler can read the chosen name.
            saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog1.FileOk += new System.ComponentModel.CancelEventHandler(saveFileDialog1_FileOk);
            saveFileDialog1.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            saveFileDialog1.DefaultExt = "txt";
            saveFileDialog1.Title = "Save a File";
            saveFileDialog1.ShowDialog();          
        }

        private void saveFileDialog1_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string fileName = saveFileDialog1.FileName;
            // Replaces the contents of any existing file with the log's plain text.
            File.WriteAllText(fileName, new TextRange(richTextBox1.Document.ContentStart, richTextBox1.Document.ContentEnd).Text);
        }
        #endregion "RichTextBox"
        #endregion
        private void proxyServerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is filled from the saved settings, and its values are written back only
            // when it returns true; cancel keeps the saved values. The next open builds its proxy
            // from these values.
            ProxySetting proxySetting = new ProxySetting();
            proxySetting.Domain = userSettings.Domain;
            proxySetting.Server = userSettings.Server;
            proxySetting.Port = userSettings.Port;
            proxySetting.Username = userSettings.UserName;
            proxySetting.Password = userSettings.Password;

            // ShowDialog returns a nullable bool; the cast takes its value.
            if ((bool)proxySetting.ShowDialog())
            {
                userSettings.Domain = proxySetting.Domain;
                userSettings.Server = proxySetting.Server;
                userSettings.Port = proxySetting.Port;
                userSettings.UserName = proxySetting.Username;
                userSettings.Password = proxySetting.Password;

                userSettings.Save();
            }             
        }

        /// <summary>
        /// Disables the commands that act on a document and clears the views. xbrlDoc itself stays
        /// assigned.
        /// </summary>
        private void closeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ButtonValidateDTS.IsEnabled = false;
            ButtonCalculation.IsEnabled = false;
            ButtonFormula.IsEnabled = false;

            ClearViews();
        }

        /// <summary>
        /// Does the same as the close menu command and also disables this button, which
        /// RunWorkerCompleted enables after the next load.
        /// </summary>
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            ButtonValidateDTS.IsEnabled = false;
            ButtonCalculation.IsEnabled = false;
            ButtonFormula.IsEnabled = false;
            ButtonClose.IsEnabled = false;

            ClearViews();
        }

        /// <summary>
        /// Selects the item under the pointer on right-click. The context-menu commands read
        /// SelectedItem, so this makes them act on the item that was clicked.
        /// </summary>
        private void treeView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // identify selected item.
            UIElement element = VisualTreeHelper.GetParent(e.OriginalSource as UIElement) as UIElement;

            // iteratively traverse the visual tree
            while ((element != null) && !(element is TreeViewItem))
            {
                element = VisualTreeHelper.GetParent(element) as UIElement;
            }

            // Below the last node there is no item: the selection stays as it is.
            TreeViewItem treeViewItem = element as TreeViewItem;
            if (treeViewItem != null)
            {
                treeViewItem.IsSelected = true;
                treeViewItem.Focus();
            }
        }

        /// <summary>
        /// CreateDotFile writes the dot text for the selected node's header and the linkbase type,
        /// and sets pathToDotFile through ref; the diagram worker then reads it.
        /// </summary>
        private void GenerateGraphDiagram(string linkbase, TreeViewItem selected)
        {
            DiagramGraphs diagramGraphs = new DiagramGraphs();           
            
            diagramGraphs.CreateDotFile(selected.Header.ToString(), linkbase, xbrlDoc, ref pathToDotFile);            
            GenDiagramFile();
        }

        private void GenerateGraphDiagramFormula(TreeViewItem selected)
        {
            // Works like GenerateGraphDiagram, but through the static formula writer, which needs
            // no linkbase type.
            DiagramGraphs.CreateFormulaDotFile(selected.Header.ToString(), xbrlDoc, ref pathToDotFile);
            GenDiagramFile();
        }

        /// <summary>
        /// Shows the progress window and renders on the worker; the completion handler hides the
        /// window again.
        /// </summary>
        private void GenDiagramFile()
        {
            progressWindow.Show();
            backgroundWorkerGenDiagram.RunWorkerAsync();
        }

        private void backgroundWorkerGenDiagram_DoWork(object sender, DoWorkEventArgs e)
        {
            string fileType = userSettings.FileType;
            string layoutEngine = userSettings.LayoutEngine;
            
            // The output path is the dot path with '.dot' replaced by the chosen type, so
            // '...\DTSGraph.dot' with 'png' gives '...\DTSGraph.png'.
            diagramFile = pathToDotFile.Replace(".dot", "." + fileType);

            // An old image is deleted first, so the size check below cannot see a file left over
            // from an earlier run.
            if (File.Exists(diagramFile))
            { File.Delete(diagramFile); }

            // Generate image file with dot engine
            ExecuteCommand(Environment.CurrentDirectory + "\\dot\\dot", string.Format("\"{0}\" -o \"{1}\" -T" + fileType + " -K" + layoutEngine + " -Goverlap=prism",
                                                                              pathToDotFile, diagramFile));            
            // dot runs from the dot folder under the current directory, with -T for the format, -K
            // for the layout engine and overlap=prism. ExecuteCommand waits for dot to exit, so
            // the file is complete when it is checked here.
            FileInfo info = new FileInfo(diagramFile);            
            // If no image then generate image with sfdp engine 
            if (!info.Exists || info.Length == 0)
            {
                // When the first run left no file or an empty one, the same dot file is rendered
                // again as PNG with the sfdp engine, to the same output path.
                ExecuteCommand(Environment.CurrentDirectory + "\\dot\\dot", string.Format("\"{0}\" -o \"{1}\" -Tpng -Ksfdp -Goverlap=prism",
                                                                                  pathToDotFile, diagramFile));                
            }            
        }       

         
        private void backgroundWorkerGenDiagram_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after DoWork has finished, so diagramFile has been set.
            progressWindow.Hide();
            tabControlMessages.SelectedItem = tabItemGraphDiagram;
            webBrowserGraph.Focus();
            webBrowserGraph.Navigate(diagramFile);         
        }

        /// <summary>
        /// Starts the process without a window or shell and waits for it to exit. The using
        /// declaration disposes the Process when the method returns, and output and errors are not
        /// captured.
        /// </summary>
        private static void ExecuteCommand(string command, string @params)
        {
            using Process pr = new Process();
            pr.StartInfo = new ProcessStartInfo(command, @params) { CreateNoWindow = true, UseShellExecute = false };
            pr.Start();
            pr.WaitForExit();
        }

        #region "MenuItem click event"
        private void aboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Window about = new AboutBox();
            about.ShowDialog();
        }

        /// <summary>
        /// Finds the tree through the context menu's PlacementTarget and maps its name to a
        /// linkbase type, so 'tvCalculation' gives 'Calculation' and then 'calculation'. Generic
        /// trees fall through to the last branch.
        /// </summary>
        private void generateGraphMenuItem_Click(object sender, RoutedEventArgs e)
        {
            string linkbaseType = "";
           
            ContextMenu ctx = (sender as MenuItem).Parent as ContextMenu;            
            
            if (ctx != null)
            {
                var treeView = ctx.PlacementTarget as System.Windows.Controls.TreeView;
                // Replace removes every 'tv' in the name, not only the prefix.
                linkbaseType = FirstCharacterToLower(treeView.Name.Replace("tv", ""));
            }
                       
            if (linkbaseType == "formula")
            {   
                GenerateGraphDiagramFormula(tvFormula.SelectedItem as TreeViewItem);
            }
            else if (linkbaseType == "definition")
            {                
                GenerateGraphDiagram(linkbaseType, tvDefinition.SelectedItem as TreeViewItem);
            }
            else if (linkbaseType == "presentation")
            {                
                GenerateGraphDiagram(linkbaseType, tvPresentation.SelectedItem as TreeViewItem);
            }
            else if (linkbaseType == "calculation")
            {                
                GenerateGraphDiagram(linkbaseType, tvCalculation.SelectedItem as TreeViewItem);
            }
            else if (linkbaseType == "dimension")
            {
                GenerateGraphDiagram(linkbaseType, tvDimension.SelectedItem as TreeViewItem);
            }
            else
            {
                // Any other type, generic ones included, is passed together with the definition
                // tree's selection.
                GenerateGraphDiagram(linkbaseType, tvDefinition.SelectedItem as TreeViewItem);
            }
        }

        /// <summary>
        /// Lowercases only the first character, with invariant rules, so 'Dimension' gives
        /// 'dimension'. Null, empty or already-lowercase text is returned unchanged.
        /// </summary>
        public static string FirstCharacterToLower(string str)
        {
            if (String.IsNullOrEmpty(str) || Char.IsLower(str, 0))
                return str;

            return Char.ToLowerInvariant(str[0]) + str.Substring(1);
        }             

        /// <summary>
        /// Opens a linkbase file in the message browser for the tree the context menu belongs to.
        /// Unlike the graph command it lowercases the whole name, so 'tvPresentation' gives
        /// 'presentation'.
        /// </summary>
        private void viewlinkbaseFileMenuItem_Click(object sender, RoutedEventArgs e)
        {
            string linkbaseType = "";            
           
            MenuItem item = sender as MenuItem;
            if (item != null)
            {                
                ContextMenu ctx = item.Parent as ContextMenu;                              
            
                if (ctx != null)
                {
                    var treeView = ctx.PlacementTarget as System.Windows.Controls.TreeView;
                    linkbaseType = treeView.Name.Replace("tv", "").ToLower();
                }
            }

            // Search Formula linkbase
            if (linkbaseType == "formula")
            {
                // For the formula tree, the first linkbase with a generic prefix and 'variable' is
                // shown, using the same test as IsFormulaLinkbase.
                foreach (LinkbaseDocument linkbase in xbrlDoc.Dts.LinkbaseDocuments)
                {
                    if (linkbase.NamespaceManager.HasNamespace("generic") ||
                        linkbase.NamespaceManager.HasNamespace("gen") ||
                        linkbase.NamespaceManager.HasNamespace("xbrl-gen"))
                    {
                        if (linkbase.NamespaceManager.HasNamespace("variable"))
                        {
                            webBrowserMsg.Navigate(linkbase.PathFile);
                            break;
                        }
                    }      
                }
            }

            // Search Linkbase by role    
            foreach (LinkbaseDocument linkbase in xbrlDoc.Dts.LinkbaseDocuments)
            {
                // The role search runs for every type, formula included, and matches by substring
                // of RoleLinkbaseRef. When both searches match, the later navigation is the one
                // shown. An empty linkbaseType matches the first linkbase, since every string
                // contains the empty string.
                if (linkbase.RoleLinkbaseRef.Contains(linkbaseType))
                {
                    webBrowserMsg.Navigate(linkbase.PathFile);
                    break;
                }
            }
           
            this.tabControlMessages.SelectedItem = tabItemWebBrowser;
            webBrowserMsg.Focus();
        }

        /// <summary>
        /// Expands every node of the tree that owns the context menu.
        /// </summary>
        private void expandAllMenuItem_Click(object sender, RoutedEventArgs e)
        {            
            ContextMenu ctx = (sender as MenuItem).Parent as ContextMenu;
            
            if (ctx != null)
            {
                var treeView = ctx.PlacementTarget as System.Windows.Controls.TreeView;
                ExpandAllNodes(treeView.Items);
            }
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // Saves the editor text back to the opened file and clears dirty. Replace removes
            // every '*' from the header.
            textEditor.Save(fileName);
            dirty = false;
            TabItemFile.Header = TabItemFile.Header.ToString().Replace("*","");
        }

        private void ButtonFind_Click(object sender, RoutedEventArgs e)
        {
            FindAndReplaceWindow dlg = new FindAndReplaceWindow();
            dlg.Owner = this;
            dlg.ShowDialog();
            
          
        }

        /// <summary>
        /// Opens the document behind a DTS tree node in the message browser, remembering the
        /// selection and setting it again at the end.
        /// </summary>
        private void treeViewDts_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem selected = treeViewDts.SelectedItem as TreeViewItem;
                          
            if (selected != null)
            {
                m_OldSelectNode = treeViewDts.SelectedItem as TreeViewItem;
          
                selected.IsSelected = true;

                    string linkbaseType = selected.Header.ToString().Replace(" - linkbase", "");
                    
                    // Tag holds the local path or URL of the node's document. A roleRef, arcroleRef
                    // or xsi:schemaLocation href may be relative: it is resolved against the
                    // linkbase above it.
                    Uri address;
                    if (!Uri.TryCreate(selected.Tag.ToString(), UriKind.Absolute, out address))
                    {
                        address = new Uri(new Uri(((TreeViewItem)selected.Parent).Tag.ToString()), selected.Tag.ToString());
                    }
                    webBrowserMsg.Navigate(address);

                tabControlMessages.SelectedItem = tabItemWebBrowser;
                webBrowserMsg.Focus();
                m_OldSelectNode.IsSelected = true;
                m_OldSelectNode = null;
            }
        }


        /// <summary>
        /// Shared by every recent-file item. The header is the full path saved in settings.
        /// </summary>
        private void recentFile1MenuItem_Click(object sender, EventArgs e)
        {
            MenuItem recentFileMenuItem = sender as MenuItem;
            
            if (recentFileMenuItem != null)
            {
                ClearViews();
                this.tabControlMessages.SelectedIndex = 0;
                this.richTextBox1.Focus();
                OpenRecentFile(recentFileMenuItem.Header.ToString());
            }
        }

        /// <summary>
        /// Sets up the same way as OpenFile, for a known path and without a dialog; the recent list
        /// is not touched. The validate and close buttons are enabled before loading, and the
        /// completion handler disables them again if the load fails.
        /// </summary>
        private void OpenRecentFile(string recentFileName)
        {
            resolver = new XmlCachingResolver(true);
            if (userSettings.Server.Length > 0)
            {
                // The domain of your organization for autentication.
                string domain = userSettings.Domain;
                ICredentials credentials = new NetworkCredential(userSettings.UserName, userSettings.Password, domain);

                try
                {
                    resolver.ProxyServer = new WebProxy(userSettings.Server + ":" + userSettings.Port, true, new string[0], credentials);
                }
                catch (UriFormatException uriFormatException)
                {
                    if (userSettings.Server.Length == 0)
                    {
                        System.Windows.MessageBox.Show("The proxy server must be configured");   
                    }
                    System.Windows.MessageBox.Show("Error on proxy: " + userSettings.Server + ":" + userSettings.Port + Environment.NewLine + uriFormatException.Message);
                    
                }
            }
            stopWatch = Stopwatch.StartNew();
            this.richTextBox1.Focus();
            fileName = recentFileName;
            ButtonValidateDTS.IsEnabled = true;
            ButtonClose.IsEnabled = true;
            MessageTextBlock.Text = "DTS discovery...";
            this.MessageTextBlock.InvalidateVisual();
            this.backgroundWorkerOpenFile.RunWorkerAsync();
        }

        private void MenuItemCopyDTS_Click(object sender, RoutedEventArgs e)
        {
            // Copies the DTS tree to the clipboard as indented text.
            Clipboard.SetText(AppendNode(this.treeViewDts.Items));            
        }

        /// <summary>
        /// Writes each item's header on a line, then a tab followed by its children's text. Only
        /// the first line of a nested block is indented, and a leaf adds a line holding only a tab:
        /// A with child B gives 'A', then a tab and 'B', then a lone tab, then an empty line.
        /// </summary>
        private string AppendNode(ItemCollection nodes)
        {
            var sb = new StringBuilder();
            foreach (TreeViewItem item in nodes)
            {
                sb.AppendLine(item.Header.ToString());
                sb.AppendLine("\t" + AppendNode(item.Items));
            }
            return sb.ToString();
        }

        private void MenuItemExpandAll_Click(object sender, RoutedEventArgs e)
        {
            ExpandAllNodes(treeViewDts.Items);
        }

        /// <summary>
        /// Children are expanded before their parent. The direct cast throws for an item that is
        /// not a TreeViewItem; every tree here holds only TreeViewItems.
        /// </summary>
        private void ExpandAllNodes(ItemCollection items)
        {
            foreach (var item in items)
            {
                var childItem = (TreeViewItem)item;

                if (childItem != null)
                {
                    ExpandAllNodes(childItem.Items);
                    childItem.IsExpanded = true;
                }
            }
        }

        private void settingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The engine and file type chosen here are read by the diagram worker on its next run.
            AppSetting appSetting = new AppSetting();

            if ((bool)appSetting.ShowDialog())
            {                
                userSettings.LayoutEngine = appSetting.Engine;
                userSettings.FileType = appSetting.FileType;
                userSettings.Save();
            } 
        }

        #endregion

        /// <summary>
        /// The DTS graph uses DTSGraph.dot in the Tapioca folder under Documents. GenDiagramFile's
        /// worker derives the image name from pathToDotFile, so it is assigned before the render
        /// starts.
        /// </summary>
        private void MenuItemGenerateGraph_Click(object sender, RoutedEventArgs e)
        {           
            DTS dts = xbrlDoc.Dts;

            if (File.Exists("DTSGraph.dot"))
            { File.Delete("DTSGraph.dot"); }            

            pathToDotFile = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Tapioca\\DTSGraph.dot";

            DiagramGraphs.CreateDTSDotFile(xbrlDoc);
            GenDiagramFile();            
        }

        /// <summary>
        /// Command-binding entry point; it behaves the same as the toolbar button.
        /// </summary>
        private void OpenFile(object sender, ExecutedRoutedEventArgs e)
        {
            OpenFile();
        }

        /// <summary>
        /// Saves the editor text under a name chosen in the dialog. fileName changes too, so later
        /// saves and reloads use the new path; cancel changes nothing.
        /// </summary>
        private void SaveAsFile(object sender, ExecutedRoutedEventArgs e)
        {

            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.DefaultExt = ".txt";
            
            // Show save file dialog box
            bool? result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                // Save document                
                fileName = dlg.FileName;
            }
            else
            {
                return;
            }

            textEditor.Save(fileName);
            dirty = false;
            TabItemFile.Header = TabItemFile.Header.ToString().Replace("*", "");
        }

        private void CopyToClipboardMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(this.textEditor.Text);
        }

        /// <summary>
        /// Appends an asterisk on every call, whereas textEditor_TextChanged adds one only while
        /// dirty is false.
        /// </summary>
        private void textEditor_DocumentChanged(object sender, EventArgs e)
        {
            TabItemFile.Header = string.Concat(TabItemFile.Header, "*");
        }

        private void textEditor_GotFocus(object sender, RoutedEventArgs e)
        {
            ButtonFind.IsEnabled = true;
        }

        private void textEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            ButtonFind.IsEnabled = false;
        }

        /// <summary>
        /// The first change after a load or save marks the header, so 'inst.xml' becomes
        /// 'inst.xml*'. Later changes leave it alone until a save clears dirty.
        /// </summary>
        private void textEditor_TextChanged(object sender, EventArgs e)
        {
            if (!dirty)
            {
                TabItemFile.Header = string.Concat(TabItemFile.Header, "*");
            }

            dirty = true;         
        }

        /// <summary>
        /// Registers keyboard gestures: Ctrl+T on the static MyCommand, Ctrl+F for Find and Alt+B
        /// for a message box. Any exception is swallowed, so the window still opens if a binding
        /// fails.
        /// </summary>
        private void AddHotKeys()
        {
            try
            {
                
                MyCommand.InputGestures.Add(new KeyGesture(Key.T, ModifierKeys.Control));

                // Create the Command
                RoutedCommand findCommand = new RoutedCommand();

                // Register the CommandBinding.                
                findCommand.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Control));
                // ButtonFind_Click fits ExecutedRoutedEventHandler because ExecutedRoutedEventArgs
                // derives from RoutedEventArgs.
                this.CommandBindings.Add(new CommandBinding(findCommand, ButtonFind_Click));

                RoutedCommand mc = new RoutedCommand();
                mc.InputGestures.Add(new KeyGesture(Key.B, ModifierKeys.Alt));
                this.CommandBindings.Add(new CommandBinding(mc, MyCommandExecuted));
            }
            catch (Exception)
            {
                // Catch any exceptions here.  
            }
        }

        private void MyCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            MessageBox.Show("Alt+B key pressed");
        }

        /// <summary>
        /// Opens the rendering window on the loaded document. It receives the resolver of the last
        /// open, so referenced files resolve with the same proxy settings.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            ReportModel reportModel = new ReportModel();
            reportModel.XbrlDoc = this.xbrlDoc;
            reportModel.Show();
            reportModel.InitializeRendering(resolver);
        }
    }
}
