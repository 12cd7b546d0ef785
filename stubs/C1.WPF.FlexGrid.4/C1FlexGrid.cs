// Stand-in for the ComponentOne FlexGrid control C1FlexGrid (with its SelectionMode and
// HeadersVisibility enums): a read-only grid listing the items of ItemsSource in Columns under a
// header row made by CellFactory, selecting whole rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace C1.WPF.FlexGrid
{
    /// <summary>What a click selects: the whole row.</summary>
    public enum SelectionMode { Row }

    /// <summary>Which headers are shown: the column header row.</summary>
    public enum HeadersVisibility { Column }

    /// <summary>
    /// Lists the items of ItemsSource one per row, a cell per Column (text from the column's Binding).
    /// A click selects a row; each change of SelectedIndex raises SelectionChanged.
    /// Cells are display-only.
    /// </summary>
    public class C1FlexGrid : ContentControl
    {
        #region "Private Fields"
        private readonly Grid _grdCells = new Grid { Background = Brushes.White };
        private readonly RowDefinition _rdfHeader = new RowDefinition { Height = GridLength.Auto };
        private readonly List<Border> _lstRowBacks = new List<Border>();
        private readonly List<Border> _lstHeaders = new List<Border>();
        private List<object> _lstItems = new List<object>();
        private CellFactory _clsCellFactory = new CellFactory();
        private int _intSelectedIndex = -1;
        #endregion

        /// <summary>Builds the empty grid.</summary>
        public C1FlexGrid()
        {
            Columns = new ObservableCollection<Column>();
            Columns.CollectionChanged += (sender, e) => { foreach (Column colColumn in Columns) colColumn.Owner = this; Refresh(); };
            ColumnHeaders = new HeaderPanel(_rdfHeader);
            _grdCells.MouseLeftButtonDown += Cells_MouseLeftButtonDown;
            Content = new Border
            {
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Child = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = _grdCells }
            };
        }

        /// <summary>Raised when SelectedIndex changes.</summary>
        public event EventHandler<CellRangeEventArgs> SelectionChanged;

        #region "Public Properties"
        /// <summary>The columns, in display order.</summary>
        public ObservableCollection<Column> Columns { get; }
        /// <summary>The column header area.</summary>
        public HeaderPanel ColumnHeaders { get; }
        /// <summary>Kept for the callers; the columns are those in Columns.</summary>
        public bool AutoGenerateColumns { set { } }
        /// <summary>Kept for the callers; cells cannot be edited whatever its value.</summary>
        public bool IsReadOnly { set { } }
        /// <summary>Kept for the callers; a click selects the row.</summary>
        public SelectionMode SelectionMode { set { } }
        /// <summary>Kept for the callers; the column header row is shown.</summary>
        public HeadersVisibility HeadersVisibility { set { } }

        /// <summary>Makes the column header content.</summary>
        public CellFactory CellFactory
        {
            set { _clsCellFactory = value ?? new CellFactory(); Refresh(); }
        }

        /// <summary>The items listed, one per row (read when set); setting it clears the selection.</summary>
        public IEnumerable ItemsSource
        {
            set
            {
                SelectedIndex = -1;
                _lstItems = value == null ? new List<object>() : value.Cast<object>().ToList();
                Refresh();
            }
        }

        /// <summary>Index of the selected row, -1 for none; an index outside the rows clears the selection.</summary>
        public int SelectedIndex
        {
            set
            {
                int intIndex = value >= 0 && value < _lstItems.Count ? value : -1;
                if (intIndex == _intSelectedIndex)
                    return;
                _intSelectedIndex = intIndex;
                ShowSelection();
                if (intIndex >= 0)
                    _lstRowBacks[intIndex].BringIntoView();
                if (SelectionChanged != null)
                    SelectionChanged(this, new CellRangeEventArgs());
            }
        }

        /// <summary>The item of the selected row, null for none.</summary>
        public object SelectedItem
        {
            get { return _intSelectedIndex >= 0 ? _lstItems[_intSelectedIndex] : null; }
        }
        #endregion

        #region "Private Methods"
        /// <summary>Rebuilds the header row and the item rows from Columns and ItemsSource.</summary>
        internal void Refresh()
        {
            _grdCells.Children.Clear();
            _grdCells.ColumnDefinitions.Clear();
            _grdCells.RowDefinitions.Clear();
            _lstRowBacks.Clear();
            _lstHeaders.Clear();
            _grdCells.RowDefinitions.Add(_rdfHeader);

            for (int intCol = 0; intCol < Columns.Count; intCol++)
            {
                _grdCells.ColumnDefinitions.Add(new ColumnDefinition { Width = Columns[intCol].Width });
                Border bdrHeader = new Border { Background = Brushes.WhiteSmoke, BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(0, 0, 1, 0) };
                Grid.SetColumn(bdrHeader, intCol);
                _grdCells.Children.Add(bdrHeader);
                _lstHeaders.Add(bdrHeader);
                _clsCellFactory.CreateColumnHeaderContent(this, bdrHeader, new CellRange(intCol));
            }

            for (int intRow = 0; intRow < _lstItems.Count; intRow++)
            {
                _grdCells.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Border bdrBack = new Border { BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(0, 1, 0, 0) };
                Grid.SetRow(bdrBack, intRow + 1);
                Grid.SetColumnSpan(bdrBack, Math.Max(1, Columns.Count));
                _grdCells.Children.Add(bdrBack);
                _lstRowBacks.Add(bdrBack);
                for (int intCol = 0; intCol < Columns.Count; intCol++)
                {
                    TextBlock txbCell = new TextBlock { Margin = new Thickness(4, 2, 4, 2), DataContext = _lstItems[intRow] };
                    if (Columns[intCol].Binding != null)
                        txbCell.SetBinding(TextBlock.TextProperty, Columns[intCol].Binding);
                    Grid.SetRow(txbCell, intRow + 1);
                    Grid.SetColumn(txbCell, intCol);
                    _grdCells.Children.Add(txbCell);
                }
            }
            ShowSelection();
        }

        /// <summary>Makes the header cell of one column again, after its Header changed.</summary>
        internal void RefreshHeader(Column colColumn)
        {
            int intCol = Columns.IndexOf(colColumn);
            if (intCol >= 0 && intCol < _lstHeaders.Count)
                _clsCellFactory.CreateColumnHeaderContent(this, _lstHeaders[intCol], new CellRange(intCol));
        }

        /// <summary>Selects the row under the mouse.</summary>
        private void Cells_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            double dblY = e.GetPosition(_grdCells).Y;
            for (int intRow = 0; intRow < _grdCells.RowDefinitions.Count; intRow++)
            {
                dblY -= _grdCells.RowDefinitions[intRow].ActualHeight;
                if (dblY < 0)
                {
                    if (intRow > 0)
                        SelectedIndex = intRow - 1;
                    return;
                }
            }
        }

        /// <summary>Highlights the selected row.</summary>
        private void ShowSelection()
        {
            for (int intRow = 0; intRow < _lstRowBacks.Count; intRow++)
                _lstRowBacks[intRow].Background = intRow == _intSelectedIndex ? Brushes.LightSkyBlue : Brushes.Transparent;
        }
        #endregion
    }
}
