// Stand-in for the ComponentOne FlexGrid types Column, CellFactory, CellRange, CellRangeEventArgs
// and the column header panel: what C1FlexGrid shows and how its column headers are made.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace C1.WPF.FlexGrid
{
    /// <summary>One column of a C1FlexGrid.</summary>
    public class Column
    {
        private string _strHeader;

        /// <summary>The grid holding the column.</summary>
        internal C1FlexGrid Owner { get; set; }
        /// <summary>Binding of each cell's text to its row item, e.g. {Binding Name}.</summary>
        public BindingBase Binding { get; set; }
        /// <summary>Width of the column (pixels, Auto or star).</summary>
        public GridLength Width { get; set; } = GridLength.Auto;
        /// <summary>True if the header text wraps to the column's width.</summary>
        public bool HeaderTextWrapping { get; set; }

        /// <summary>Header text; setting it makes the column's header cell again.</summary>
        public string Header
        {
            get { return _strHeader; }
            set
            {
                _strHeader = value;
                if (Owner != null)
                    Owner.RefreshHeader(this);
            }
        }
    }

    /// <summary>Makes the content of the grid's column header cells; derive from it to change them.</summary>
    public class CellFactory
    {
        /// <summary>Puts a TextBlock with the column's Header into the header cell bdr, wrapped if the column's HeaderTextWrapping is true.</summary>
        public virtual void CreateColumnHeaderContent(C1FlexGrid grid, Border bdr, CellRange rng)
        {
            Column colColumn = grid.Columns[rng.Column];
            bdr.Child = new TextBlock
            {
                Text = colColumn.Header ?? string.Empty,
                TextWrapping = colColumn.HeaderTextWrapping ? TextWrapping.Wrap : TextWrapping.NoWrap,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(4, 0, 4, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
        }
    }

    /// <summary>A cell of the grid, named by its column index.</summary>
    public class CellRange
    {
        internal CellRange(int intColumn) { Column = intColumn; }

        /// <summary>Column index of the cell.</summary>
        public int Column { get; private set; }
    }

    /// <summary>Data of C1FlexGrid.SelectionChanged.</summary>
    public class CellRangeEventArgs : EventArgs
    {
    }

    /// <summary>The column header area of a C1FlexGrid; it has one row.</summary>
    public class HeaderPanel
    {
        internal HeaderPanel(RowDefinition rdfRow) { Rows = new List<HeaderRow> { new HeaderRow(rdfRow) }.AsReadOnly(); }

        /// <summary>The header rows.</summary>
        public IList<HeaderRow> Rows { get; }
    }

    /// <summary>A header row; its height fits its content until Height is set.</summary>
    public class HeaderRow
    {
        private readonly RowDefinition _rdfRow;

        internal HeaderRow(RowDefinition rdfRow) { _rdfRow = rdfRow; }

        /// <summary>Height of the row in pixels.</summary>
        public double Height { set { _rdfRow.Height = new GridLength(value); } }
    }
}
