/*
 * Shows an XBRL instance as a pivot-style table in a WPF window. The entity identifiers of the
 * instance's contexts fill one list, and a background worker reads a model-structure document and
 * a fact-table document from fixed remote addresses through the caller's resolver. When loading
 * ends, BuildHypercube runs on the UI thread. It picks a network (the first, or the one whose
 * label matches the list selection), sorts that network's fact-table axes into slicers, row axes
 * and column axes, and writes the slicers above the table. It then builds header rows and one body
 * row per concept in the network's table tree, with one cell per dimension-free instant context,
 * filled from the instance's facts. Steps that run on the worker reach controls only through
 * Dispatcher.Invoke, and the shared build fields are cleared by ClearContent before each rebuild.
 */
namespace TapiocaWpf.Rendering
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using System.Xml;
    using System.Xml.Linq;
    using WMM.Tapioca;
    using WMM.Tapioca.Instance;
    using System;
    using System.Windows.Controls.Primitives;
    using WMM.Tapioca.Utilities;


    /// <summary>
    /// Interaction logic for ReportModel.xaml
    /// </summary>
    public partial class ReportModel : Window
    {

        /// <summary>
        /// Must hold an InstanceDocument before InitializeRendering. FillEntities casts it with
        /// "as", so any other document gives a null _instance, and the loop over its contexts then
        /// throws.
        /// </summary>
        XbrlDocument _xbrlDoc;
        public XbrlDocument XbrlDoc 
        { 
            get { return _xbrlDoc; }
            set { _xbrlDoc = value; }
        }
        /// <summary>
        /// Set by FillEntities and read later for the entity list, the instant-period columns and
        /// the facts behind every value cell.
        /// </summary>
        private InstanceDocument _instance;
        /// <summary>
        /// Goes into the XmlReaderSettings of both remote loads, so its credentials and proxy
        /// handling apply to the two downloads.
        /// </summary>
        private XmlUrlResolver resolver;
        /// <summary>
        /// The structure and fact documents are written on the worker thread and read on the UI
        /// thread only after RunWorkerCompleted, so the two threads never touch them at the same
        /// time.
        /// </summary>
        XDocument _xModelStructure;
        XDocument _xFactTable;
        /// <summary>
        /// The network chosen by SelectUseNetwork. Its identifier links it to _factTableElement,
        /// the Network element with the same identifier in the fact table.
        /// </summary>
        XElement _useNetworkElement;
        XElement _factTableElement;
        /// <summary>
        /// Doubles as the selection key: an empty value makes SelectUseNetwork take the first
        /// network, and the list's SelectionChanged handler sets it to the chosen label.
        /// </summary>
        string _networkLabel;
        string _networkIdentifier;
        string _tableName;
        /// <summary>
        /// The empty namespace, so ns + "Table" and similar names match only elements that have no
        /// namespace.
        /// </summary>
        XNamespace ns = "";
        /// <summary>
        /// All four lists are filled by GetFactTableSlicersRowsColumns and
        /// AdjustSlicersRowsColumns. _arrayAxis keeps only the axes that did not become slicers.
        /// </summary>
        List<string> _arrayAxis;
        List<string> _arraySlicers;
        List<string> _arrayRows;
        List<string> _arrayColumns;
        List<string> _arrayTemp;
        int _level;
        /// <summary>
        /// Maps a context id to its instant date text. Headers enumerate Values and cells use
        /// ElementAt(j) on the same unchanged dictionary, so each header label sits over the cells
        /// of its own context.
        /// </summary>
        Dictionary<string, string> instantPeriods;
        /// <summary>
        /// Built by LoadColumnInformation and added to the table by LoadRowInformation, so the
        /// column step must run before the row step.
        /// </summary>
        TableRow headerRow1, headerRow2, headerRow3;

        BackgroundWorker backgroundWorkerRendering = new BackgroundWorker();

        /// <summary>
        /// The lists are created once here and only cleared afterwards, so later steps never see
        /// them null. The worker handlers are also attached once, so repeated renders don't stack
        /// handlers.
        /// </summary>
        public ReportModel()
        {
            InitializeComponent();
            _arrayAxis = new List<string>();
            _arraySlicers = new List<string>();
            _arrayRows = new List<string>();
            _arrayColumns = new List<string>();
            _arrayTemp = new List<string>();

            backgroundWorkerRendering.DoWork += new DoWorkEventHandler(backgroundWorkerRendering_DoWork);
            backgroundWorkerRendering.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorkerRendering_RunWorkerCompleted);
        }

        /// <summary>
        /// Fills the entity list synchronously on the calling thread, which must be the UI thread
        /// because it sets ItemsSource, and then starts the download. RunWorkerAsync throws
        /// InvalidOperationException if the worker is still busy from an earlier call.
        /// </summary>
        internal void InitializeRendering(XmlUrlResolver resolver)
        {
            this.resolver = resolver;
            FillEntities();

            backgroundWorkerRendering.RunWorkerAsync();
        }

        #region Entities

        /// <summary>
        /// Collects each distinct context identifier in first-seen order. For example, contexts
        /// with identifiers A, B, A give the list [A, B].
        /// </summary>
        private void FillEntities()
        {
            List<string> _listIdentifies = new List<string>();
            _instance = _xbrlDoc as InstanceDocument;
            foreach (Context ctx in _instance.Contexts)
            {
                if (!ContainsString(_listIdentifies, ctx.Identifier))
                {
                    _listIdentifies.Add(ctx.Identifier);
                }
            }
            lbEntities.ItemsSource = _listIdentifies;
        }

        /// <summary>
        /// Linear scan using string ==, which is an ordinal comparison. Collecting n distinct
        /// values this way takes on the order of n squared comparisons.
        /// </summary>
        private bool ContainsString(List<string> identifies, string name)
        {
            foreach (var item in identifies)
            {
                if (item == name)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Load Structure and Facts

        /// <summary>
        /// Runs on a thread-pool thread. The cursor lives on the UI thread, so it is set through
        /// Dispatcher.Invoke, which blocks until it is applied. Any exception thrown here reaches
        /// RunWorkerCompleted as e.Error.
        /// </summary>
        private void backgroundWorkerRendering_DoWork(object sender, DoWorkEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                Mouse.OverrideCursor = Cursors.Wait;
            }));

            // The structure must load first: its failure skips the fact-table load, and the build
            // needs both documents.
            LoadModelStructure();
            LoadFactTable();
        }

        private void backgroundWorkerRendering_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failed download or parse leaves the documents unloaded, so its message is shown
            // instead of a table.
            if (e.Error != null)
                MessageBox.Show(e.Error.Message);
            else
                BuildHypercube();
            // Runs after either branch, so the wait cursor set in DoWork ends once the error is
            // shown or the table is built.
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Each child of the root is treated as a network and needs a label attribute, or .Value
        /// throws. SetBaseUri and SetLineInfo keep source positions on the loaded nodes.
        /// </summary>
        private void LoadModelStructure()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                MessageTextBlock.Text = "Loading ModelStructure...";
            }));

            string _fileModelStructure = "http://www.xbrlsite.com/DigitalFinancialReporting/ReferenceImplementation/2013-05-15/abc-20121231_ModelStructure.xml";

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            using (XmlReader reader = XmlReader.Create(_fileModelStructure, settings))
            {
                _xModelStructure = XDocument.Load(reader, LoadOptions.SetBaseUri | LoadOptions.SetLineInfo);
            }

            foreach (XElement network in _xModelStructure.Root.Elements())
            {
                #region Loading in lbNetworks
                // Each label is posted with its own synchronous Invoke because this method runs on
                // the worker thread and lbNetworks belongs to the UI thread.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    lbNetworks.Items.Add(network.Attribute("label").Value);
                }));
                #endregion
            }
        }
        /// <summary>
        /// Reads the fact table the same way as the structure, through the same resolver, but adds
        /// nothing to the UI apart from the status text.
        /// </summary>
        private void LoadFactTable()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                MessageTextBlock.Text = "Loading FactTable...";
            }));

            string _fileFactTable = "http://www.xbrlsite.com/DigitalFinancialReporting/ReferenceImplementation/2013-05-15/abc-20121231_FactTable.xml";

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            using (XmlReader reader = XmlReader.Create(_fileFactTable, settings))
            {
                _xFactTable = XDocument.Load(reader, LoadOptions.SetBaseUri | LoadOptions.SetLineInfo);
            }
        }

        #endregion

        #region Build Hypercube
        /// <summary>
        /// The order is required. SelectUseNetwork sets _networkIdentifier and _tableName, which
        /// every later step looks up by. The axis step fills the lists that the adjust and load
        /// steps read. LoadColumnInformation builds headerRow1 to headerRow3 and instantPeriods,
        /// which LoadRowInformation adds to the table and iterates.
        /// </summary>
        internal void BuildHypercube()
        {
            SelectUseNetwork();
            SelectFactTable();
            GetFactTableSlicersRowsColumns();
            AdjustSlicersRowsColumns();
            LoadSlicersInformation();
            LoadColumnInformation();
            LoadRowInformation();
            LoadFactValues();
        }

        /// <summary>
        /// With no matching label, FirstOrDefault gives null and the attribute reads below throw.
        /// Every network also needs a label attribute for the Where filter to run.
        /// </summary>
        private void SelectUseNetwork()
        {
            if (String.IsNullOrEmpty(_networkLabel))
                _useNetworkElement = _xModelStructure.Root.Elements().FirstOrDefault();
            else
                _useNetworkElement = _xModelStructure.Root.Elements().Where(e => e.Attribute("label").Value == _networkLabel).FirstOrDefault();

            // The explicit string cast of an XAttribute yields null for a missing attribute, and
            // ?? turns that into an empty string. After the first build, the empty label therefore
            // becomes the first network's label.
            _networkLabel = (string)_useNetworkElement.Attribute("label") ?? string.Empty;
            _networkIdentifier = (string)_useNetworkElement.Attribute("identifier") ?? string.Empty;

            // The first Table child names the table. LoadColumnInformation and LoadRowInformation
            // use that name to find the same Table again.
            XElement _itemTable = _useNetworkElement.Element(ns + "Table");
            _tableName = _itemTable.Attribute("name").Value;
        }

        private void SelectFactTable()
        {
            // Searches the whole fact table, and every Network element it meets must carry an
            // identifier attribute. With no match, the field is null and the next step throws.
            _factTableElement = _xFactTable.Descendants(ns + "Network").Where(e => e.Attribute("identifier").Value == _networkIdentifier).FirstOrDefault();
        }

        /// <summary>
        /// An axis becomes a slicer when its single listed member holds for the whole network. The
        /// method counts every Name element whose text is the axis name and whose next sibling's
        /// text is the axis's Member, then compares that count with the number of Fact elements.
        /// With 12 Facts, for instance, the axis is a slicer only when exactly 12 such pairs are
        /// found. Concept and Period are never slicers: Concept goes to rows, Period to columns,
        /// and every other axis to rows.
        /// </summary>
        private void GetFactTableSlicersRowsColumns()
        {
            int numberMeasuresAxesConcepts = 0;

            XElement _factTableNetwork = _factTableElement.DescendantsAndSelf().Where(d => d.Name.LocalName == "Network" && d.Attribute("identifier").Value == _networkIdentifier).FirstOrDefault();

            XElement _factTableAxes = _factTableNetwork.Descendants(ns + "Axes").FirstOrDefault();

            int numberAxes = _factTableAxes.Elements().Count();

            var _factTableFacts = _factTableNetwork.Descendants(ns + "Fact");
            numberMeasuresAxesConcepts = _factTableFacts.Count();

            // The lists are reused across network selections, so they are emptied before this
            // build adds to them.
            ClearContent();
            string axisName = null;
            string axisMember = null;
            foreach (var _factTableAxis in _factTableAxes.Elements())
            {
                axisName = _factTableAxis.Element("Name").Value;
                axisMember = _factTableAxis.Element("Member").Value;
                _arrayAxis.Add(axisName);

                var _factTableAxisNameElements = _factTableNetwork.Descendants(ns + "Name").Where(d => d.Value == axisName);
                int _counterFacts = 0;
                foreach (XElement _factTableAxisNameElement in _factTableAxisNameElements)
                {
                    // A Name element with no following sibling gives null here, and .Value then
                    // throws.
                    string _factAfterMeasure = _factTableAxisNameElement.ElementsAfterSelf().FirstOrDefault().Value;
                    if (axisMember == _factAfterMeasure)
                    {
                        _counterFacts++;
                    }
                }
                if (_counterFacts == numberMeasuresAxesConcepts && axisName != "xbrl:Period" && axisName != "xbrl:Concept")
                {
                    _arraySlicers.Add(axisName);
                    // Removing the slicer leaves _arrayAxis with only the axes shown as rows or
                    // columns.
                    _arrayAxis.Remove(axisName);
                }
                else
                    switch (axisName)
                    {
                        case "xbrl:Concept":
                            _arrayRows.Add(axisName);
                            break;
                        case "xbrl:Period":
                            _arrayColumns.Add(axisName);
                            break;
                        default:
                            _arrayRows.Add(axisName);
                            break;
                    }
            }
        }

        /// <summary>
        /// Lists are cleared on the calling thread. Controls are cleared through Invoke, which runs
        /// the action at once when the caller is already on the UI thread.
        /// </summary>
        private void ClearContent()
        {
            _arrayAxis.Clear();
            _arraySlicers.Clear();
            _arrayRows.Clear();
            _arrayColumns.Clear();
            _arrayTemp.Clear();
            this.Dispatcher.Invoke(new Action(() =>
            {
                slidersParagraphs.Inlines.Clear();
                table1.RowGroups.Clear();
                table1.Columns.Clear();
            }));

        }

        /// <summary>
        /// Applies only when there are more than two slicers and no column axis, or no row axis.
        /// The walk goes from the last slicer to the first. Any slicer other than the target adds
        /// the target axis once, and meeting the target moves it to _arrayTemp and stops the walk.
        /// Because the axis step never makes Period or Concept a slicer, in the build order this
        /// gives the table a Period column or a Concept row. For example, slicers [Entity, A, B]
        /// with no columns give columns [Period] and leave the slicers unchanged.
        /// </summary>
        private void AdjustSlicersRowsColumns()
        {
            int _qtySlicers = 0;
            int _qtyRows = 0;
            int _qtyColumns = 0;
            int _qtyTemp = 0;
            int _qtyAxis = 0;
            _qtySlicers = _arraySlicers.Count;
            _qtyRows = _arrayRows.Count;
            _qtyColumns = _arrayColumns.Count;
            _qtyAxis = _arrayAxis.Count;
            if (_qtySlicers > 2 && _qtyColumns == 0)
            {
                for (int i = _arraySlicers.Count - 1; i >= 0; i--)
                {
                    if (_arraySlicers[i] != "xbrl:Period")
                    {
                        // One Period column, however many other slicers are walked.
                        if (!_arrayColumns.Contains("xbrl:Period"))
                            _arrayColumns.Add("xbrl:Period");
                    }
                    else
                    {
                        _arrayTemp.Add("xbrl:Period");
                        _qtyTemp++;
                        _arraySlicers.RemoveAt(i);
                        break;
                    }
                }
            }

            // Tests _qtySlicers, which was counted before the first walk, so a slicer removed
            // there doesn't change whether this walk runs.
            if (_qtySlicers > 2 && _qtyRows == 0)
            {
                for (int i = _arraySlicers.Count - 1; i >= 0; i--)
                {
                    if (_arraySlicers[i] != "xbrl:Concept")
                    {
                        if (!_arrayRows.Contains("xbrl:Concept"))
                            _arrayRows.Add("xbrl:Concept");
                    }
                    else
                    {
                        _arrayTemp.Add("xbrl:Concept");
                        _qtyTemp++;
                        _arraySlicers.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes one line per slicer, the axis name in bold followed by " : member", taken from
        /// the first Axis element in the network with that Name. A slicer with no such Axis leaves
        /// sliderElement null, and reading Member throws.
        /// </summary>
        private void LoadSlicersInformation()
        {
            string axisName = null;
            string axisMember = null;

            slidersParagraphs.Inlines.Add(new Run("\r\n"));

            foreach (string _item in _arraySlicers)
            {
                axisName = _item;
                XElement sliderElement = _factTableElement.Descendants().
                                             Where(e => e.Name.LocalName == "Axis" &&
                                                        e.Element("Name").Value == axisName).FirstOrDefault();
                axisMember = sliderElement.Element("Member").Value;
                // axisName and axisMember are declared outside the loop, but Invoke is
                // synchronous, so the lambda reads each iteration's values before the next
                // iteration overwrites them.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    Bold boldText = new Bold();
                    boldText.Inlines.Add(axisName);
                    slidersParagraphs.Inlines.Add(boldText);
                    slidersParagraphs.Inlines.Add(new Run(" : " + axisMember + "\r\n"));
                }));
            }
            // Set directly, without Invoke, which works because BuildHypercube is called from
            // RunWorkerCompleted or a selection handler, both on the UI thread.
            slidersParagraphs.Background = this.FindResource(SystemColors.ActiveCaptionBrushKey) as Brush;
            slidersParagraphs.BorderBrush = new SolidColorBrush(Colors.Black);
            slidersParagraphs.BorderThickness = new Thickness(1, 1, 1, 1);
        }
        /// <summary>
        /// Needs at least one column axis: with an empty _arrayColumns, ElementAt(0) throws
        /// ArgumentOutOfRangeException. The table's columns are added in this order: a label column
        /// for a Concept row axis, then the column axes, then one column per other row axis.
        /// </summary>
        private void LoadColumnInformation()
        {
            XElement _selectedContext;
            XElement _selectedTable;


            string firstColumnName = _arrayColumns.ElementAt<string>(0);

            _selectedContext = _xModelStructure.Root.Elements().
                 Where(e => e.Name.LocalName == "Network" &&
                            e.Attribute("identifier").Value == _networkIdentifier).FirstOrDefault();
            _selectedTable = _selectedContext.Elements().
                          Where(e => e.Name.LocalName == "Table" &&
                            e.Attribute("name").Value == _tableName).FirstOrDefault();

            var _itemTable = _selectedTable.Elements().Last();
            switch (firstColumnName)
            {
                case "xbrl:Concept":
                    _selectedContext = _xModelStructure.Root.Elements().
                                       Where(e => e.Name.LocalName == "Network" &&
                                                  e.Attribute("identifier").Value == _networkIdentifier).FirstOrDefault();
                    _selectedTable = _selectedContext.Elements().
                                  Where(e => e.Name.LocalName == "Table" &&
                                    e.Attribute("name").Value == _tableName).FirstOrDefault();

                    var _item2Table = _selectedTable.Elements().Last();
                    break;

                case "xbrl:Period":
                    _selectedContext = _xFactTable.Root.Descendants().Where(e => e.Name.LocalName == "Network" &&
                                                  e.Attribute("identifier").Value == _networkIdentifier).FirstOrDefault();
                    var _periodsAxis = _selectedContext.Descendants().Where(d => d.Name.LocalName == "Axis").Elements().Where(e => e.Name.LocalName == "Name" && e.Value == "xbrl:Period");
                    var _periodMembers = _periodsAxis.Elements(ns + "Member");

                    List<string> _periodsList = new List<string>();

                    foreach (XElement periodMember in _periodMembers)
                    {
                        if (!ContainsString(_periodsList, periodMember.Value))
                        {
                            _periodsList.Add(periodMember.Value);
                        }
                    }
                    break;
                case "xbrl:Entity":
                    _selectedContext = _xFactTable.Root.Descendants().Where(e => e.Name.LocalName == "Network" &&
                                                 e.Attribute("identifier").Value == _networkIdentifier).FirstOrDefault();
                    var _entitiesAxis = _selectedContext.Descendants().Where(d => d.Name.LocalName == "Axis").Elements().Where(e => e.Name.LocalName == "Name" && e.Value == "xbrl:Entity");
                    var _entityMembers = _entitiesAxis.Elements(ns + "Member");

                    List<string> _entitiesList = new List<string>();

                    foreach (XElement entityMember in _entityMembers)
                    {
                        if (!ContainsString(_entitiesList, entityMember.Value))
                        {
                            _entitiesList.Add(entityMember.Value);
                        }
                    }
                    break;
                default:
                    _selectedContext = _xModelStructure.Root.Elements().
                                       Where(e => e.Name.LocalName == "Network" &&
                                                  e.Attribute("identifier").Value == _networkIdentifier).FirstOrDefault();
                    break;
            }

            // All three header rows take HeaderStyle from the table's resources. A missing
            // resource makes "as Style" give null, which leaves the row unstyled.
            headerRow1 = new TableRow();
            headerRow1.Style = table1.FindResource("HeaderStyle") as Style;
            headerRow2 = new TableRow();
            headerRow2.Style = table1.FindResource("HeaderStyle") as Style;
            headerRow3 = new TableRow();
            headerRow3.Style = table1.FindResource("HeaderStyle") as Style;

            // Computed here because the Period header's span and the per-period columns below
            // depend on it, and LoadRowInformation reuses it for the value cells.
            instantPeriods = GetPeriodsFromContexts();

            foreach (string rowName in _arrayRows)
            {
                switch (rowName)
                {
                    // A Concept row axis takes a blank top cell and a cell showing the network
                    // label in the second row. Its column gets 3 star units: with two instant
                    // periods at 1 star each, the widths are 3:1:1, so the label column takes 60%
                    // of the width.
                    case "xbrl:Concept":
                        TableCell networkLabelTableCell = new TableCell(new Paragraph(new Run("")));
                        networkLabelTableCell.BorderBrush = new SolidColorBrush(Colors.Black);
                        networkLabelTableCell.BorderThickness = new Thickness(1, 1, 0, 0);
                        networkLabelTableCell.Background = this.FindResource(SystemColors.ActiveCaptionBrushKey) as Brush;
                        networkLabelTableCell.LineHeight = 33;
                        headerRow1.Cells.Add(networkLabelTableCell);

                        TextBlock networkLabelTextBlock = new TextBlock();
                        networkLabelTextBlock.Text = _networkLabel;
                        networkLabelTextBlock.VerticalAlignment = VerticalAlignment.Bottom;
                        Grid networkLabelGrid = new Grid();
                        networkLabelGrid.Height = 33;
                        networkLabelGrid.Children.Add(networkLabelTextBlock);
                        BlockUIContainer networkLabelblockUI = new BlockUIContainer();
                        networkLabelblockUI.Child = networkLabelGrid;
                        TableCell networkLabelTableCell2 = new TableCell();
                        networkLabelTableCell2.Blocks.Add(networkLabelblockUI);
                        networkLabelTableCell2.BorderBrush = new SolidColorBrush(Colors.Black);
                        networkLabelTableCell2.BorderThickness = new Thickness(1, 0, 0, 1);
                        networkLabelTableCell2.Background = this.FindResource(SystemColors.ActiveCaptionBrushKey) as Brush;
                        headerRow2.Cells.Add(networkLabelTableCell2);

                        TableColumn networkLabelTableCol = new TableColumn();
                        networkLabelTableCol.Width = new GridLength(3, GridUnitType.Star);
                        table1.Columns.Add(networkLabelTableCol);
                        break;
                    default:
                        break;
                }
            }

            foreach (string columnName in _arrayColumns)
            {
                switch (columnName)
                {
                    // The "Period" caption spans one column per instant context. Each period then
                    // adds a date cell to the second header row and a 1-star column, so header
                    // cells and body cells stay in step.
                    case "xbrl:Period":

                        TextBlock periodLabelTextBlock = new TextBlock();
                        periodLabelTextBlock.Text = "Period";
                        periodLabelTextBlock.VerticalAlignment = VerticalAlignment.Bottom;
                        Grid periodLabelGrid = new Grid();
                        periodLabelGrid.Height = 33;
                        periodLabelGrid.Children.Add(periodLabelTextBlock);
                        BlockUIContainer periodLabelblockUI = new BlockUIContainer();
                        periodLabelblockUI.Child = periodLabelGrid;
                        TableCell periodLabelTableCell = new TableCell();
                        periodLabelTableCell.Blocks.Add(periodLabelblockUI);
                        periodLabelTableCell.BorderBrush = new SolidColorBrush(Colors.Black);
                        periodLabelTableCell.BorderThickness = new Thickness(1, 1, 1, 1);
                        periodLabelTableCell.Background = this.FindResource(SystemColors.ActiveCaptionBrushKey) as Brush;
                        periodLabelTableCell.TextAlignment = TextAlignment.Center;
                        periodLabelTableCell.ColumnSpan = instantPeriods.Values.Count;
                        headerRow1.Cells.Add(periodLabelTableCell);


                        foreach (var period in instantPeriods.Values)
                        {
                            TextBlock instantLabelTextBlock = new TextBlock();
                            instantLabelTextBlock.Text = period;
                            instantLabelTextBlock.VerticalAlignment = VerticalAlignment.Bottom;
                            Grid instantLabelGrid = new Grid();
                            instantLabelGrid.Height = 33;
                            instantLabelGrid.Children.Add(instantLabelTextBlock);
                            BlockUIContainer instantLabelblockUI = new BlockUIContainer();
                            instantLabelblockUI.Child = instantLabelGrid;
                            TableCell instantLabelTableCell = new TableCell();
                            instantLabelTableCell.Blocks.Add(instantLabelblockUI);
                            instantLabelTableCell.BorderBrush = new SolidColorBrush(Colors.Black);
                            instantLabelTableCell.BorderThickness = new Thickness(1, 0, 1, 1);
                            instantLabelTableCell.TextAlignment = TextAlignment.Center;
                            headerRow2.Cells.Add(instantLabelTableCell);

                            TableColumn instantTableCol = new TableColumn();
                            instantTableCol.Width = new GridLength(1, GridUnitType.Star);
                            table1.Columns.Add(instantTableCol);
                        }
                        break;
                    // Any other column axis gets a blank top cell, its own name in the second row
                    // and a 3-star column.
                    default:
                        TableCell emptyTitle1TableCell = new TableCell(new Paragraph(new Run("")));
                        emptyTitle1TableCell.BorderBrush = new SolidColorBrush(Colors.Black);
                        emptyTitle1TableCell.BorderThickness = new Thickness(1, 1, 0, 0);
                        emptyTitle1TableCell.Background = this.FindResource(SystemColors.ActiveCaptionBrushKey) as Brush;
                        emptyTitle1TableCell.LineHeight = 33;
                        headerRow1.Cells.Add(emptyTitle1TableCell);

                        TextBlock labelTextBlock = new TextBlock();
                        labelTextBlock.Text = columnName;
                        labelTextBlock.VerticalAlignment = VerticalAlignment.Bottom;
                        Grid labelGrid = new Grid();
                        labelGrid.Height = 33;
                        labelGrid.Children.Add(labelTextBlock);
                        BlockUIContainer labelblockUI = new BlockUIContainer();
                        labelblockUI.Child = labelGrid;
                        TableCell labelTableCell = new TableCell();
                        labelTableCell.Blocks.Add(labelblockUI);
                        labelTableCell.BorderBrush = new SolidColorBrush(Colors.Black);
                        labelTableCell.BorderThickness = new Thickness(1, 0, 0, 1);
                        labelTableCell.Background = this.FindResource(SystemColors.ActiveCaptionBrushKey) as Brush;
                        headerRow2.Cells.Add(labelTableCell);

                        TableColumn tableCol = new TableColumn();
                        tableCol.Width = new GridLength(3, GridUnitType.Star);
                        table1.Columns.Add(tableCol);

                        break;
                }
            }

            // Each row axis other than Concept adds a 1-star column and a second-row cell holding
            // a combo box that lists "[Axis]", shown by default, followed by the axis name.
            foreach (string rowName in _arrayRows)
            {
                ComboBox _cbElements = new ComboBox();
                _cbElements.Items.Add("[Axis]");
                _cbElements.SelectedIndex = 0;

                switch (rowName)
                {
                    case "xbrl:Concept":
                        break;
                    default:
                        _cbElements.Items.Add(rowName);
                        _cbElements.VerticalAlignment = VerticalAlignment.Bottom;
                        Grid _cbGrid = new Grid();
                        _cbGrid.Height = 33;
                        _cbGrid.Children.Add(_cbElements);
                        BlockUIContainer _cbblockUI = new BlockUIContainer();
                        _cbblockUI.Child = _cbGrid;
                        TableCell _cbTableCell = new TableCell();
                        _cbTableCell.Blocks.Add(_cbblockUI);
                        _cbTableCell.BorderBrush = new SolidColorBrush(Colors.Black);
                        _cbTableCell.BorderThickness = new Thickness(1, 1, 1, 1);
                        _cbTableCell.Background = this.FindResource(SystemColors.ActiveCaptionBrushKey) as Brush;
                        headerRow2.Cells.Add(_cbTableCell);

                        TableColumn _cbtableColumn = new TableColumn(); //Creamos el column que llevara cada celda
                        _cbtableColumn.Width = new GridLength(1, GridUnitType.Star); //Creamos el width de cada celda
                        table1.Columns.Add(_cbtableColumn); //Añadimos el column a la tabla (1 por cada celda)
                        break;
                }
            }


        }

        /// <summary>
        /// Keeps only instant contexts with no explicit or typed dimension members, keyed by
        /// context id and valued by the text of the period's first child. For example, context
        /// "I2012" with instant 2012-12-31 and no segment gives {"I2012": "2012-12-31"}, while a
        /// duration context or one with a member is left out. A repeated context id would make
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        private Dictionary<string, string> GetPeriodsFromContexts()
        {
            Dictionary<string, string> resultDictionary = new Dictionary<string, string>();
            foreach (var context in _instance.Contexts)
            {
                if (context.IsInstantPeriod && context.ExplicitMembers.Count == 0 && context.TypedMembers.Count == 0)
                {
                    resultDictionary.Add(context.Id, context.PeriodElement.Elements().FirstOrDefault().Value);
                }
            }
            return resultDictionary;
        }

        /// <summary>
        /// Both branches locate the same Table by network identifier and table name and take its
        /// last child as _itemTable. The body rows come from the elements two levels under that
        /// child and, recursively, from all their descendants. An empty _arrayRows makes
        /// ElementAt(0) throw.
        /// </summary>
        private void LoadRowInformation()
        {
            XElement _selectedContext;
            XElement _selectedTable;
            XElement _itemTable;


            var rowName = _arrayRows.ElementAt<string>(0);
            switch (rowName)
            {
                case "xbrl:Concept":
                    _selectedContext = _xModelStructure.Root.Elements().
                                       Where(e => e.Name.LocalName == "Network" &&
                                                  e.Attribute("identifier").Value == _networkIdentifier).FirstOrDefault();
                    _selectedTable = _selectedContext.Elements().
                                  Where(e => e.Name.LocalName == "Table" &&
                                    e.Attribute("name").Value == _tableName).FirstOrDefault();

                    _itemTable = _selectedTable.Elements().Last();
                    break;
                default:
                    _selectedContext = _xModelStructure.Root.Elements().
                                       Where(e => e.Name.LocalName == "Network" &&
                                                  e.Attribute("identifier").Value == _networkIdentifier).FirstOrDefault();
                    _selectedTable = _selectedContext.Elements().
                                  Where(e => e.Name.LocalName == "Table" &&
                                    e.Attribute("name").Value == _tableName).FirstOrDefault();
                    _itemTable = _selectedTable.Elements().Last();
                    break;
            }

            string conceptList;
            switch (rowName)
            {
                case "xbrl:Concept":
                    _level = 0;
                    conceptList = _selectedContext.Attribute("label").Value;
                    _level++;

                    LoadRowInformationChildNodes(_selectedContext);

                    _level--;
                    break;
            }

            var itemsX = _itemTable.Elements();

            // ClearContent emptied RowGroups beforehand, so this new group is the only one and
            // index 0 below always refers to it.
            table1.RowGroups.Add(new TableRowGroup());
            table1.RowGroups[0].Rows.Add(headerRow1);
            table1.RowGroups[0].Rows.Add(headerRow2);

            TextBlock tableLabel = new TextBlock();
            tableLabel.Text = _itemTable.Attribute("label").Value;
            tableLabel.VerticalAlignment = VerticalAlignment.Bottom;
            Grid labelGrid = new Grid();
            labelGrid.Height = 33;
            labelGrid.Children.Add(tableLabel);
            BlockUIContainer labelblockUI = new BlockUIContainer();
            labelblockUI.Child = labelGrid;
            TableCell labelTableCell = new TableCell();
            labelTableCell.Blocks.Add(labelblockUI);
            labelTableCell.Background = new SolidColorBrush(Colors.AliceBlue);
            headerRow3.Cells.Add(labelTableCell);

            // The third header row holds the table's label in one cell and is added after the two
            // rows built by LoadColumnInformation.
            table1.RowGroups[0].Rows.Add(headerRow3);

            foreach (XElement conceptElement in itemsX.Elements())
            {
                TableRow listRowElement = new TableRow();
                listRowElement.FontSize = 12;
                // A concept with child elements is a parent in the tree and is shown in bold. Its
                // children follow it as separate rows.
                if (conceptElement.Elements().Count() > 0)
                {
                    listRowElement.FontWeight = FontWeights.Bold;
                }
                string tabSpace = "\t" + conceptElement.Attribute("label").Value;
                TableCell conceptTableCell = new TableCell(new Paragraph(new Run(tabSpace)));
                conceptTableCell.BorderBrush = new SolidColorBrush(Colors.Black);
                conceptTableCell.BorderThickness = new Thickness(.5, .5, .5, .5);
                conceptTableCell.Background = this.FindResource(SystemColors.GradientInactiveCaptionBrushKey) as Brush;
                conceptTableCell.LineHeight = 18;
                listRowElement.Cells.Add(conceptTableCell);

                // "Abstract" is cut only when it appears after the first character: for example,
                // "AssetsAbstract" becomes "Assets", while a name that starts with "Abstract"
                // keeps it.
                string conceptName = MyExtensions.GetLocalName(conceptElement.Attribute("name").Value);
                            if (conceptName.IndexOf("Abstract",0) > 0)
                                conceptName = conceptName.Remove(conceptName.IndexOf("Abstract",0),"Abstract".Length);

                // One cell per instant context, in the same dictionary order as the header date
                // cells.
                for (int j = 0; j < instantPeriods.Count; j++)
                {
                    string factValue = GetValueFact(conceptName, instantPeriods.ElementAt(j).Key, _instance.Facts);
                     double numberValue;
                        // Fact values are read in the invariant culture, as XBRL writes them. Missing
                        // (null) or non-numeric values leave an empty cell instead of throwing.
                        bool isNumber = double.TryParse(factValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out numberValue);
                            if (isNumber)
                            {
                                // "#,##0" rounds to a whole number with group separators from the
                                // current culture. Under en-US, 1234567.6 shows as "1,234,568",
                                // and -1500 shows as "-1,500" on a red cell with white text.
                                TableCell cell = new TableCell(new Paragraph(new Run(string.Format("{0:#,##0}", numberValue))));
                                cell.BorderBrush = new SolidColorBrush(Colors.Black);
                                cell.BorderThickness = new Thickness(0, .5, .5, .5);
                                cell.TextAlignment = TextAlignment.Right;
                                if (numberValue<0)
                                {
                                    cell.Background = new SolidColorBrush(Colors.Red);
                                    cell.Foreground = new SolidColorBrush(Colors.White);
                                }
                                listRowElement.Cells.Add(cell);
                            }
                            else
                            {
                                TableCell cell = new TableCell(new Paragraph(new Run("")));
                                cell.BorderBrush = new SolidColorBrush(Colors.Black);
                                cell.BorderThickness = new Thickness(0, .5, .5, .5);
                                listRowElement.Cells.Add(cell);
                            }
                }

                table1.RowGroups[0].Rows.Add(listRowElement);
                // The direct children of this concept follow it with two tabs of indent, and the
                // recursion adds their own children below them.
                LoadRowInformationChild("\t\t", conceptElement);
            }
        }
            
            /// <summary>
            /// Recursive depth-first walk that adds each child row right after its parent. Every
            /// level below the children passes "\t\t\t", so rows from the third level down all
            /// share the same three-tab indent.
            /// </summary>
            private void LoadRowInformationChild(string tab, XElement concept)
            {
                foreach (var item in concept.Elements())
                {
                    TableRow itemRow = new TableRow();
                    itemRow.FontSize = 12;
                    if (item.Elements().Count()>0)
                    {
                        itemRow.FontWeight = FontWeights.Bold;
                    }
                    TableCell cellItem = new TableCell(new Paragraph(new Run(tab + item.Attribute("label").Value)));
                    cellItem.BorderBrush = new SolidColorBrush(Colors.Black);
                    cellItem.BorderThickness = new Thickness(0, .5, .5, .5);
                    cellItem.Background = this.FindResource(SystemColors.GradientInactiveCaptionBrushKey) as Brush;
                    itemRow.Cells.Add(cellItem);
                    string conceptName = MyExtensions.GetLocalName(item.Attribute("name").Value);

                    for (int j = 0; j < instantPeriods.Count; j++)
                    {
                        // As on the top rows, a missing or non-numeric value leaves the cell empty.
                        double z;
                        bool isNumber = double.TryParse(GetValueFact(conceptName, instantPeriods.ElementAt(j).Key, _instance.Facts), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out z);
                        string fw = isNumber ? string.Format("{0:#,##0}", z) : "";
                        TableCell cell = new TableCell(new Paragraph(new Run(fw))); ;
                        cell.BorderBrush = new SolidColorBrush(Colors.Black);
                        cell.BorderThickness = new Thickness(0, .5, .5, .5);
                        cell.TextAlignment = TextAlignment.Right;
                        // TryParse sets z to 0 when it fails, so an empty cell is never colored
                        // red. Only parsed negative values are colored.
                        if (z<0)
                        {
                            cell.Background = new SolidColorBrush(Colors.Red);
                            cell.Foreground = new SolidColorBrush(Colors.White);
                        }
                        itemRow.Cells.Add(cell);
                    }

                    table1.RowGroups[0].Rows.Add(itemRow);
                    LoadRowInformationChild("\t\t\t", item);
                }
            }

            private void LoadRowInformationChildNodes(XElement selectedNetwork)
            {
                foreach (var item in selectedNetwork.Elements())
                {
                    var label = item.Attribute("label").Value;
                    var name = item.Attribute("name").Value;

                }
            }

        #endregion

        private void LoadFactValues()
        {


            //Start creating Data Table //
            DataTable dt = new DataTable();
            dt.Columns.Add("Dosage", typeof(int));
            dt.Columns.Add("Drug", typeof(string));
            dt.Columns.Add("Patient", typeof(string));
            dt.Columns.Add("Date", typeof(DateTime));
            // *Adding rows to existing Table //
            dt.Rows.Add(25, "Indocin", "David", DateTime.Now);
            dt.Rows.Add(50, "Enebrel", "Sam", DateTime.Now);
            dt.Rows.Add(10, "Hydralazine", "Christoff", DateTime.Now);
            dt.Rows.Add(21, "Combivent", "Janet", DateTime.Now);
            dt.Rows.Add(100, "Dilantin", "Melanie", DateTime.Now);


            #region Load values for each Fact in DataTable
            this.Dispatcher.Invoke(new Action(() =>
            {
            }));
            #endregion

        }

        /// <summary>
        /// Rebuilds the whole table on the UI thread for the chosen label. SelectedItem being null,
        /// for example when the list has no selection, makes ToString throw.
        /// </summary>
        private void lbNetworks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClearContent();
            string itemNetwork = (sender as ListBox).SelectedItem as string;
            _networkLabel = (sender as ListBox).SelectedItem.ToString();
            BuildHypercube();
        }
        /// <summary>
        /// This returns the value of the first FactItem whose concept name and context match,
        /// scanning the list in order. It returns null for a null name or when nothing matches.
        /// </summary>
        private string GetValueFact(string conceptName, string instantPeriod, List<Fact> factList)
        {
            if (conceptName == null)
                return null;

            foreach (var item in factList)
            {
                var factItem = item as FactItem;

                // Entries that are not FactItem are passed over. Both comparisons are ordinal.
                // Each cell scans the fact list from the start, so the work grows as rows times
                // periods times facts.
                if (factItem != null && item.Concept.Name.Equals(conceptName) && factItem.ContextRef == instantPeriod)
                {
                    return factItem.Value;
                }
            }
            return null;
        }

    }

}
