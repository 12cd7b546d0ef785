/*
 * Wraps a DataTable of choices and the chosen row index for a combo box, and reports changes to
 * either through PropertyChanged. Replacing DisplayData always raises the event and sets NewData
 * to true, which a consumer can clear once it has rebuilt its list. SelectedIndex raises the event
 * only when the value really changes. SetSelectedIndex maps a stored value back to its row index,
 * and Dispose releases the table.
 */
using System;
using System.ComponentModel;
using System.Data;
using VelriZa.ErrorHandling;
using VelriZa.State;

namespace ESetIII.Classes
{
    /// <summary>
    /// Data object to hold combo box status
    /// </summary>
    public class clsComboBoxData : INotifyPropertyChanged, IDisposable
    {
        private clsState _sfkState;
        private bool _blnDisposed;
        private DataTable _tblData;
        private Int32 _intSelectedIndex;
        /// <summary>
        /// Starts true so the table given to the constructor counts as new data; the constructor
        /// itself raises no event.
        /// </summary>
        private bool _blnNewData = true;
        private clsController.DataTypes _typ;

        /// <summary>
        /// Initializes a new instance of the <see cref="clsComboBoxData"/> class.
        /// </summary>
        public clsComboBoxData(ref clsState sfkState, DataTable tbl, clsController.DataTypes typ)
        {
            try
            {
                _sfkState = sfkState;
                _tblData = tbl;
                _typ = typ;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (!_blnDisposed)
            {
                if (disposing)
                {
                    // The table came from the caller, so disposing this object also disposes that
                    // table for anyone else still holding it.
                    if (_tblData != null) { _tblData.Dispose(); }
                }
                _tblData = null;
                _blnDisposed = true;
            }
        }
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public DataTable DisplayData
        {
            get { return _tblData; }
            // Raises the event and flags new data even when the same table is assigned again.
            set
            {
                _tblData = value;
                _blnNewData = true;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("DisplayData"));
                }
            }
        }
        public Int32 SelectedIndex
        {
            get { return _intSelectedIndex; }
            set
            {
                if (_intSelectedIndex != value)
                {
                    _intSelectedIndex = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("SelectedIndex"));
                    }
                }
            }
        }
        public bool NewData { get { return _blnNewData; } set { _blnNewData = value; } }
        public void SetSelectedIndex(string strValue)
        {
            try
            {
                // Compares each row's "value" column as text and stops at the first match; if no
                // row matches, SelectedIndex keeps its old value. For example, rows "5" and "10"
                // with strValue "10" give index 1.
                for (Int32 intIndex = 0; intIndex < _tblData.Rows.Count; intIndex++)
                {
                    if (_tblData.Rows[intIndex]["value"].ToString() == strValue)
                    {
                        SelectedIndex = intIndex;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

    }
}
