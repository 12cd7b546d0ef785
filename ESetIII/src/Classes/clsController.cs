/*
 * Sits between the views and the device models. LoadSettings reads an XML settings file into a
 * DataSet. From it, it takes the last viewed control type, the serial port settings and the last
 * user settings file name, opens one shared communications object and builds one model per MVI
 * row. Most public methods then forward to the first model whose GetControlType equals
 * _typCurrent, casting it to its concrete class for device reads and writes; unit-wide calls go to
 * index 0. Changes to the current type, port, user file and curves are written into the DataSet
 * and saved back by SaveSettings. Most methods catch, log and hand on their own exceptions, then
 * return a default.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;

using VelriZa.ErrorHandling;
using VelriZa.State;

using ESetIII.Classes.BaseClasses;
using ESetIII.Classes.Controls;
using ESetIII.Classes.Curves;
using ESetIII.Classes.Exceptions;
using ESetIII.Interfaces;

namespace ESetIII.Classes
{
    /// <summary>
    /// Implements IController over a list of models. It owns _clsCom, _dstSettings, every model and
    /// also the clsResources passed in through SetResources, and it disposes all of them in
    /// Dispose. LoadSettings has to run before nearly every other member, because it fills
    /// _dstSettings, _clsCom and _aryModels. Until then, calls that index _aryModels[0] or touch
    /// _dstSettings throw and end in their catch blocks.
    /// </summary>
    public class clsController : IController, IDisposable
    {
        #region Private Members 

        /// <summary>
        /// Each MIN_TRIP_ name is matched exactly and case-sensitively against the Name column of
        /// the min trip table in GetDisplayData. FillSettings also compares the fuse, relay and
        /// custom names with a settings row's curve type text, so editing any of these strings
        /// changes both lookups.
        /// </summary>
        private const string    MIN_TRIP_CUSTOM = "custom";
        private const string    MIN_TRIP_FUSE = "fuse";
        private const string    MIN_TRIP_FUSE_123_6H = "fuse 123-6H";
        private const string    MIN_TRIP_FUSE_123_6L = "fuse 123-6L";
        private const string    MIN_TRIP_FUSE_165_6H = "fuse 165-6H";
        private const string    MIN_TRIP_FUSE_165_6L = "fuse 165-6L";
        private const string    MIN_TRIP_RELAY = "relay";
        private const string    MIN_TRIP_TAIWAN_125E = "taiwan 125E";

        /// <summary>
        /// State object passed by reference to every logging and error handling call and to each
        /// model and curve constructor; Dispose sets it to null.
        /// </summary>
        private clsState        _sfkState = null;
        /// <summary>
        /// Set only through SetResources. It is handed by reference to the communications object
        /// and to each model, and FillSettings reads it. Dispose disposes it, so the controller
        /// ends up owning whatever instance is passed in.
        /// </summary>
        protected clsResources  _clsResources = null;

        /// <summary>
        /// Guards Dispose(bool) so that a second Dispose call does nothing.
        /// </summary>
        private bool            _blnDisposed;
        /// <summary>
        /// In-memory copy of the settings XML, null until LoadSettings runs. Code throughout reads
        /// and writes Rows[0] of the last viewed, port and user settings tables, so each of those
        /// tables needs at least one row.
        /// </summary>
        private DataSet         _dstSettings = null;
        /// <summary>
        /// Path read by LoadSettings and written back by every SaveSettings call.
        /// </summary>
        private string          _strSettingsFile = String.Empty;
        /// <summary>
        /// Name of the last user settings file. Whenever a method persists it, it is kept equal to
        /// the Name column of the user settings table's first row. An empty string means no file,
        /// and the parameterless LoadUserSettings then returns null without reading anything.
        /// </summary>
        private string          _strUserSettingsFile = String.Empty;
        /// <summary>
        /// Chooses which model serves nearly every call: methods scan _aryModels for the first
        /// model whose GetControlType equals this value. It starts as NONE, is loaded from the last
        /// viewed table and is changed by SetModel. When no model has this type, forwarding methods
        /// do nothing and getters return their defaults.
        /// </summary>
        private clsBRARIMEXBase.ControlTypes     _typCurrent = clsBRARIMEXBase.ControlTypes.NONE;
        /// <summary>
        /// Field named like its own type. It is built in LoadSettings, replaced in SetPortSettings
        /// and handed to _clsCom by HandleCommunicationsObject; it can hold null, so it is a
        /// reference type.
        /// </summary>
        private clsPortSettings clsPortSettings = null;
        /// <summary>
        /// One communications object shared by all models. It is created on the first
        /// HandleCommunicationsObject call; afterwards it is only stopped, given new settings and
        /// restarted, so the instance the models hold stays the same.
        /// </summary>
        private clsCommunications _clsCom = null;
        /// <summary>
        /// Holds clsBRARIMEXBase models in the order of the MVI rows in the settings store. Index 0 is
        /// used for unit-wide actions such as firmware, unit status, internal control type and
        /// auto-detect, so the first MVI row decides which model serves those calls.
        /// </summary>
        private ArrayList       _aryModels = null;
        private clsControlSetting.SettingTypes _setType = clsControlSetting.SettingTypes.NONE;

        #endregion

        #region Public Enumerations

        /// <summary>
        /// Selects what GetDisplayData reads. Values 1 to 8 name a min trip row whose ID picks
        /// value rows, and values 9 to 13 pick value rows whose own ID column is 0. TYPE_NONE or
        /// any undefined value throws inside GetDisplayData, which then returns null.
        /// </summary>
        public enum DataTypes
        {
            TYPE_NONE = 0,
            TYPE_MIN_TRIP_CUSTOM = 1,
            TYPE_MIN_TRIP_FUSE = 2,
            TYPE_MIN_TRIP_FUSE_123_6H = 3,
            TYPE_MIN_TRIP_FUSE_123_6L = 4,
            TYPE_MIN_TRIP_FUSE_165_6H = 5,
            TYPE_MIN_TRIP_FUSE_165_6L = 6,            
            TYPE_MIN_TRIP_RELAY = 7,
            TYPE_MIN_TRIP_TAIWAN_125E = 8,
            TYPE_IR_MIN_TRIP = 9,           
            TYPE_IR_ACTIVE_TIME = 10,
            TYPE_OC_TIME_DELAY = 11,
            TYPE_GFI_MIN_TRIP = 12,
            TYPE_GFI_TIME_DELAY = 13
        }
        #endregion

        #region Public Methods 

        /// <summary>
        /// Only stores the state and an empty model list; models, settings and communications are
        /// created later by LoadSettings, so the list stays empty until then.
        /// </summary>
        public clsController(ref clsState sfkState)
        {
            try
           {
                this._sfkState = sfkState;
                _aryModels = new ArrayList();
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Releases everything through Dispose(true) and tells the garbage collector that no
        /// finalizer needs to run for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases, in this order, the communications object, the settings DataSet, every model
        /// and the resources object, setting each to null. Setting _blnDisposed at the end turns
        /// further calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_blnDisposed == false)
            {
                if (_clsCom != null)
                {
                    _clsCom.Dispose();
                    _clsCom = null;
                }

                if (_dstSettings != null)
                {
                    _dstSettings.Dispose();
                    _dstSettings = null;
                }

                if ( _aryModels != null )
                {
                    // Each model is disposed before the list is cleared and dropped; after this,
                    // any method that enumerates _aryModels meets a null list.
                    foreach (clsBRARIMEXBase mdl in _aryModels)
                    {
                        mdl.Dispose();
                    }

                    _aryModels.Clear();
                    _aryModels = null;
                }
                
                // The resources object came in through SetResources but is disposed here, so
                // callers must not keep using that instance after disposing the controller.
                if (_clsResources != null)
                {
                    _clsResources.Dispose();
                    _clsResources = null;
                }

                _sfkState = null;
                _blnDisposed = true;            
            }     
        }

        /// <summary>
        /// Goes to the model at index 0 whatever _typCurrent is, while UploadFirmware prefers the
        /// model of the current type and only falls back to index 0.
        /// </summary>
        public void AbortFirmwareUpload()
        {
            try
            {
                (_aryModels[0] as clsBRARIMEXBase).AbortFirmwareUpload();
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Registers the view with every model, not just the current one, so it keeps receiving
        /// notifications after SetModel switches the current type. RemovObserver undoes this for
        /// all models.
        /// </summary>
        public void AddObserver(IView observer)
        {
            try
            {
                foreach (clsBRARIMEXBase mdl in _aryModels)
                {
                    mdl.AddObserver(observer);
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Detection runs on model 0, since it does not depend on the current type; with no models
        /// loaded the index throws and the catch logs it.
        /// </summary>
        public void AutoDetectControlType()
        {
            try
            {
                (_aryModels[0] as clsBRARIMEXBase).AutoDetectControlType();
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }
        
        /// <summary>
        /// Forwarding pattern repeated by the device methods below. It scans for the first model
        /// whose type equals _typCurrent, casts it with as to the class that belongs to that type
        /// and calls it. The inner break leaves the switch and the outer one the loop, so at most
        /// one model is called. A type with no case, such as SINGLE_PHASE_V3, does nothing. A model
        /// of another class becomes null after as, and the resulting exception is logged by the
        /// catch.
        /// </summary>
        public void AquireCalibrationSettings()
        {
            try
            {
                foreach (clsBRARIMEXBase mdl in _aryModels)
                {
                    if (mdl.GetControlType() == _typCurrent)
                    {
                        switch (_typCurrent)
                        {
                            case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI:                               
                                (mdl as clsBRARIMEXSinglePhase).ReadCalibrationSettings();
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI:                                
                                (mdl as clsBRARIMEXThreePhase).ReadCalibrationSettings();
                                break;

                            case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2:                                
                                (mdl as clsBRARIMEXSinglePhase452).ReadCalibrationSettings();
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2:                                
                                (mdl as clsBRARIMEXThreePhase452).ReadCalibrationSettings();
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3:                                
                                (mdl as clsBRARIMEXThreePhaseType3).ReadCalibrationSettings();
                                break;
                        }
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

        /// <summary>
        /// Forgets the user settings file both in memory and in the settings table, then writes the
        /// settings file so the next LoadSettings also sees no user file.
        /// </summary>
        public void ClearUserSettingFile()
        {
            try
            {
                _strUserSettingsFile = String.Empty;
                // Writes the empty name into the first user settings row; this needs LoadSettings
                // to have loaded that table with at least one row.
                _dstSettings.Tables[clsDefinitions.TABLE_USER_SETTINGS].Rows[0][clsDefinitions.TABLE_COLUMN_NAME] = String.Empty;
                SaveSettings();
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Builds the full path of a curve file in the custom curves directory.  Returns the path
        /// as a string if the file exists, otherwise an empty string.
        /// </summary>
        /// <param name="strFilename"></param>
        /// <returns></returns>
        public string FileCheck( string strFilename )
        {
            // Returned unchanged as the not-found answer when the built path does not point to an
            // existing file.
            string  strRet = String.Empty;

            try
            {
                // The custom curves directory comes from the application's appSettings section,
                // under the key held in REGISTRY_CUSTOM_CURVES_DIR.
                strRet = ConfigurationManager.AppSettings[clsDefinitions.REGISTRY_CUSTOM_CURVES_DIR];

                    // Make sure the path is formatted correctly
                    if (strRet.Contains(clsDefinitions.REGISTRY_TILDE))
                    {
                        // When the configured value contains the marker, its first character is
                        // dropped and the rest is appended to the shared Common Documents folder.
                        // For example, a value of the marker followed by \Curves becomes the
                        // Common Documents path followed by \Curves.
                        strRet = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + strRet.Substring(1, (strRet.Length - 1));
                    }

                    // Figure out which model to look in
                    if (_typCurrent == clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI || _typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI)
                    {
                        strRet += @"\Model I\" + strFilename;
                    }
                    else
                    {
                        // Every other current type, including NONE before any model has been
                        // chosen, looks in the Model II subfolder.
                        strRet += @"\Model II\" + strFilename;
                    }

                // Make sure the file exists before returning the filename
                if (File.Exists(strRet) == false)
                {
                    // A path is returned only when the file is present, so an empty result tells
                    // the caller the curve file is missing.
                    strRet = String.Empty;
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            return strRet;
        }

        public clsControlSettings GetControlDefaultSettings(clsBRARIMEXCurveBase.CurveTypes type)
        {
            // Starts as an empty settings object, so when no model has the current type the caller
            // gets that empty object rather than null.
            clsControlSettings cls = new clsControlSettings();

            try
            {
                foreach (clsBRARIMEXBase mdl in _aryModels)
                {
                    if (mdl.GetControlType() == _typCurrent)
                    {
                        cls = mdl.GetControlDefaultSettings(type);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            return cls;
        }

        public ArrayList GetCurves(clsControlSetting.SettingTypes typ)
        {
            // Stays null when no model matches _typCurrent or when the model call throws.
            ArrayList ary = null;

            try
            {
                // Records the requested setting type before the lookup, even when no model
                // matches.
                _setType = typ;
                foreach (clsBRARIMEXBase mdl in _aryModels)
                {
                    if (mdl.GetControlType() == _typCurrent)
                    {
                        ary = mdl.GetCurves(typ);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
            return ary;
        }

        public clsSettings GetLegacyValues(string strCurveName, clsBRARIMEXCurveBase.CurveTypes typ)
        {
            // Null unless a model of the current type is found and answers.
            clsSettings cls = null;

            try
            {
                foreach (clsBRARIMEXBase mdl in _aryModels)
                {
                    if (mdl.GetControlType() == _typCurrent)
                    {
                        cls = mdl.GetLegacyValues(strCurveName, typ);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            return cls;
        }

        public clsComboBoxData GetDisplayData(DataTypes typ)
        {
            // Holds the combo box data that the method returns.
            clsComboBoxData cls = null;
            DataTable       tbl = null;
            DataRow[]       rows = null;
            DataRow[]       rowValues = null;
            // Holds the min trip ID parsed from the name row; only the min trip cases use it.
            int             intIndex = -1;

            try
            {
                // Builds combo box data for one DataTypes value from the settings DataSet. Every
                // failure throws inside this try, is logged and leaves the method returning null,
                // so callers must handle null. Failures include a missing name row, no matching
                // value rows and a failed table build.
                switch (typ)
                {                
                    #region Custom

                    case DataTypes.TYPE_MIN_TRIP_CUSTOM:
                        // The filter text is the column name, the EQUAL text and the name in
                        // single quotes, so the name has to match the stored Name exactly. If no
                        // row matches, rows[0] throws and the method returns null.
                        rows = _dstSettings.Tables[clsDefinitions.TABLE_MIN_TRIP].Select(clsDefinitions.TABLE_COLUMN_NAME + clsDefinitions.EQUAL + "'" + MIN_TRIP_CUSTOM + "'");
                        // The ID is parsed with the invariant culture and then used as the key
                        // into the value table. For instance, a custom row whose ID column holds 3
                        // selects every value row whose min trip ID is 3.
                        intIndex = int.Parse(rows[0][clsDefinitions.TABLE_COLUMN_MIN_TRIP_ID].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);
                        rowValues = _dstSettings.Tables[clsDefinitions.TABLE_VALUE].Select(clsDefinitions.TABLE_COLUMN_MIN_TRIP_ID + clsDefinitions.EQUAL + intIndex.ToString());
                        break;

                    #endregion

                    #region Fuse

                    case DataTypes.TYPE_MIN_TRIP_FUSE:
                        // Same three steps as the custom case, going from name row to ID to value
                        // rows, keyed by the plain fuse name.
                        rows = _dstSettings.Tables[clsDefinitions.TABLE_MIN_TRIP].Select(clsDefinitions.TABLE_COLUMN_NAME + clsDefinitions.EQUAL + "'" + MIN_TRIP_FUSE + "'");
                        intIndex = int.Parse(rows[0][clsDefinitions.TABLE_COLUMN_MIN_TRIP_ID].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);
                        rowValues = _dstSettings.Tables[clsDefinitions.TABLE_VALUE].Select(clsDefinitions.TABLE_COLUMN_MIN_TRIP_ID + clsDefinitions.EQUAL + intIndex.ToString());
                        break;

                    // The four fuse variants differ from the plain fuse case only in the name
                    // string; each needs its own min trip row and its own value rows.
                    case DataTypes.TYPE_MIN_TRIP_FUSE_123_6H:
                        rows = _dstSettings.Tables[clsDefinitions.TABLE_MIN_TRIP].Select(clsDefinitions.TABLE_COLUMN_NAME + clsDefinitions.EQUAL + "'" + MIN_TRIP_FUSE_123_6H + "'");
                        intIndex = int.Parse(rows[0][clsDefinitions.TABLE_COLUMN_MIN_TRIP_ID].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);
                        rowValues = _dstSettings.Tables[clsDefinitions.TABLE_VALUE].Select(clsDefinitions.TABLE_COLUMN_MIN_TRIP_ID + clsDefinitions.EQUAL + intIndex.ToString());
                        break;

                    case DataTypes.TYPE_MIN_TRIP_FUSE_123_6L:
                        rows = _dstSettings.Tables[clsDefinitions.TABLE_MIN_TRIP].Select(clsDefinitions.TABLE_COLUMN_NAME + clsDefinitions.EQUAL + "'" + MIN_TRIP_FUSE_123_6L + "'");
                        intIndex = int.Parse(rows[0][clsDefinitions.TABLE_COLUMN_MIN_TRIP_ID].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);
                        rowValues = _dstSettings.Tables[clsDefinitions.TABLE_VALUE].Select(clsDefinitions.TABLE_COLUMN_MIN_TRIP_ID + clsDefinitions.EQUAL + intIndex.ToString());
                        break;

                    case DataTypes.TYPE_MIN_TRIP_FUSE_165_6H:
                        rows = _dstSettings.Tables[clsDefinitions.TABLE_MIN_TRIP].Select(clsDefinitions.TABLE_COLUMN_NAME + clsDefinitions.EQUAL + "'" + MIN_TRIP_FUSE_165_6H + "'");
                        intIndex = int.Parse(rows[0][clsDefinitions.TABLE_COLUMN_MIN_TRIP_ID].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);
                        rowValues = _dstSettings.Tables[clsDefinitions.TABLE_VALUE].Select(clsDefinitions.TABLE_COLUMN_MIN_TRIP_ID + clsDefinitions.EQUAL + intIndex.ToString());
                        break;

                    case DataTypes.TYPE_MIN_TRIP_FUSE_165_6L:
                        rows = _dstSettings.Tables[clsDefinitions.TABLE_MIN_TRIP].Select(clsDefinitions.TABLE_COLUMN_NAME + clsDefinitions.EQUAL + "'" + MIN_TRIP_FUSE_165_6L + "'");
                        intIndex = int.Parse(rows[0][clsDefinitions.TABLE_COLUMN_MIN_TRIP_ID].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);
                        rowValues = _dstSettings.Tables[clsDefinitions.TABLE_VALUE].Select(clsDefinitions.TABLE_COLUMN_MIN_TRIP_ID + clsDefinitions.EQUAL + intIndex.ToString());
                        break;

                    #endregion

                    #region Relay

                    case DataTypes.TYPE_MIN_TRIP_RELAY:
                        // Relay values come from the row named relay, through the same
                        // name-to-ID-to-values lookup.
                        rows = _dstSettings.Tables[clsDefinitions.TABLE_MIN_TRIP].Select(clsDefinitions.TABLE_COLUMN_NAME + clsDefinitions.EQUAL + "'" + MIN_TRIP_RELAY + "'");
                        intIndex = int.Parse(rows[0][clsDefinitions.TABLE_COLUMN_MIN_TRIP_ID].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);
                        rowValues = _dstSettings.Tables[clsDefinitions.TABLE_VALUE].Select(clsDefinitions.TABLE_COLUMN_MIN_TRIP_ID + clsDefinitions.EQUAL + intIndex.ToString());
                        break;

                    #endregion
                   
                    #region Taiwan
                                                
                    case DataTypes.TYPE_MIN_TRIP_TAIWAN_125E:
                        // Taiwan 125E values follow the same lookup under their own name.
                        rows = _dstSettings.Tables[clsDefinitions.TABLE_MIN_TRIP].Select(clsDefinitions.TABLE_COLUMN_NAME + clsDefinitions.EQUAL + "'" + MIN_TRIP_TAIWAN_125E + "'");
                        intIndex = int.Parse(rows[0][clsDefinitions.TABLE_COLUMN_MIN_TRIP_ID].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);
                        rowValues = _dstSettings.Tables[clsDefinitions.TABLE_VALUE].Select(clsDefinitions.TABLE_COLUMN_MIN_TRIP_ID + clsDefinitions.EQUAL + intIndex.ToString());
                        break;
                    #endregion

                    #region Others

                    case DataTypes.TYPE_IR_MIN_TRIP:
                        // The non min-trip lists have no name row. Value rows are picked directly
                        // by a dedicated ID column holding 0, so each of these lists needs its
                        // rows stored under 0 in that column.
                        rowValues = _dstSettings.Tables[clsDefinitions.TABLE_VALUE].Select(clsDefinitions.TABLE_COLUMN_IR_MIN_TRIP_ID + clsDefinitions.EQUAL + "0");
                        break;                    

                    case DataTypes.TYPE_IR_ACTIVE_TIME:
                        rowValues = _dstSettings.Tables[clsDefinitions.TABLE_VALUE].Select(clsDefinitions.TABLE_COLUMN_IR_ACTIVE_TIME_ID + clsDefinitions.EQUAL + "0");
                        break;

                    case DataTypes.TYPE_OC_TIME_DELAY:
                        rowValues = _dstSettings.Tables[clsDefinitions.TABLE_VALUE].Select(clsDefinitions.TABLE_COLUMN_OC_TIME_DELAY_ID + clsDefinitions.EQUAL + "0");
                        break;
                    
                    case DataTypes.TYPE_GFI_MIN_TRIP:
                        rowValues = _dstSettings.Tables[clsDefinitions.TABLE_VALUE].Select(clsDefinitions.TABLE_COLUMN_GFI_MIN_TRIP_ID + clsDefinitions.EQUAL + "0");
                        break;
                        
                    case DataTypes.TYPE_GFI_TIME_DELAY:
                        rowValues = _dstSettings.Tables[clsDefinitions.TABLE_VALUE].Select(clsDefinitions.TABLE_COLUMN_GFI_TIME_DELAY_ID + clsDefinitions.EQUAL + "0");
                        break;

                    #endregion

                    default:
                        // TYPE_NONE and any undefined value land here; the throw is caught below,
                        // so the caller just receives null.
                        throw new Exception(@"clsController - GetDisplayData: Invalid DataType");
                }

                // An empty selection is treated as missing data and not as an empty list.
                if (rowValues != null && rowValues.Length > 0)
                {
                    // BuildDataTable returns null on its own failure, which sends control to the
                    // DataTable failed exception below.
                    tbl = BuildDataTable(rowValues);
                    if (tbl != null && tbl.Rows.Count > 0)
                    {
                        // The combo box data object receives the state by reference, the
                        // two-column table and the requested type.
                        cls = new clsComboBoxData(ref _sfkState, tbl, typ);
                        if (cls == null)
                        {
                            throw new Exception(@"clsController - GetDisplayData: Creation of ComboBox Data Class failed");
                        }
                    }
                    else
                    {
                        throw new Exception(@"clsController - GetDisplayData: Creation of ComboBox DataTable failed");
                    }
                }
                else
                {
                    throw new Exception(@"clsController - GetDisplayData: No data found");
                }
            }
            catch(Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            return cls;
        }

        public string GetFirmware()
        {
            string  strRet = String.Empty;

            try
            {
                // The firmware text comes from model 0's Firmware property, not from the
                // current-type model; before any model exists the index throws and the empty
                // default is returned.
                strRet = (_aryModels[0] as clsBRARIMEXBase).Firmware;
            }
            catch(Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            return strRet;
        }

        public clsBRARIMEXBase.CONTROL_TYPES GetInternalControlType()
        {
            // UNKNOWN is what callers get when no model exists or the property throws.
            clsBRARIMEXBase.CONTROL_TYPES typ = clsBRARIMEXBase.CONTROL_TYPES.UNKNOWN;
            try
            {
                typ = (_aryModels[0] as clsBRARIMEXBase).InternalControlType;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            return typ;
        }

        public clsBRARIMEXBase GetModel()
        {
            // Returns the first model whose type equals _typCurrent, or null when none does. That
            // happens, for example, before LoadSettings or when the settings file has no usable
            // MVI row for the current type.
            clsBRARIMEXBase mdl = null;

            try
            {
                foreach (clsBRARIMEXBase m in _aryModels)
                {
                    if (m.GetControlType() == _typCurrent)
                    {
                        mdl = m;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            return mdl;
        }

        public clsBRARIMEXBase.ControlTypes GetModelType()
        {
            // Returns the field directly, so it shows the value last set by LoadSettings or
            // SetModel, including the V3-to-V2 fallback made while loading.
            return _typCurrent;
        }

        public clsPortSettings GetPortSettings()
        {
            // Returns the held instance rather than a copy; changes made through it are not
            // written to the settings file until SetPortSettings is called.
            return clsPortSettings;
        }
        
        
        /// <summary>
        /// Same dispatch as AquireCalibrationSettings. Unlike SetUnitPassword, the MVI types do get
        /// a call here.
        /// </summary>
        public void GetUnitPassword()
        {
            try
            {
                foreach (clsBRARIMEXBase mdl in _aryModels)
                {
                    if (mdl.GetControlType() == _typCurrent)
                    {
                        switch (_typCurrent)
                        {
                            case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI:                                
                                (mdl as clsBRARIMEXSinglePhase).ReadPassword();
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI:                                
                                (mdl as clsBRARIMEXThreePhase).ReadPassword();
                                break;

                            case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2:                                
                                (mdl as clsBRARIMEXSinglePhase452).ReadPassword();
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2:                                
                                (mdl as clsBRARIMEXThreePhase452).ReadPassword();
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3:                                
                                (mdl as clsBRARIMEXThreePhaseType3).ReadPassword();
                                break;
                        }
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


        public clsBRARIMEXBase.UNIT_STATUS GetUnitStatus()
        {
            // NONE is returned when model 0 does not exist or its UnitStatus throws.
            clsBRARIMEXBase.UNIT_STATUS unitStatus = clsBRARIMEXBase.UNIT_STATUS.NONE;

            try
            {
                unitStatus = (_aryModels[0] as clsBRARIMEXBase).UnitStatus;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            return unitStatus;
        }         

        public string GetUserSettingFile()
        {
            return _strUserSettingsFile;
        }

        public clsDefinitions.SettingsStatus LoadSettings( string strFile )
        {
            // Ensures strFile exists, reads it, restores the current type and port settings, then
            // opens communications and builds the models. Returns OK, NOT_FOUND when the file is
            // still missing after the copy step, or EXCEPTION when this method throws.
            // HandleCommunicationsObject and CreateModels catch and log their own exceptions
            // instead of passing them up.
            clsDefinitions.SettingsStatus blnRet = clsDefinitions.SettingsStatus.OK;
            string strTemp = String.Empty;

            try
            {
                // Check to see if the file exits... if it does not, copy one over from the apps path
                FileInfo f = new FileInfo(strFile);
                // A missing settings file is seeded from settings.xml in the folder of the running
                // executable.
                if (f.Exists == false)
                {
                    // Make sure the directory exists... if not, create it.  Attempt to remove the filename as part of processing
                    strTemp = strFile.Substring(0, (strFile.Length - 13));
                    // The target directory is created first because File.Copy fails when it is
                    // missing. A strFile shorter than the characters cut off makes Substring
                    // throw, and the method returns EXCEPTION.
                    if (Directory.Exists(strTemp) == false)
                    {
                        Directory.CreateDirectory(strTemp);
                    }

                    // Copy the new default file over once the directory has been checked out
                    strTemp = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\settings.xml";
                    // Throws if the bundled settings.xml is absent, which also ends in EXCEPTION.
                    File.Copy(strTemp, strFile);
                }

                // Since the file exists, attempt to open it
                f = new FileInfo(strFile);
                // A fresh FileInfo is needed because FileInfo caches the state from its first
                // check, which would still report the file as missing after the copy.
                if (f.Exists == true)
                {
                    // Clearing the read-only attribute lets the WriteXml in later SaveSettings
                    // calls overwrite the file.
                    f.IsReadOnly = false;
                    _strSettingsFile = strFile;
                    // ReadXml infers tables and columns from the file, so every table and column
                    // name the rest of the class uses must be present in the XML.
                    _dstSettings = new DataSet(clsDefinitions.SETTINGS);
                    _dstSettings.ReadXml(_strSettingsFile);

                    // Set the current control type
                    _typCurrent = (clsBRARIMEXBase.ControlTypes)int.Parse(_dstSettings.Tables[clsDefinitions.TABLE_LAST_VIEWED].Rows[0][clsDefinitions.TABLE_COLUMN_VALUE].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);

                    // Make sure this model is supported in the exe
                    if (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3)
                    {
                        // A stored THREE_PHASE_V3 type falls back to THREE_PHASE_V2 when the
                        // application state disables Type3 controls. Only the in-memory value
                        // changes; the file keeps V3 until SetModel saves a new value.
                        if ((_sfkState.ApplicationSpecific as clsApplicationSpecificState).Type3Controls == false)
                        {
                            _typCurrent = clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2;
                        }
                    }

                    // Now load the defaults
                    clsPortSettings = new clsPortSettings();
                    // GetValidPort replaces a saved port that is not present on this machine with
                    // COM1.
                    clsPortSettings.Port = GetValidPort(_dstSettings.Tables[clsDefinitions.TABLE_PORT].Rows[0][clsDefinitions.TABLE_COLUMN_NAME].ToString());
                    // Baud rate and data bits are parsed with the invariant culture. Non-numeric
                    // text throws, and the method returns EXCEPTION before communications or
                    // models exist.
                    clsPortSettings.BaudRate = int.Parse(_dstSettings.Tables[clsDefinitions.TABLE_PORT].Rows[0][clsDefinitions.TABLE_COLUMN_BAUDRATE].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);
                    clsPortSettings.DataBits = int.Parse(_dstSettings.Tables[clsDefinitions.TABLE_PORT].Rows[0][clsDefinitions.TABLE_COLUMN_DATABITS].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);
                    // Only the exact text 1 gives one stop bit; any other text gives two, matching
                    // the 1 or 2 that SetPortSettings writes.
                    if(_dstSettings.Tables[clsDefinitions.TABLE_PORT].Rows[0][clsDefinitions.TABLE_COLUMN_STOPBITS].ToString() == "1")
                    {
                        clsPortSettings.StopBits = StopBits.One;
                    }
                    else
                    {
                        clsPortSettings.StopBits = StopBits.Two;
                    }

                    // Parity is stored as the enum name, as SetPortSettings writes it. The
                    // comparison is case-sensitive, and text matching none of None, Odd, Even or
                    // Mark selects Space.
                    if (_dstSettings.Tables[clsDefinitions.TABLE_PORT].Rows[0][clsDefinitions.TABLE_COLUMN_PARITY].ToString() == Parity.None.ToString())
                    {
                        clsPortSettings.Parity = Parity.None;
                    }
                    else if (_dstSettings.Tables[clsDefinitions.TABLE_PORT].Rows[0][clsDefinitions.TABLE_COLUMN_PARITY].ToString() == Parity.Odd.ToString())
                    {
                        clsPortSettings.Parity = Parity.Odd;
                    }
                    else if (_dstSettings.Tables[clsDefinitions.TABLE_PORT].Rows[0][clsDefinitions.TABLE_COLUMN_PARITY].ToString() == Parity.Even.ToString())
                    {
                        clsPortSettings.Parity = Parity.Even;
                    }
                    else if (_dstSettings.Tables[clsDefinitions.TABLE_PORT].Rows[0][clsDefinitions.TABLE_COLUMN_PARITY].ToString() == Parity.Mark.ToString())
                    {
                        clsPortSettings.Parity = Parity.Mark;
                    }
                    else
                    {
                        clsPortSettings.Parity = Parity.Space;
                    }

                    // Reads the last user settings file name; an empty Name leaves
                    // LoadUserSettings() with nothing to load.
                    _strUserSettingsFile = _dstSettings.Tables[clsDefinitions.TABLE_USER_SETTINGS].Rows[0][clsDefinitions.TABLE_COLUMN_NAME].ToString();

                    // Now create the communications object and model(s)
                    HandleCommunicationsObject();
                    // Runs after HandleCommunicationsObject because each model constructor is
                    // handed _clsCom, which must already exist at that point.
                    CreateModels();
                }
                else
                {
                    // Reached only if the copy step left no file without throwing.
                    blnRet = clsDefinitions.SettingsStatus.NOT_FOUND;
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
                // Any exception thrown directly in this method ends here, for example a missing
                // table, a too-short path or a non-numeric value.
                blnRet = clsDefinitions.SettingsStatus.EXCEPTION;
            }

            return blnRet;
        }

        public clsSettings LoadUserSettings()
        {
            // Reloads the user settings file remembered in the settings store. Returns null when
            // no name is stored, when the file yields no CurrentSettings, or on any error.
            clsUserSettings   cls = null;
            clsSettings       clsSettings = null;

            try
            {
                // An empty name means no user file has been saved or loaded yet, so nothing is
                // read.
                if (_strUserSettingsFile != "")
                {
                    // Create the User Settings object            
                    cls = new clsUserSettings(ref _sfkState);

                    // Load the User Settings 
                    cls.LoadSettings(_strUserSettingsFile, this);

                    // Get the current settings and return them
                    if (cls.CurrentSettings != null)
                        clsSettings = cls.CurrentSettings;
                }
            }
            catch ( InvalidUserSettingsFileException ex )
            {
                // Clear the filename and update the settings file
                _strUserSettingsFile = String.Empty;
                // A file the loader rejects as invalid is forgotten in memory and in the settings
                // table, then written out, so the next start does not try it again. This error is
                // logged but not passed to HandleErrors.
                _dstSettings.Tables[clsDefinitions.TABLE_USER_SETTINGS].Rows[0][clsDefinitions.TABLE_COLUMN_NAME] = _strUserSettingsFile;
                SaveSettings();

                // Log the error
                clsEventLog.WriteError(ref _sfkState, ex);
            }
            catch (Exception ex)
            {
                // Log the error
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
            finally
            {
                // The loader is disposed on every path; what the method returns is the
                // CurrentSettings reference taken from it before disposal.
                if (cls != null)
                {
                    cls.Dispose();
                    cls = null;
                }
            }
            
            return clsSettings;
        }

        public clsSettings LoadUserSettings( string strFile )
        {
            // Loads a user-chosen file and, when it loads and has the .st3 extension, remembers it
            // in the settings store. Unlike the parameterless overload, an
            // InvalidUserSettingsFileException is thrown back to the caller instead of being
            // logged here.
            clsUserSettings   cls = null;
            clsSettings       clsSettings = null;

            try
            {
                // The field is set before loading because it is the name passed to
                // cls.LoadSettings.
                _strUserSettingsFile = strFile;

                // Create the User Settings object            
                cls = new clsUserSettings(ref _sfkState);

                // Load the User Settings 
                cls.LoadSettings(_strUserSettingsFile, this);

                // Get the current settings and return them
                if (cls.CurrentSettings != null)
                    clsSettings = cls.CurrentSettings;

                // Save the settings filename if it is valid
                if (cls.CurrentSettings != null && _strUserSettingsFile.ToLower().EndsWith(".st3") == true)
                {
                    // The extension test is case-insensitive, so Plant.ST3 and plant.st3 are both
                    // remembered and written to the settings file.
                    _dstSettings.Tables[clsDefinitions.TABLE_USER_SETTINGS].Rows[0][clsDefinitions.TABLE_COLUMN_NAME] = _strUserSettingsFile;
                    SaveSettings();
                }
                else
                {
                    // With another extension or no CurrentSettings, the in-memory name is cleared,
                    // so SaveUserSettings(cls) and the parameterless LoadUserSettings no longer
                    // use this file.
                    _strUserSettingsFile = String.Empty;
                }
            }
            catch (InvalidUserSettingsFileException ex)
            {               
                // Just repackage the exception and throw it back at you
                throw ex;
            }
            catch (Exception ex)
            {
                // Log the error
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
            finally
            {
                if (cls != null)
                {
                    cls.Dispose();
                    cls = null;
                }
            }
                       
            return clsSettings;
        }
        
        /// <summary>
        /// Same single-model dispatch as AquireCalibrationSettings, asking the current model for
        /// amp readings.
        /// </summary>
        public void ReadAmps()
        {
            try
            {
                foreach (clsBRARIMEXBase mdl in _aryModels)
                {
                    if (mdl.GetControlType() == _typCurrent)
                    {
                        switch (_typCurrent)
                        {
                            case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI:                                
                                (mdl as clsBRARIMEXSinglePhase).ReadAmps();
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI:                                
                                (mdl as clsBRARIMEXThreePhase).ReadAmps();
                                break;

                            case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2:                                
                                (mdl as clsBRARIMEXSinglePhase452).ReadAmps();
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2:                                
                                (mdl as clsBRARIMEXThreePhase452).ReadAmps();
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3:                                
                                (mdl as clsBRARIMEXThreePhaseType3).ReadAmps();
                                break;
                        }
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

        /// <summary>
        /// Same dispatch, reading the amp calibration from the current model only.
        /// </summary>
        public void ReadAmpCalibration()
        {
            try
            {
                foreach (clsBRARIMEXBase mdl in _aryModels)
                {
                    if (mdl.GetControlType() == _typCurrent)
                    {
                        switch (_typCurrent)
                        {
                            case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI:                                
                                (mdl as clsBRARIMEXSinglePhase).ReadAmpCalibration();
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI:                                
                                (mdl as clsBRARIMEXThreePhase).ReadAmpCalibration();
                                break;

                            case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2:                                
                                (mdl as clsBRARIMEXSinglePhase452).ReadAmpCalibration();
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2:                                
                                (mdl as clsBRARIMEXThreePhase452).ReadAmpCalibration();
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3:                                
                                (mdl as clsBRARIMEXThreePhaseType3).ReadAmpCalibration();
                                break;
                        }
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
        
        /// <summary>
        /// Removes the view from every model, mirroring AddObserver.
        /// </summary>
        public void RemovObserver(IView observer)
        {
            try
            {
                foreach (clsBRARIMEXBase mdl in _aryModels)
                {
                    mdl.RemoveObserver(observer);
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }
        
        /// <summary>
        /// Same dispatch, resetting the fault counter on the current model only.
        /// </summary>
        public void ResetFaultCounter()
        {
            try
            {
                foreach (clsBRARIMEXBase mdl in _aryModels)
                {
                    if (mdl.GetControlType() == _typCurrent)
                    {
                        switch (_typCurrent)
                        {
                            case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI:                                
                                (mdl as clsBRARIMEXSinglePhase).ResetFaultCounter();
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI:                                
                                (mdl as clsBRARIMEXThreePhase).ResetFaultCounter();
                                break;

                            case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2:                                
                                (mdl as clsBRARIMEXSinglePhase452).ResetFaultCounter();
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2:                                
                                (mdl as clsBRARIMEXThreePhase452).ResetFaultCounter();
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3:                                
                                (mdl as clsBRARIMEXThreePhaseType3).ResetFaultCounter();
                                break;
                        }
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

        /// <summary>
        /// Has no try/catch, so an exception from the model reaches the caller. Returns null when
        /// no model has the current type.
        /// </summary>
        public clsSettings RetrieveUserSetting()
        {
            clsSettings cls = null;
            
            foreach (clsBRARIMEXBase mdl in _aryModels)
            {
                if (mdl.GetControlType() == _typCurrent)
                {
                    cls = mdl.RetrieveUserSetting();
                    break;
                }
            }

            return cls;
        }

        public bool SaveCurve(clsBRARIMEXCurveBase curve)
        {
            // Numbers a new curve, saves its data file and registers it with the current model and
            // in the settings XML. For three-phase V2 and V3, a twin curve with the opposite
            // setting type is registered too. Returns true only when every step reached succeeded
            // and the last AddCurve call returned true.
            bool   blnRet = false;
            int    intMinorCurveNumber = 0;
            clsBRARIMEXCustomCurve clsCustomPhaseCurve = null;

            try
            {
                // Have to save the curve in all models
                foreach (clsBRARIMEXBase mdl in _aryModels)
                {
                    if (mdl.GetControlType() == _typCurrent)
                    {
                        // The number comes from the current-type model; if none matches, the curve
                        // keeps number 0.
                        intMinorCurveNumber = mdl.NewCurveNumber();
                    }
                }

                curve.Number = intMinorCurveNumber; 

                // Save the curve data file... NOTE: as this controls a write to disk, it is imporatnt that the unique id has ben created 
                // before it is called, as it used for the filename.
                if (curve.SaveCurveData() == true)
                {
                    // Registration runs only after the data file was written; a false from
                    // SaveCurveData leaves the method returning false.
                    foreach (clsBRARIMEXBase mdl in _aryModels)
                    {
                        if (mdl.GetControlType() == _typCurrent)
                        {
                            // For three-phase V2 and V3, the curve is registered under both
                            // setting types, once as given and once as a twin.
                            if (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2 || _typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3)
                            {
                                // The twin is constructed from curve and then given the opposite
                                // setting type.
                                clsCustomPhaseCurve = new clsBRARIMEXCustomCurve(curve);
                                if (curve.SettingType == clsControlSetting.SettingTypes.PHASE)
                                {
                                    // PHASE maps to GROUND; for example, a PHASE curve produces a
                                    // GROUND twin.
                                    clsCustomPhaseCurve.SettingType = clsControlSetting.SettingTypes.GROUND;
                                }
                                else
                                {
                                    // Any other setting type, GROUND and also ALL or NONE, gives a
                                    // PHASE twin.
                                    clsCustomPhaseCurve.SettingType = clsControlSetting.SettingTypes.PHASE;
                                }
                                
                                // Update the curve and break out of the loop upon failure
                                if (mdl.AddCurve(curve) == false || mdl.AddCurve(clsCustomPhaseCurve) == false || AddCurve(curve) == false)
                                {
                                    // The || chain stops at the first false, which skips the later
                                    // steps and leaves blnRet false. The steps run in order: model
                                    // add of the curve, model add of the twin, then the XML row
                                    // for the curve.
                                    break;
                                }

                                // The result comes from the twin's XML row, the last of the four
                                // steps.
                                blnRet = AddCurve(clsCustomPhaseCurve);
                            }
                            else
                            {
                                // Update the curve and break out of the loop upon failure
                                if (mdl.AddCurve(curve) == false)
                                {
                                    // Other types register only the curve itself, first in the
                                    // model and then in the settings XML.
                                    break;
                                }

                                // Update the xml file
                                blnRet = AddCurve(curve);
                            }

                            // Leaves after the first model of the current type.
                            break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
            
            return blnRet;
        }

        public void SaveSelectedCurves(ArrayList aryCurves)
        {
            // Applies the Selected flags of aryCurves to the current model and to the matching
            // curve rows in the settings XML, then writes the file.
            int             intMVIIndex = -1;
            int             intCVIndex = -1;
            DataRow[]       rows = null;


            try
            {
                // Update the data in the selected model
                foreach (clsBRARIMEXBase mdl in _aryModels)
                {
                    if (mdl.GetControlType() == _typCurrent)
                    {
                        // The model gets the whole list; the loop stops at the first model of the
                        // current type.
                        mdl.SetCurves(aryCurves);
                        break;
                    }
                }

                // Update the curves in the settings XML
                foreach (DataRow rowMVI in _dstSettings.Tables[clsDefinitions.TABLE_MVI].Rows)
                {
                    // Only the MVI of the current control type is updated
                    if (rowMVI[clsDefinitions.COLUMN_ID].ToString() != ((int)_typCurrent).ToString())
                    {
                        // MVI rows are keyed by the ID column as text, compared with the enum's
                        // integer value, so only rows of the current type are touched.
                        continue;
                    }

                    // Get the MVI Index
                    intMVIIndex = int.Parse(rowMVI[clsDefinitions.COLUMN_MVI_ID].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);

                    // Get the relation to Curves
                    rows = _dstSettings.Tables[clsDefinitions.TABLE_CURVES].Select(clsDefinitions.TABLE_COLUMN_MVI_ID + clsDefinitions.EQUAL + intMVIIndex.ToString());
                    // The first curves row for this MVI gives the ID that groups its curve rows.
                    if (rows.Length != 0)
                    {
                        // Get the Curve Index
                        intCVIndex = int.Parse(rows[0][clsDefinitions.TABLE_COLUMN_CURVES_ID].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);
                        rows = _dstSettings.Tables[clsDefinitions.TABLE_CURVE].Select(clsDefinitions.TABLE_COLUMN_CURVES_ID + clsDefinitions.EQUAL + intCVIndex.ToString());
                    }

                    // Every curve row is checked. A row is updated when its curves ID, exact name
                    // and case-insensitive curve type all match a curve in the list.
                    for (int i = 0; i < _dstSettings.Tables[clsDefinitions.TABLE_CURVE].Rows.Count; i++)
                    {
                        foreach (clsBRARIMEXCurveBase curve in aryCurves)
                        {
                            // Only rows in the current MVI's curve group are considered.
                            if (intCVIndex.ToString() == _dstSettings.Tables[clsDefinitions.TABLE_CURVE].Rows[i][clsDefinitions.TABLE_COLUMN_CURVES_ID].ToString())
                            {
                                if (curve.Name == _dstSettings.Tables[clsDefinitions.TABLE_CURVE].Rows[i][clsDefinitions.TABLE_COLUMN_NAME].ToString())
                                {
                                    // Curve type names compare case-insensitively, so a stored
                                    // fuse matches the FUSE enum name.
                                    if (curve.CurveType.ToString().ToLower() == _dstSettings.Tables[clsDefinitions.TABLE_CURVE].Rows[i][clsDefinitions.TABLE_COLUMN_CTYPE].ToString().ToLower())
                                    {
                                        // Selected is stored as lower-case true or false, the text
                                        // FillCurves later reads back with bool.Parse.
                                        _dstSettings.Tables[clsDefinitions.TABLE_CURVE].Rows[i][clsDefinitions.TABLE_COLUMN_SELECTED] = curve.Selected.ToString().ToLower();
                                        // The first matching curve decides the value for a row.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Save the settings.xml
                SaveSettings();
            }
            catch(Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }            
        }
        
        public bool SaveUserSettings(clsSettings cls, string strFile)
        {
            // Writes cls to strFile through clsUserSettings. Only when that succeeds is strFile
            // remembered in memory and in the settings table; the result then depends on whether
            // the settings file was written.
            bool            blnRet = false;            
            // Created outside the try, so it exists for the finally block that disposes it.
            clsUserSettings clsUserSettings = new clsUserSettings(ref _sfkState);

            try
            {
                clsUserSettings.CurrentSettings = cls;
                // The settings file is touched only after the user file itself was written.
                if (clsUserSettings.SaveSettings(strFile) == true)
                {
                    _strUserSettingsFile = strFile;
                    _dstSettings.Tables[clsDefinitions.TABLE_USER_SETTINGS].Rows[0][clsDefinitions.TABLE_COLUMN_NAME] = _strUserSettingsFile;
                    blnRet = SaveSettings();
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
            finally
            {
                if (clsUserSettings != null)
                {
                    clsUserSettings.Dispose();
                    clsUserSettings = null;
                }
            }

            return blnRet;
        }

        /// <summary>
        /// Overloaded for the USer Settings Data
        /// </summary>
        /// <param name="cls"></param>
        /// <returns></returns>
        public bool SaveUserSettings(clsSettings cls)
        {
            bool blnRet = false;

            try
            {
                // Saves to the remembered file name, which is empty when no user file is known.
                blnRet = SaveUserSettings(cls, _strUserSettingsFile);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
            
            return blnRet;
        }

        /// <summary>
        /// Same dispatch, writing one calibration byte for the given phase to the current model.
        /// </summary>
        public void SetAmpCalibration(clsBRARIMEXBase.CALIBRATIONS phase, Byte bytValue)
        {
            try
            {
                foreach (clsBRARIMEXBase mdl in _aryModels)
                {
                    if (mdl.GetControlType() == _typCurrent)
                    {
                        switch (_typCurrent)
                        {
                            case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI:                                
                                (mdl as clsBRARIMEXSinglePhase).WriteAmpCalibration(phase, bytValue);
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI:                                
                                (mdl as clsBRARIMEXThreePhase).WriteAmpCalibration(phase, bytValue);
                                break;

                            case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2:                                
                                (mdl as clsBRARIMEXSinglePhase452).WriteAmpCalibration(phase, bytValue);
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2:                                
                                (mdl as clsBRARIMEXThreePhase452).WriteAmpCalibration(phase, bytValue);
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3:                                
                                (mdl as clsBRARIMEXThreePhaseType3).WriteAmpCalibration(phase, bytValue);
                                break;
                        }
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
        
        /// <summary>
        /// Copies the internal control type held by model 0 to every model, model 0 included, so
        /// all models report the same value.
        /// </summary>
        public void SetInternalModel()
        {
            clsBRARIMEXBase.CONTROL_TYPES    controlType = clsBRARIMEXBase.CONTROL_TYPES.UNKNOWN;

            try
            {
                controlType = (_aryModels[0] as clsBRARIMEXBase).InternalControlType;
                foreach (clsBRARIMEXBase mdl in _aryModels)
                {
                    mdl.InternalControlType = controlType;
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Passes legacy values and a curve name to the current model only.
        /// </summary>
        public void SetLegacyValues(clsSettings cls, string strCurveName)
        {
            try
            {
                foreach (clsBRARIMEXBase mdl in _aryModels)
                {
                    if (mdl.GetControlType() == _typCurrent)
                    {
                        mdl.SetLegacyValues(cls, strCurveName);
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
        
        /// <summary>
        /// Switches the current model and saves it as the last viewed type, so the next
        /// LoadSettings starts with it. No check is made that a model of that type exists; if none
        /// does, forwarding methods then do nothing.
        /// </summary>
        public void SetModel(clsBRARIMEXBase.ControlTypes typ)
        {
            try
            {
                _typCurrent = typ;
                // Stored as the enum's integer, the form LoadSettings parses back with the
                // invariant culture.
                _dstSettings.Tables[clsDefinitions.TABLE_LAST_VIEWED].Rows[0][clsDefinitions.TABLE_COLUMN_VALUE] = (int)_typCurrent;
                SaveSettings();
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Adopts new port settings and mirrors them into the port table in the text forms
        /// LoadSettings parses. It then reopens the port, hands _clsCom to every model again and
        /// persists the file.
        /// </summary>
        public void SetPortSettings(clsPortSettings portSettings)
        {
            try
            {
                this.clsPortSettings = portSettings;
                // The port name is stored as given; GetValidPort checks it only on the next
                // LoadSettings.
                _dstSettings.Tables[clsDefinitions.TABLE_PORT].Rows[0][clsDefinitions.TABLE_COLUMN_NAME] = this.clsPortSettings.Port;
                _dstSettings.Tables[clsDefinitions.TABLE_PORT].Rows[0][clsDefinitions.TABLE_COLUMN_BAUDRATE] = this.clsPortSettings.BaudRate;
                _dstSettings.Tables[clsDefinitions.TABLE_PORT].Rows[0][clsDefinitions.TABLE_COLUMN_DATABITS] = this.clsPortSettings.DataBits;
                // Stop bits are saved as 1 for StopBits.One and as 2 for every other value, the
                // only two texts LoadSettings tells apart.
                if (this.clsPortSettings.StopBits == StopBits.One)
                {
                    _dstSettings.Tables[clsDefinitions.TABLE_PORT].Rows[0][clsDefinitions.TABLE_COLUMN_STOPBITS] = "1";
                }
                else
                {
                    _dstSettings.Tables[clsDefinitions.TABLE_PORT].Rows[0][clsDefinitions.TABLE_COLUMN_STOPBITS] = "2";
                }
                // Parity is saved as its enum name, for example Even, which LoadSettings matches
                // by name.
                _dstSettings.Tables[clsDefinitions.TABLE_PORT].Rows[0][clsDefinitions.TABLE_COLUMN_PARITY] = this.clsPortSettings.Parity.ToString();
                
                // Update the communications object and the model it is set in
                HandleCommunicationsObject();

                // Update the communications object
                for (int i = 0;i < _aryModels.Count;i++)
                {
                    (_aryModels[i] as clsBRARIMEXBase).SetCommunications(ref _clsCom);
                }

                // Save the settings to disk as well
                SaveSettings();
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }
        
        /// <summary>
        /// Applies the reverse fault flag to the current model only.
        /// </summary>
        public void SetReverseFault(bool blnEnabled)
        {
            try
            {
                foreach (clsBRARIMEXBase mdl in _aryModels)
                {
                    if (mdl.GetControlType() == _typCurrent)
                    {
                        mdl.SetReverseFault(blnEnabled);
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
                
        /// <summary>
        /// Stores the reference, and Dispose later disposes this object. Call it before
        /// LoadSettings, since communications, models and FillSettings' disabled default all
        /// receive _clsResources there.
        /// </summary>
        public void SetResources(ref clsResources cls)
        {
            try
            {
                this._clsResources = cls;                
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }        
        
        /// <summary>
        /// The MVI types have no password to write, so their case does nothing. The V2 types and
        /// THREE_PHASE_V3 write strPassword; SINGLE_PHASE_V3 has no case.
        /// </summary>
        public void SetUnitPassword(string strPassword)
        {
            try
            {
                foreach (clsBRARIMEXBase mdl in _aryModels)
                {
                    if (mdl.GetControlType() == _typCurrent)
                    {
                        switch (_typCurrent)
                        {
                            // No Password exist
                            case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI:
                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI:
                                break;

                            case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2:                                
                                (mdl as clsBRARIMEXSinglePhase452).WritePassword(strPassword);
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2:                                
                                (mdl as clsBRARIMEXThreePhase452).WritePassword(strPassword);
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3:                                
                                (mdl as clsBRARIMEXThreePhaseType3).WritePassword(strPassword);
                                break;
                        }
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

        /// <summary>
        /// Before LoadSettings, _clsCom is null and the call throws into the catch;
        /// StopCommunications checks for null instead.
        /// </summary>
        public void StartCommunications()
        {
            try
            {
                _clsCom.StartCommunications();
            }
            catch(Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        public void StopCommunications()
        {
            try
            {
                // Does nothing when no communications object exists, for example before
                // LoadSettings or after Dispose.
                if (_clsCom != null)
                {
                    _clsCom.StopCommunications();
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// No try/catch here, so exceptions from the model reach the caller; with no current-type
        /// model nothing happens.
        /// </summary>
        public void StoreUserSettings(clsSettings cls)
        {
            foreach (clsBRARIMEXBase mdl in _aryModels)
            {
                if (mdl.GetControlType() == _typCurrent)
                {
                    mdl.StoreUserSettings(cls);
                    break;
                }
            }
        }

        /// <summary>
        /// The object argument is cast to clsSettings in each case; any other type throws
        /// InvalidCastException, which the catch logs.
        /// </summary>
        public void UploadCalibrationSettings(object objStateInfo)
        {
            try
            {
                foreach (clsBRARIMEXBase mdl in _aryModels)
                {
                    if (mdl.GetControlType() == _typCurrent)
                    {
                        switch (_typCurrent)
                        {
                            case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI:                               
                                (mdl as clsBRARIMEXSinglePhase).WriteCalibrationSettings((clsSettings)objStateInfo);
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI:                                
                                (mdl as clsBRARIMEXThreePhase).WriteCalibrationSettings((clsSettings)objStateInfo);
                                break;

                            case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2:                                
                                (mdl as clsBRARIMEXSinglePhase452).WriteCalibrationSettings((clsSettings)objStateInfo);
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2:                                
                                (mdl as clsBRARIMEXThreePhase452).WriteCalibrationSettings((clsSettings)objStateInfo);
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3:                                
                                (mdl as clsBRARIMEXThreePhaseType3).WriteCalibrationSettings((clsSettings)objStateInfo);
                                break;
                        }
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

        public void UploadFirmware(clsFirmware cls)
        {
            try
            {
                clsBRARIMEXBase mdl = GetModel();
                // With no model for the current type, for example while the type is still NONE,
                // firmware goes through model 0.
                if (mdl == null)
                {
                    mdl = _aryModels[0] as clsBRARIMEXBase;
                }
                mdl.UploadFirmware(cls);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Asks model 0 whether typ is supported; false when no model exists or the call throws.
        /// </summary>
        public bool VerifyControlTypeSupport(clsBRARIMEXBase.CONTROL_TYPES typ)
        {
            bool blnRet = false;

            try
            {
                blnRet = (_aryModels[0] as clsBRARIMEXBase).VerifyControlTypeSupport(typ);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            return blnRet;
        }

        /// <summary>
        /// Same dispatch, reading fault data from the current model.
        /// </summary>
        public void ViewFaultData()
        {
            try
            {
                foreach (clsBRARIMEXBase mdl in _aryModels)
                {
                    if (mdl.GetControlType() == _typCurrent)
                    {
                        switch (_typCurrent)
                        {
                            case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI:                                
                                (mdl as clsBRARIMEXSinglePhase).ReadFaultData();
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI:                                
                                (mdl as clsBRARIMEXThreePhase).ReadFaultData();
                                break;

                            case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2:                                
                                (mdl as clsBRARIMEXSinglePhase452).ReadFaultData();
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2:                                
                                (mdl as clsBRARIMEXThreePhase452).ReadFaultData();
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3:                                
                                (mdl as clsBRARIMEXThreePhaseType3).ReadFaultData();
                                break;
                        }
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
        
        /// <summary>
        /// Same dispatch, asking the current model to read its firmware version.
        /// </summary>
        public void ViewFirmware()
        {
            try
            {
                foreach (clsBRARIMEXBase mdl in _aryModels)
                {
                    if (mdl.GetControlType() == _typCurrent)
                    {
                        switch (_typCurrent)
                        {
                            case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI:                             
                                (mdl as clsBRARIMEXSinglePhase).ReadFirmwareVersion();
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI:                                
                                (mdl as clsBRARIMEXThreePhase).ReadFirmwareVersion();
                                break;

                            case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2:                                
                                (mdl as clsBRARIMEXSinglePhase452).ReadFirmwareVersion();
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2:                                
                                (mdl as clsBRARIMEXThreePhase452).ReadFirmwareVersion();
                                break;

                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3:                                
                                (mdl as clsBRARIMEXThreePhaseType3).ReadFirmwareVersion();
                                break;
                        }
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

        #endregion

        #region Private Methods 

        /// <summary>
        /// Simplified meothod to input the curve information and return true or false
        /// </summary>
        /// <param name="curve"></param>
        /// <returns></returns>
        private bool AddCurve(clsBRARIMEXCurveBase curve)
        {
            // True when a matching custom curve row already exists or a new row was added; false
            // when an exception occurred.
            bool        blnWrite = false;
            int         intMVIIndex = -1;
            int         intCVIndex = -1;
            DataRow[] rows = null;
            DataRow     rowNew = null;
            bool        blnProcessed = false;

            try
            {
                // Get the MVI Index
                foreach (DataRow rowMVI in _dstSettings.Tables[clsDefinitions.TABLE_MVI].Rows)
                {
                    // Make sure we are using the correct MVI
                    if (rowMVI[clsDefinitions.COLUMN_ID].ToString() == ((int)_typCurrent).ToString())
                    {
                        // The MVI row must match both the current type and the curve's own
                        // ControlType. For example, a THREE_PHASE_V2 curve while the current type
                        // is THREE_PHASE_MVI finds no row.
                        if (rowMVI[clsDefinitions.COLUMN_ID].ToString() == ((int)(curve.ControlType)).ToString())
                        {
                            intMVIIndex = int.Parse(rowMVI[clsDefinitions.COLUMN_MVI_ID].ToString(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);

                            // Get the relation to Curves
                            rows = _dstSettings.Tables[clsDefinitions.TABLE_CURVES].Select(clsDefinitions.TABLE_COLUMN_MVI_ID + clsDefinitions.EQUAL + intMVIIndex.ToString());
                            if (rows.Length != 0)
                            {
                                // Get the Curve Index
                                intCVIndex = int.Parse(rows[0][clsDefinitions.TABLE_COLUMN_CURVES_ID].ToString(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);

                                // Make sure the unit and curve index are valid before proceeding
                                if (intMVIIndex >= 0 && intCVIndex >= 0)
                                {
                                    // The search stops at the first MVI row that yields valid MVI
                                    // and curves IDs. If none does, intCVIndex stays -1 and the
                                    // new row below is filed under curves ID -1.
                                    break;
                                }
                            }
                        }
                    }
                }
                
                // Look for the item in the table and see if it exists ... if it does then modify it... otherwise add it
                for (int i = 0; i < _dstSettings.Tables[clsDefinitions.TABLE_CURVE].Rows.Count; i++)
                {
                    // Only rows of this MVI's curve group are compared.
                    if ( _dstSettings.Tables[clsDefinitions.TABLE_CURVE].Rows[i][clsDefinitions.TABLE_COLUMN_CURVES_ID].ToString() == intCVIndex.ToString() )
                    {
                        // Handle Custom Curves
                        if (_dstSettings.Tables[clsDefinitions.TABLE_CURVE].Rows[i][clsDefinitions.TABLE_COLUMN_CTYPE].ToString().ToLower() == clsBRARIMEXCurveBase.CurveTypes.CUSTOM.ToString().ToLower() 
                            && _dstSettings.Tables[clsDefinitions.TABLE_CURVE].Rows[i][clsDefinitions.TABLE_COLUMN_NAME].ToString() == curve.Name
                            && _dstSettings.Tables[clsDefinitions.TABLE_CURVE].Rows[i][clsDefinitions.TABLE_COLUMN_FILENAME].ToString() == curve.Filename)
                        {
                            // A row counts as the same curve when it is custom and its name,
                            // filename and setting type match. Nothing is added then, and the
                            // existing row is left as it is.
                            if (_dstSettings.Tables[clsDefinitions.TABLE_CURVE].Rows[i][clsDefinitions.TABLE_COLUMN_CTYPE].ToString().ToLower() == clsBRARIMEXCurveBase.CurveTypes.CUSTOM.ToString().ToLower() 
                                && _dstSettings.Tables[clsDefinitions.TABLE_CURVE].Rows[i][clsDefinitions.TABLE_COLUMN_TYPE].ToString().ToLower() ==curve.SettingType.ToString().ToLower())
                            {
                                blnProcessed = true;
                                blnWrite = true;
                                break; 
                            }    
                        }
                    }
                }

                // Add the new curve
                if (blnProcessed == false)
                {
                    // New rows are stored as custom and selected, with lower-case setting type
                    // text. GetCurveType and GetSettingType parse these forms back
                    // case-insensitively, and FillCurves reads the flag with bool.Parse.
                    rowNew = _dstSettings.Tables[clsDefinitions.TABLE_CURVE].NewRow();
                    rowNew[clsDefinitions.TABLE_COLUMN_CURVES_ID] = intCVIndex;
                    rowNew[clsDefinitions.TABLE_COLUMN_CTYPE] = clsBRARIMEXCurveBase.CurveTypes.CUSTOM.ToString().ToLower();
                    rowNew[clsDefinitions.TABLE_COLUMN_NAME] = curve.Name;
                    rowNew[clsDefinitions.TABLE_COLUMN_NUMBER] = curve.Number;
                    rowNew[clsDefinitions.TABLE_COLUMN_SELECTED] = "true";
                    rowNew[clsDefinitions.TABLE_COLUMN_TYPE] = curve.SettingType.ToString().ToLower();
                    rowNew[clsDefinitions.TABLE_COLUMN_FILENAME] = curve.Filename;
                    rowNew[clsDefinitions.TABLE_COLUMN_DESCRIPTION] = curve.Description;
                    _dstSettings.Tables[clsDefinitions.TABLE_CURVE].Rows.Add(rowNew);
                    // The file is written at once for a new row. blnWrite does not depend on the
                    // SaveSettings result, so true means the row is in the DataSet.
                    SaveSettings();
                    blnWrite = true;
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            return blnWrite;
        }

        private DataTable BuildDataTable(DataRow[] rows)
        {
            // Copies the display and value columns of each source row into a new two-column table
            // named by COM_DSP_DATA. Columns added by name alone are string columns, so values
            // arrive as text. On any error, the partial table is disposed and null is returned.
            DataTable   tbl = null;
            DataRow     newRow = null;

            try
            {
                tbl = new DataTable(clsDefinitions.COM_DSP_DATA);
                tbl.Columns.Add(clsDefinitions.COL_DSPLY);
                tbl.Columns.Add(clsDefinitions.COL_VALUE);

                foreach (DataRow r in rows)
                {
                    newRow = tbl.NewRow();
                    newRow[clsDefinitions.COL_DSPLY] = r[clsDefinitions.TABLE_COLUMN_DISPLAY];
                    newRow[clsDefinitions.COL_VALUE] = r[clsDefinitions.TABLE_COLUMN_VALUE];
                    tbl.Rows.Add(newRow);
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
                if (tbl != null)
                {
                    tbl.Dispose();
                    tbl = null;
                }
            }

            return tbl;
        }
                
        private void CreateModels()
        {
            // Builds one model per MVI row, in table order, appending each to _aryModels. Control
            // settings come through the control settings, settings and setting tables, and curves
            // through the curves and curve tables. The model class is picked from the row's ID. A
            // row lacking either part throws; because the catch sits outside the loop, later rows
            // get no model while earlier models stay.
            int         intMVIIndex = -1;
            int         intCSIndex = -1;
            int         intStIndex = -1;
            int         intCVIndex = -1;
            DataRow[]   rows = null;
            DataRow[]   rowsSettings = null;
            DataRow[]   rowsCurves = null;
            DataRow[]   rowsCurve = null;
            ArrayList   aryCurves = null;
            string      strCurveType = String.Empty;
            string      strCurveNumber = String.Empty;
            clsControlSettings cls_sets = null;
            ArrayList aryControlSettings = null;

            try
            {
                // The order of these rows sets the list order, so the first row that produces a
                // model becomes model 0.
                foreach(DataRow rowMVI in _dstSettings.Tables[clsDefinitions.TABLE_MVI].Rows)
                {
                    // Model List
                    aryControlSettings = new ArrayList();

                    // Get the outer loop index
                    intMVIIndex = int.Parse(rowMVI[clsDefinitions.TABLE_COLUMN_MVI_ID].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);

                    // Get the relation to Control Settings
                    rows = _dstSettings.Tables[clsDefinitions.TABLE_CONTROL_SETTINGS].Select(clsDefinitions.TABLE_COLUMN_MVI_ID + clsDefinitions.EQUAL + intMVIIndex.ToString());
                    // Only the first control settings row of an MVI is used.
                    if (rows.Length != 0)
                    {
                        intCSIndex = int.Parse(rows[0][clsDefinitions.TABLE_COLUMN_CONTROL_SETTINGS_ID].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);
                        
                        // Get the relation to the settings
                        rowsSettings = _dstSettings.Tables[clsDefinitions.TABLE_SETTINGS].Select(clsDefinitions.TABLE_COLUMN_CONTROL_SETTINGS_ID + clsDefinitions.EQUAL + intCSIndex.ToString());
                        
                        if (rowsSettings.Length != 0)
                        {
                            // Each settings row becomes one clsControlSettings, carrying its curve
                            // type and number and filled from its setting rows.
                            foreach(DataRow rowSettings in rowsSettings)
                            {
                                // Get the inner loop index
                                intStIndex = int.Parse(rowSettings[clsDefinitions.TABLE_COLUMN_SETTINGS_ID].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);

                                // Get the Setting Data
                                strCurveType = rowSettings[clsDefinitions.TABLE_COLUMN_CURVE_TYPE].ToString();
                                strCurveNumber = rowSettings[clsDefinitions.TABLE_COLUMN_NUMBER].ToString();
                                // rows now holds the setting rows for this settings entry,
                                // replacing the control settings rows it held before.
                                rows = _dstSettings.Tables[clsDefinitions.TABLE_SETTING].Select(clsDefinitions.TABLE_COLUMN_SETTINGS_ID + clsDefinitions.EQUAL + intStIndex.ToString());

                                // Fill the Controlsetting Data
                                cls_sets = FillSettings(rows, strCurveType, strCurveNumber);
                                // FillSettings returns its object even when it threw partway, so a
                                // partly filled entry can be added here.
                                aryControlSettings.Add(cls_sets);                             
                            }
                        }
                    }

                    // Get the relation to Curves
                    rowsCurve = null;
                    // rowsCurve was reset just above, so an MVI without a curves relation does not
                    // reuse the previous MVI's curve rows.
                    rowsCurves = _dstSettings.Tables[clsDefinitions.TABLE_CURVES].Select(clsDefinitions.TABLE_COLUMN_MVI_ID + clsDefinitions.EQUAL + intMVIIndex.ToString());
                    if (rowsCurves.Length != 0)
                    {
                        // Again only the first curves row of the MVI is used to find its curve
                        // group.
                        intCVIndex = int.Parse(rowsCurves[0][clsDefinitions.TABLE_COLUMN_CURVES_ID].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);
                        rowsCurve = _dstSettings.Tables[clsDefinitions.TABLE_CURVE].Select(clsDefinitions.TABLE_COLUMN_CURVES_ID + clsDefinitions.EQUAL + intCVIndex.ToString());
                    }

                    // A model is created only when there is at least one control settings entry
                    // and at least one curve row.
                    if (aryControlSettings != null && aryControlSettings.Count > 0 && rowsCurve != null && rowsCurve.Length != 0)
                    {
                        // The MVI ID column is compared as text with the enum's integer value; a
                        // value matching none of the six types adds no model and raises no error.
                        if (rowMVI[clsDefinitions.COLUMN_ID].ToString() == ((int)clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI).ToString())
                        {
                            aryCurves = FillCurves(rowsCurve, clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI);
                            // Every model receives the same state, resources and communications
                            // references, which is why _clsCom must exist before CreateModels
                            // runs.
                            _aryModels.Add(new clsBRARIMEXSinglePhase(ref _sfkState, ref _clsResources, ref _clsCom, clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI, aryControlSettings, aryCurves));
                        }

                        else if (rowMVI[clsDefinitions.COLUMN_ID].ToString() == ((int)clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI).ToString())
                        {
                            aryCurves = FillCurves(rowsCurve, clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI);
                            _aryModels.Add(new clsBRARIMEXThreePhase(ref _sfkState, ref _clsResources, ref _clsCom, clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI, aryControlSettings, aryCurves));
                        }

                        else if (rowMVI[clsDefinitions.COLUMN_ID].ToString() == ((int)clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2).ToString())
                        {
                            aryCurves = FillCurves(rowsCurve, clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2);
                            _aryModels.Add(new clsBRARIMEXSinglePhase452(ref _sfkState, ref _clsResources, ref _clsCom, clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2, aryControlSettings, aryCurves));
                        }

                        else if (rowMVI[clsDefinitions.COLUMN_ID].ToString() == ((int)clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2).ToString())
                        {
                            aryCurves = FillCurves(rowsCurve, clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2);
                            _aryModels.Add(new clsBRARIMEXThreePhase452(ref _sfkState, ref _clsResources, ref _clsCom, clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2, aryControlSettings, aryCurves));
                        }

                        else if (rowMVI[clsDefinitions.COLUMN_ID].ToString() == ((int)clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V3).ToString())
                        {
                            aryCurves = FillCurves(rowsCurve, clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V3);
                            _aryModels.Add(new clsBRARIMEXSinglePhaseType3(ref _sfkState, ref _clsResources, ref _clsCom, clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V3, aryControlSettings, aryCurves));
                        }

                        else if (rowMVI[clsDefinitions.COLUMN_ID].ToString() == ((int)clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3).ToString())
                        {
                            aryCurves = FillCurves(rowsCurve, clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3);
                            _aryModels.Add(new clsBRARIMEXThreePhaseType3(ref _sfkState, ref _clsResources, ref _clsCom, clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3, aryControlSettings, aryCurves));
                        }

                    }
                    else
                    {
                        // Throwing here ends the whole loop, so later MVI rows are not processed.
                        throw new Exception(@"clsController - CreateModels: No control settings were found");
                    }
                }
            }
            catch(Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private clsBRARIMEXCurveBase.CurveTypes GetCurveType(string strType)
        {
            // Case-insensitive match against the enum names FUSE, RELAY and CUSTOM. Anything else,
            // for example disabled, gives NONE, which FillCurves rejects.
            clsBRARIMEXCurveBase.CurveTypes  typ = clsBRARIMEXCurveBase.CurveTypes.NONE;

            try
            {
                if (strType.ToLower() == clsBRARIMEXCurveBase.CurveTypes.FUSE.ToString().ToLower())
                {
                    typ = clsBRARIMEXCurveBase.CurveTypes.FUSE;
                }
                else if (strType.ToLower() == clsBRARIMEXCurveBase.CurveTypes.RELAY.ToString().ToLower()) 
                {
                    typ = clsBRARIMEXCurveBase.CurveTypes.RELAY;
                }
                else if (strType.ToLower() == clsBRARIMEXCurveBase.CurveTypes.CUSTOM.ToString().ToLower())
                {
                    typ = clsBRARIMEXCurveBase.CurveTypes.CUSTOM;
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            return typ;
        }
        private clsControlSetting.SettingTypes GetSettingType(string strType)
        {
            // Case-insensitive match against ALL, PHASE and GROUND; any other text gives NONE.
            clsControlSetting.SettingTypes typ = clsControlSetting.SettingTypes.NONE;

            try
            {
                if (strType.ToLower() == clsControlSetting.SettingTypes.ALL.ToString().ToLower())
                {
                    typ = clsControlSetting.SettingTypes.ALL;
                }
                else if (strType.ToLower() == clsControlSetting.SettingTypes.PHASE.ToString().ToLower()) 
                {
                    typ = clsControlSetting.SettingTypes.PHASE;
                }
                else if (strType.ToLower() == clsControlSetting.SettingTypes.GROUND.ToString().ToLower())
                {
                    typ = clsControlSetting.SettingTypes.GROUND;
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            return typ;
        }

        private string GetValidPort(string port)
        {
            // Returns the saved name only when SerialPort.GetPortNames lists it with identical
            // spelling and case, and COM1 otherwise, even if COM1 is absent. For instance, a saved
            // COM4 with COM1 and COM3 present gives COM1.
            string  strRet = "COM1";
            string[] ports = null;

            try
            {
                // Get valid com ports
                ports = SerialPort.GetPortNames();
                
                // Check to see if the current port is available
                if (ports.Length != 0)
                {
                    foreach (string p in ports)
                    {
                        if (p == port)
                        {
                            strRet = p;
                            break;
                        }
                    }
                 }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            return strRet;
        }
        
        /// <summary>
        /// Fills a Curve Class based on the data inputted
        /// </summary>
        /// <param name="rowCurves"></param>
        /// <param name="ctyp"></param>
        /// <returns></returns>
        private ArrayList FillCurves(DataRow[] rowCurves, clsBRARIMEXBase.ControlTypes ctyp)
        {
            // Curves are returned in row order; if a row fails, the list holds only the curves
            // built before it.
            ArrayList           ary = null;
            clsBRARIMEXFuseCurve     fuse = null;
            clsBRARIMEXRelayCurve    relay = null;
            clsBRARIMEXCustomCurve   custom = null;
            clsBRARIMEXCurveBase.CurveTypes curveType = clsBRARIMEXCurveBase.CurveTypes.NONE;
                        
            try
            {
                ary = new ArrayList();
                foreach (DataRow r in rowCurves)
                {
                    // GET the type
                    curveType = GetCurveType(r[clsDefinitions.TABLE_COLUMN_CTYPE].ToString());

                    // Fuse, relay and custom rows fill identical fields; only the curve class
                    // differs.
                    switch (curveType)
                    {
                        case clsBRARIMEXCurveBase.CurveTypes.FUSE:
                            fuse = new clsBRARIMEXFuseCurve(ref _sfkState);
                            fuse.CurveType = curveType;
                            fuse.ControlType = ctyp;
                            fuse.Name = r[clsDefinitions.TABLE_COLUMN_NAME].ToString();
                            fuse.Number = int.Parse(r[clsDefinitions.TABLE_COLUMN_NUMBER].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);
                            fuse.Description = r[clsDefinitions.TABLE_COLUMN_DESCRIPTION].ToString();
                            // bool.Parse accepts only true or false, in any case; a blank or other
                            // value throws and stops the loop.
                            fuse.Selected = bool.Parse(r[clsDefinitions.TABLE_COLUMN_SELECTED].ToString());
                            fuse.SettingType = GetSettingType(r[clsDefinitions.TABLE_COLUMN_TYPE].ToString());
                            fuse.Filename = r[clsDefinitions.TABLE_COLUMN_FILENAME].ToString();
                            ary.Add(fuse);
                            break;

                        case clsBRARIMEXCurveBase.CurveTypes.RELAY:
                            relay = new clsBRARIMEXRelayCurve(ref _sfkState);
                            relay.CurveType = curveType;
                            relay.ControlType = ctyp;
                            relay.Name = r[clsDefinitions.TABLE_COLUMN_NAME].ToString();
                            relay.Number = int.Parse(r[clsDefinitions.TABLE_COLUMN_NUMBER].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);
                            relay.Description = r[clsDefinitions.TABLE_COLUMN_DESCRIPTION].ToString();
                            relay.Selected = bool.Parse(r[clsDefinitions.TABLE_COLUMN_SELECTED].ToString());
                            relay.SettingType = GetSettingType(r[clsDefinitions.TABLE_COLUMN_TYPE].ToString());
                            relay.Filename = r[clsDefinitions.TABLE_COLUMN_FILENAME].ToString();
                            ary.Add(relay);
                            break;

                        case clsBRARIMEXCurveBase.CurveTypes.CUSTOM:
                            custom = new clsBRARIMEXCustomCurve(ref _sfkState);
                            custom.CurveType = curveType;
                            custom.ControlType = ctyp;
                            custom.Name = r[clsDefinitions.TABLE_COLUMN_NAME].ToString();
                            custom.Number = int.Parse(r[clsDefinitions.TABLE_COLUMN_NUMBER].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);
                            custom.Description = r[clsDefinitions.TABLE_COLUMN_DESCRIPTION].ToString();
                            custom.Selected = bool.Parse(r[clsDefinitions.TABLE_COLUMN_SELECTED].ToString());
                            custom.SettingType = GetSettingType(r[clsDefinitions.TABLE_COLUMN_TYPE].ToString());
                            custom.Filename = r[clsDefinitions.TABLE_COLUMN_FILENAME].ToString();
                            ary.Add(custom);
                            break;

                        default:
                            // A row whose type text is none of fuse, relay or custom ends the loop
                            // here.
                            throw new Exception(@"clsController - FillCurves: Invalid Curve Type");
                    }                    
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            return ary;
        }
        
        /// <summary>
        /// Fills a Control Setting Class based on the data inputted
        /// </summary>
        /// <param name="rowSettings"></param>
        /// <param name="strCurveType"></param>
        /// <param name="strCurveNumber"></param>
        /// <returns></returns>
        private clsControlSettings FillSettings(DataRow[] rowSettings, string strCurveType, string strCurveNumber)
        {            
            // Returned even when filling fails partway, so the caller gets an object in every
            // case. Fields for setting names absent from the rows keep their defaults.
            clsControlSettings cls = new clsControlSettings();     
            int intCurveNumber = -1;

            try
            {
                // The curve type text must match exactly, in lower case: fuse, relay, custom or
                // disabled; anything else gives NONE.
                if (strCurveType == MIN_TRIP_FUSE)
                {
                    cls.CurveType = clsBRARIMEXCurveBase.CurveTypes.FUSE;
                }
                else if (strCurveType == MIN_TRIP_RELAY)
                {
                    cls.CurveType = clsBRARIMEXCurveBase.CurveTypes.RELAY;
                }
                else if (strCurveType == MIN_TRIP_CUSTOM)
                {
                    cls.CurveType = clsBRARIMEXCurveBase.CurveTypes.CUSTOM;
                }
                else if ( strCurveType == "disabled" )
                {
                    cls.CurveType = clsBRARIMEXCurveBase.CurveTypes.DISABLED;
                }
                else
                {
                    cls.CurveType = clsBRARIMEXCurveBase.CurveTypes.NONE;
                }

                // CurveNumber is assigned only when the text parses; otherwise it keeps its
                // default.
                if (int.TryParse(strCurveNumber, NumberStyles.Number, CultureInfo.InvariantCulture, out intCurveNumber) == true)
                {
                    cls.CurveNumber = intCurveNumber;
                }

                foreach (DataRow r in rowSettings)
                {
                    // Each setting row is routed by its Name; a later row with the same name and
                    // type overwrites an earlier one.
                    switch (r[clsDefinitions.TABLE_COLUMN_NAME].ToString())
                    {
                        case clsDefinitions.BASE_MIN_TRIP:
                            // Type ALL or PHASE fills the main setting; every other type text,
                            // such as GROUND or an empty value, fills the matching GFI setting.
                            // The same split is used for every setting name below.
                            if (r[clsDefinitions.TABLE_COLUMN_TYPE].ToString().ToLower() == clsControlSetting.SettingTypes.ALL.ToString().ToLower() 
                                || r[clsDefinitions.TABLE_COLUMN_TYPE].ToString().ToLower() == clsControlSetting.SettingTypes.PHASE.ToString().ToLower())
                            {
                                cls.MinTrip.Name = r[clsDefinitions.TABLE_COLUMN_NAME].ToString();
                                cls.MinTrip.Minimum = r[clsDefinitions.TABLE_COLUMN_MIN].ToString();
                                cls.MinTrip.Maximum = r[clsDefinitions.TABLE_COLUMN_MAX].ToString();
                                cls.MinTrip.Default = r[clsDefinitions.TABLE_COLUMN_DEFAULT].ToString();
                                cls.MinTrip.Step = r[clsDefinitions.TABLE_COLUMN_STEP].ToString();
                                cls.MinTrip.Format = r[clsDefinitions.TABLE_COLUMN_FORMAT].ToString();
                                cls.MinTrip.ToolTip = r[clsDefinitions.TABLE_COLUMN_TOOLTIP].ToString();
                                cls.MinTrip.SettingType = GetSettingType(r[clsDefinitions.TABLE_COLUMN_TYPE].ToString());
                            }
                            else
                            {
                                cls.GFIMinTrip.Name = r[clsDefinitions.TABLE_COLUMN_NAME].ToString();
                                cls.GFIMinTrip.Minimum = r[clsDefinitions.TABLE_COLUMN_MIN].ToString();
                                cls.GFIMinTrip.Maximum = r[clsDefinitions.TABLE_COLUMN_MAX].ToString();
                                cls.GFIMinTrip.Default = r[clsDefinitions.TABLE_COLUMN_DEFAULT].ToString();
                                cls.GFIMinTrip.Step = r[clsDefinitions.TABLE_COLUMN_STEP].ToString();
                                cls.GFIMinTrip.Format = r[clsDefinitions.TABLE_COLUMN_FORMAT].ToString();
                                cls.GFIMinTrip.ToolTip = r[clsDefinitions.TABLE_COLUMN_TOOLTIP].ToString();
                                cls.GFIMinTrip.SettingType = GetSettingType(r[clsDefinitions.TABLE_COLUMN_TYPE].ToString());
                            }
                            break;

                        case clsDefinitions.BASE_ADDER:
                            if (r[clsDefinitions.TABLE_COLUMN_TYPE].ToString().ToLower() == clsControlSetting.SettingTypes.ALL.ToString().ToLower() 
                                || r[clsDefinitions.TABLE_COLUMN_TYPE].ToString().ToLower() == clsControlSetting.SettingTypes.PHASE.ToString().ToLower())
                            {
                                cls.Adder.Name = r[clsDefinitions.TABLE_COLUMN_NAME].ToString();
                                cls.Adder.Minimum = r[clsDefinitions.TABLE_COLUMN_MIN].ToString();
                                cls.Adder.Maximum = r[clsDefinitions.TABLE_COLUMN_MAX].ToString();
                                cls.Adder.Default = r[clsDefinitions.TABLE_COLUMN_DEFAULT].ToString();
                                cls.Adder.Step = r[clsDefinitions.TABLE_COLUMN_STEP].ToString();
                                cls.Adder.Format = r[clsDefinitions.TABLE_COLUMN_FORMAT].ToString();
                                cls.Adder.ToolTip = r[clsDefinitions.TABLE_COLUMN_TOOLTIP].ToString();
                                cls.Adder.SettingType = GetSettingType(r[clsDefinitions.TABLE_COLUMN_TYPE].ToString());
                            }
                            else
                            {
                                cls.GFIAdder.Name = r[clsDefinitions.TABLE_COLUMN_NAME].ToString();
                                cls.GFIAdder.Minimum = r[clsDefinitions.TABLE_COLUMN_MIN].ToString();
                                cls.GFIAdder.Maximum = r[clsDefinitions.TABLE_COLUMN_MAX].ToString();
                                cls.GFIAdder.Default = r[clsDefinitions.TABLE_COLUMN_DEFAULT].ToString();
                                cls.GFIAdder.Step = r[clsDefinitions.TABLE_COLUMN_STEP].ToString();
                                cls.GFIAdder.Format = r[clsDefinitions.TABLE_COLUMN_FORMAT].ToString();
                                cls.GFIAdder.ToolTip = r[clsDefinitions.TABLE_COLUMN_TOOLTIP].ToString();
                                cls.GFIAdder.SettingType = GetSettingType(r[clsDefinitions.TABLE_COLUMN_TYPE].ToString());
                            }
                            break;

                        case clsDefinitions.BASE_MULTIPLIER:
                            if (r[clsDefinitions.TABLE_COLUMN_TYPE].ToString().ToLower() == clsControlSetting.SettingTypes.ALL.ToString().ToLower() 
                                || r[clsDefinitions.TABLE_COLUMN_TYPE].ToString().ToLower() == clsControlSetting.SettingTypes.PHASE.ToString().ToLower())
                            {
                                cls.Multiplier.Name = r[clsDefinitions.TABLE_COLUMN_NAME].ToString();
                                cls.Multiplier.Minimum = r[clsDefinitions.TABLE_COLUMN_MIN].ToString();
                                cls.Multiplier.Maximum = r[clsDefinitions.TABLE_COLUMN_MAX].ToString();
                                cls.Multiplier.Default = r[clsDefinitions.TABLE_COLUMN_DEFAULT].ToString();
                                cls.Multiplier.Step = r[clsDefinitions.TABLE_COLUMN_STEP].ToString();
                                cls.Multiplier.Format = r[clsDefinitions.TABLE_COLUMN_FORMAT].ToString();
                                cls.Multiplier.ToolTip = r[clsDefinitions.TABLE_COLUMN_TOOLTIP].ToString();
                                cls.Multiplier.SettingType = GetSettingType(r[clsDefinitions.TABLE_COLUMN_TYPE].ToString());
                            }
                            else
                            {
                                cls.GFIMultiplier.Name = r[clsDefinitions.TABLE_COLUMN_NAME].ToString();
                                cls.GFIMultiplier.Minimum = r[clsDefinitions.TABLE_COLUMN_MIN].ToString();
                                cls.GFIMultiplier.Maximum = r[clsDefinitions.TABLE_COLUMN_MAX].ToString();
                                cls.GFIMultiplier.Default = r[clsDefinitions.TABLE_COLUMN_DEFAULT].ToString();
                                cls.GFIMultiplier.Step = r[clsDefinitions.TABLE_COLUMN_STEP].ToString();
                                cls.GFIMultiplier.Format = r[clsDefinitions.TABLE_COLUMN_FORMAT].ToString();
                                cls.GFIMultiplier.ToolTip = r[clsDefinitions.TABLE_COLUMN_TOOLTIP].ToString();
                                cls.GFIMultiplier.SettingType = GetSettingType(r[clsDefinitions.TABLE_COLUMN_TYPE].ToString());
                            }
                            break;

                        case clsDefinitions.BASE_MIN_RESPONSE_TIME:
                            if (r[clsDefinitions.TABLE_COLUMN_TYPE].ToString().ToLower() == clsControlSetting.SettingTypes.ALL.ToString().ToLower() 
                                || r[clsDefinitions.TABLE_COLUMN_TYPE].ToString().ToLower() == clsControlSetting.SettingTypes.PHASE.ToString().ToLower())
                            {
                                cls.MinResponseTime.Name = r[clsDefinitions.TABLE_COLUMN_NAME].ToString();
                                cls.MinResponseTime.Minimum = r[clsDefinitions.TABLE_COLUMN_MIN].ToString();
                                cls.MinResponseTime.Maximum = r[clsDefinitions.TABLE_COLUMN_MAX].ToString();
                                cls.MinResponseTime.Default = r[clsDefinitions.TABLE_COLUMN_DEFAULT].ToString();
                                cls.MinResponseTime.Step = r[clsDefinitions.TABLE_COLUMN_STEP].ToString();
                                cls.MinResponseTime.Format = r[clsDefinitions.TABLE_COLUMN_FORMAT].ToString();
                                cls.MinResponseTime.ToolTip = r[clsDefinitions.TABLE_COLUMN_TOOLTIP].ToString();
                                cls.MinResponseTime.SettingType = GetSettingType(r[clsDefinitions.TABLE_COLUMN_TYPE].ToString());
                            }
                            else
                            {
                                cls.GFIMinResponseTime.Name = r[clsDefinitions.TABLE_COLUMN_NAME].ToString();
                                cls.GFIMinResponseTime.Minimum = r[clsDefinitions.TABLE_COLUMN_MIN].ToString();
                                cls.GFIMinResponseTime.Maximum = r[clsDefinitions.TABLE_COLUMN_MAX].ToString();
                                cls.GFIMinResponseTime.Default = r[clsDefinitions.TABLE_COLUMN_DEFAULT].ToString();
                                cls.GFIMinResponseTime.Step = r[clsDefinitions.TABLE_COLUMN_STEP].ToString();
                                cls.GFIMinResponseTime.Format = r[clsDefinitions.TABLE_COLUMN_FORMAT].ToString();
                                cls.GFIMinResponseTime.ToolTip = r[clsDefinitions.TABLE_COLUMN_TOOLTIP].ToString();
                                cls.GFIMinResponseTime.SettingType = GetSettingType(r[clsDefinitions.TABLE_COLUMN_TYPE].ToString());
                            }
                            break;

                        case clsDefinitions.BASE_INRUSH_MIN_TRIP_MULT:
                            if (r[clsDefinitions.TABLE_COLUMN_TYPE].ToString().ToLower() == clsControlSetting.SettingTypes.ALL.ToString().ToLower() 
                                || r[clsDefinitions.TABLE_COLUMN_TYPE].ToString().ToLower() == clsControlSetting.SettingTypes.PHASE.ToString().ToLower())
                            {
                                cls.InrushMinTripMultiplier.Name = r[clsDefinitions.TABLE_COLUMN_NAME].ToString();
                                cls.InrushMinTripMultiplier.Minimum = r[clsDefinitions.TABLE_COLUMN_MIN].ToString();
                                cls.InrushMinTripMultiplier.Maximum = r[clsDefinitions.TABLE_COLUMN_MAX].ToString();
                                cls.InrushMinTripMultiplier.Default = r[clsDefinitions.TABLE_COLUMN_DEFAULT].ToString();
                                cls.InrushMinTripMultiplier.Step = r[clsDefinitions.TABLE_COLUMN_STEP].ToString();
                                cls.InrushMinTripMultiplier.Format = r[clsDefinitions.TABLE_COLUMN_FORMAT].ToString();
                                cls.InrushMinTripMultiplier.ToolTip = r[clsDefinitions.TABLE_COLUMN_TOOLTIP].ToString();
                                cls.InrushMinTripMultiplier.SettingType = GetSettingType(r[clsDefinitions.TABLE_COLUMN_TYPE].ToString());
                            }
                            else
                            {
                                cls.GFIInrushMinTripMultiplier.Name = r[clsDefinitions.TABLE_COLUMN_NAME].ToString();
                                cls.GFIInrushMinTripMultiplier.Minimum = r[clsDefinitions.TABLE_COLUMN_MIN].ToString();
                                cls.GFIInrushMinTripMultiplier.Maximum = r[clsDefinitions.TABLE_COLUMN_MAX].ToString();
                                cls.GFIInrushMinTripMultiplier.Default = r[clsDefinitions.TABLE_COLUMN_DEFAULT].ToString();
                                cls.GFIInrushMinTripMultiplier.Step = r[clsDefinitions.TABLE_COLUMN_STEP].ToString();
                                cls.GFIInrushMinTripMultiplier.Format = r[clsDefinitions.TABLE_COLUMN_FORMAT].ToString();
                                cls.GFIInrushMinTripMultiplier.ToolTip = r[clsDefinitions.TABLE_COLUMN_TOOLTIP].ToString();
                                cls.GFIInrushMinTripMultiplier.SettingType = GetSettingType(r[clsDefinitions.TABLE_COLUMN_TYPE].ToString());
                            }
                            break;

                        case clsDefinitions.BASE_INRUSH_ACTIVE_TIME:
                            if (r[clsDefinitions.TABLE_COLUMN_TYPE].ToString().ToLower() == clsControlSetting.SettingTypes.ALL.ToString().ToLower() 
                                || r[clsDefinitions.TABLE_COLUMN_TYPE].ToString().ToLower() == clsControlSetting.SettingTypes.PHASE.ToString().ToLower())
                            {
                                cls.InrushActiveTime.Name = r[clsDefinitions.TABLE_COLUMN_NAME].ToString();
                                cls.InrushActiveTime.Minimum = r[clsDefinitions.TABLE_COLUMN_MIN].ToString();
                                cls.InrushActiveTime.Maximum = r[clsDefinitions.TABLE_COLUMN_MAX].ToString();
                                cls.InrushActiveTime.Default = r[clsDefinitions.TABLE_COLUMN_DEFAULT].ToString();
                                cls.InrushActiveTime.Step = r[clsDefinitions.TABLE_COLUMN_STEP].ToString();
                                cls.InrushActiveTime.Format = r[clsDefinitions.TABLE_COLUMN_FORMAT].ToString();
                                cls.InrushActiveTime.ToolTip = r[clsDefinitions.TABLE_COLUMN_TOOLTIP].ToString();
                                cls.InrushActiveTime.SettingType = GetSettingType(r[clsDefinitions.TABLE_COLUMN_TYPE].ToString());
                            }
                            else
                            {
                                cls.GFIInrushActiveTime.Name = r[clsDefinitions.TABLE_COLUMN_NAME].ToString();
                                cls.GFIInrushActiveTime.Minimum = r[clsDefinitions.TABLE_COLUMN_MIN].ToString();
                                cls.GFIInrushActiveTime.Maximum = r[clsDefinitions.TABLE_COLUMN_MAX].ToString();
                                cls.GFIInrushActiveTime.Default = r[clsDefinitions.TABLE_COLUMN_DEFAULT].ToString();
                                cls.GFIInrushActiveTime.Step = r[clsDefinitions.TABLE_COLUMN_STEP].ToString();
                                cls.GFIInrushActiveTime.Format = r[clsDefinitions.TABLE_COLUMN_FORMAT].ToString();
                                cls.GFIInrushActiveTime.ToolTip = r[clsDefinitions.TABLE_COLUMN_TOOLTIP].ToString();
                                cls.GFIInrushActiveTime.SettingType = GetSettingType(r[clsDefinitions.TABLE_COLUMN_TYPE].ToString());
                            }
                            break;

                        case clsDefinitions.BASE_INSTANT_TRIP:
                            if (r[clsDefinitions.TABLE_COLUMN_TYPE].ToString().ToLower() == clsControlSetting.SettingTypes.ALL.ToString().ToLower() 
                                || r[clsDefinitions.TABLE_COLUMN_TYPE].ToString().ToLower() == clsControlSetting.SettingTypes.PHASE.ToString().ToLower())
                            {
                                cls.InstantTrip.Name = r[clsDefinitions.TABLE_COLUMN_NAME].ToString();
                                cls.InstantTrip.Minimum = r[clsDefinitions.TABLE_COLUMN_MIN].ToString();
                                cls.InstantTrip.Maximum = r[clsDefinitions.TABLE_COLUMN_MAX].ToString();
                                // A disabled default, in any case, is replaced by the localized
                                // Constant:Disabled text from _clsResources, so SetResources must
                                // have been called.
                                if (r[clsDefinitions.TABLE_COLUMN_DEFAULT].ToString().ToLower() == "disabled")
                                {
                                    cls.InstantTrip.Default = _clsResources.FindResourceString("Constant:Disabled");
                                }
                                cls.InstantTrip.Step = r[clsDefinitions.TABLE_COLUMN_STEP].ToString();
                                cls.InstantTrip.Format = r[clsDefinitions.TABLE_COLUMN_FORMAT].ToString();
                                cls.InstantTrip.ToolTip = r[clsDefinitions.TABLE_COLUMN_TOOLTIP].ToString();
                                cls.InstantTrip.SettingType = GetSettingType(r[clsDefinitions.TABLE_COLUMN_TYPE].ToString());
                            }
                            else
                            {
                                cls.GFIInstantTrip.Name = r[clsDefinitions.TABLE_COLUMN_NAME].ToString();
                                cls.GFIInstantTrip.Minimum = r[clsDefinitions.TABLE_COLUMN_MIN].ToString();
                                cls.GFIInstantTrip.Maximum = r[clsDefinitions.TABLE_COLUMN_MAX].ToString();
                                if (r[clsDefinitions.TABLE_COLUMN_DEFAULT].ToString().ToLower() == "disabled")
                                {
                                    cls.GFIInstantTrip.Default = _clsResources.FindResourceString("Constant:Disabled");
                                }
                                cls.GFIInstantTrip.Step = r[clsDefinitions.TABLE_COLUMN_STEP].ToString();
                                cls.GFIInstantTrip.Format = r[clsDefinitions.TABLE_COLUMN_FORMAT].ToString();
                                cls.GFIInstantTrip.ToolTip = r[clsDefinitions.TABLE_COLUMN_TOOLTIP].ToString();
                                cls.GFIInstantTrip.SettingType = GetSettingType(r[clsDefinitions.TABLE_COLUMN_TYPE].ToString());
                            }
                            break;

                        case clsDefinitions.BASE_OC_TIME_DELAY:
                            if (r[clsDefinitions.TABLE_COLUMN_TYPE].ToString().ToLower() == clsControlSetting.SettingTypes.ALL.ToString().ToLower() 
                                || r[clsDefinitions.TABLE_COLUMN_TYPE].ToString().ToLower() == clsControlSetting.SettingTypes.PHASE.ToString().ToLower())
                            {
                                cls.OCTimeDelay.Name = r[clsDefinitions.TABLE_COLUMN_NAME].ToString();
                                cls.OCTimeDelay.Minimum = r[clsDefinitions.TABLE_COLUMN_MIN].ToString();
                                cls.OCTimeDelay.Maximum = r[clsDefinitions.TABLE_COLUMN_MAX].ToString();
                                cls.OCTimeDelay.Default = r[clsDefinitions.TABLE_COLUMN_DEFAULT].ToString();
                                cls.OCTimeDelay.Step = r[clsDefinitions.TABLE_COLUMN_STEP].ToString();
                                cls.OCTimeDelay.Format = r[clsDefinitions.TABLE_COLUMN_FORMAT].ToString();
                                cls.OCTimeDelay.ToolTip = r[clsDefinitions.TABLE_COLUMN_TOOLTIP].ToString();
                                cls.OCTimeDelay.SettingType = GetSettingType(r[clsDefinitions.TABLE_COLUMN_TYPE].ToString());
                            }
                            else
                            {
                                // The ground counterpart of OC time delay is stored in
                                // GFITimeDelay.
                                cls.GFITimeDelay.Name = r[clsDefinitions.TABLE_COLUMN_NAME].ToString();
                                cls.GFITimeDelay.Minimum = r[clsDefinitions.TABLE_COLUMN_MIN].ToString();
                                cls.GFITimeDelay.Maximum = r[clsDefinitions.TABLE_COLUMN_MAX].ToString();
                                cls.GFITimeDelay.Default = r[clsDefinitions.TABLE_COLUMN_DEFAULT].ToString();
                                cls.GFITimeDelay.Step = r[clsDefinitions.TABLE_COLUMN_STEP].ToString();
                                cls.GFITimeDelay.Format = r[clsDefinitions.TABLE_COLUMN_FORMAT].ToString();
                                cls.GFITimeDelay.ToolTip = r[clsDefinitions.TABLE_COLUMN_TOOLTIP].ToString();
                                cls.GFITimeDelay.SettingType = GetSettingType(r[clsDefinitions.TABLE_COLUMN_TYPE].ToString());
                            }
                            break;

                        default:
                            // An unknown setting name stops processing of the remaining rows, and
                            // the object filled so far is returned.
                            throw new Exception(@"clsController - FillSettings: Invalid setting name '" + r[clsDefinitions.TABLE_COLUMN_NAME].ToString() + @"'");
                    }
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            return cls;
        }

        private void HandleCommunicationsObject()
        {
            // Opens the port with the current clsPortSettings. On first use it creates _clsCom;
            // later it stops the existing one and swaps in the new settings, keeping the same
            // instance that the models hold. StartCommunications runs on both paths.
            try
            {
                if (_clsCom == null)
                {
                    // Create the communications object  
                    _clsCom = new clsCommunications(ref _sfkState, ref _clsResources, clsPortSettings);
                }
                else
                {
                    // Close the prior port and update the settings
                    _clsCom.StopCommunications();
                    // The new settings are assigned only after the port has been stopped.
                    _clsCom.Settings = this.clsPortSettings;
                }

                // Open the port
                _clsCom.StartCommunications();
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        public bool SaveSettings()
        {
            // Writes the whole DataSet back to the file LoadSettings read; every persisted change
            // calls this. Returns false when writing fails, for example before LoadSettings when
            // _dstSettings is null.
            bool blnRet = false;

            try
            {
                _dstSettings.WriteXml(_strSettingsFile);
                blnRet = true;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            return blnRet;
        }

        #endregion
    }
}
