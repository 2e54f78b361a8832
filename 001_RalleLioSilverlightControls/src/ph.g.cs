// InitializeComponent of the DataGrid's view (ph.xaml), in the form Silverlight's build generates
// for a XAML file with x:Class; written by hand, as the build here does not generate it. The named
// fields are declared in DataGrid.cs.
namespace RalleLio.Silverlight.Controls
{
    public partial class DataGrid : System.Windows.Controls.UserControl
    {
        private bool _contentLoaded;

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/RalleLio.Silverlight.Controls;component/ph.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.gridCanvas = ((System.Windows.Controls.Canvas)(this.FindName("gridCanvas")));
            this.dragElement = ((RalleLio.Silverlight.Controls.HierarchyItemElement)(this.FindName("dragElement")));
            this.dragIndicator = ((System.Windows.Shapes.Rectangle)(this.FindName("dragIndicator")));
            this.gridToolTip = ((System.Windows.Controls.ToolTip)(this.FindName("gridToolTip")));
            this.vScrollBar = ((System.Windows.Controls.Primitives.ScrollBar)(this.FindName("vScrollBar")));
            this.hScrollBar = ((System.Windows.Controls.Primitives.ScrollBar)(this.FindName("hScrollBar")));
            this.measureItem = ((RalleLio.Silverlight.Controls.HierarchyItemElement)(this.FindName("measureItem")));
            this.measureGridCell = ((RalleLio.Silverlight.Controls.GridCellElement)(this.FindName("measureGridCell")));
            this.contextMenu = ((RalleLio.Silverlight.Controls.ContextMenu)(this.FindName("contextMenu")));
            this.filteringWindow = ((RalleLio.Silverlight.Controls.Window)(this.FindName("filteringWindow")));
            this.textBlockFilterBy = ((System.Windows.Controls.TextBlock)(this.FindName("textBlockFilterBy")));
            this.textShowRowsWhere = ((System.Windows.Controls.TextBlock)(this.FindName("textShowRowsWhere")));
            this.textValueFilter1 = ((System.Windows.Controls.TextBlock)(this.FindName("textValueFilter1")));
            this.textValueFilter2 = ((System.Windows.Controls.TextBlock)(this.FindName("textValueFilter2")));
            this.textBoxValue1 = ((System.Windows.Controls.TextBox)(this.FindName("textBoxValue1")));
            this.textBoxValue2 = ((System.Windows.Controls.TextBox)(this.FindName("textBoxValue2")));
            this.dateTimeEditorValue1 = ((RalleLio.Silverlight.Controls.DateTimeEditor)(this.FindName("dateTimeEditorValue1")));
            this.dateTimeEditorValue2 = ((RalleLio.Silverlight.Controls.DateTimeEditor)(this.FindName("dateTimeEditorValue2")));
            this.comboBoxFilters1 = ((System.Windows.Controls.ComboBox)(this.FindName("comboBoxFilters1")));
            this.comboBoxFilters2 = ((System.Windows.Controls.ComboBox)(this.FindName("comboBoxFilters2")));
            this.radioButtonFilterAND = ((System.Windows.Controls.RadioButton)(this.FindName("radioButtonFilterAND")));
            this.radioButtonFilterOR = ((System.Windows.Controls.RadioButton)(this.FindName("radioButtonFilterOR")));
            this.btnFilterWindowOk = ((System.Windows.Controls.Button)(this.FindName("btnFilterWindowOk")));
            this.btnFilterWindowCancel = ((System.Windows.Controls.Button)(this.FindName("btnFilterWindowCancel")));
            this.leftBorder = ((System.Windows.Shapes.Line)(this.FindName("leftBorder")));
            this.rightBorder = ((System.Windows.Shapes.Line)(this.FindName("rightBorder")));
            this.topBorder = ((System.Windows.Shapes.Line)(this.FindName("topBorder")));
            this.bottomBorder = ((System.Windows.Shapes.Line)(this.FindName("bottomBorder")));
            this.disabledRect = ((System.Windows.Shapes.Rectangle)(this.FindName("disabledRect")));
        }
    }
}
