using ESetIII.Classes.BaseClasses;
using ESetIII.Classes.Exceptions;
using ESetIII.Classes.Helpers;
using ESetIII.Interfaces;
using System;
using System.Data;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using VelriZa.ErrorHandling;

namespace ESetIII.Classes
{
	/// <summary>
	/// Defines the user settings that are used to
	/// create a user settings file.
	/// </summary>
	public class clsUserSettings : IDisposable
	{
		#region [ Constants ]
		/// <summary>
		/// Custom xml header
		/// </summary>
		private const string XML_HEADER = "<?xml version='1.0' encoding='utf-8' ?>";
		#endregion


		#region [ Private Instance Variables ]

		/// <summary>
		/// Global varibales that defines the state of the program.
		/// </summary>
		private VelriZa.State.clsState _sfkState;

		/// <summary>
		/// Flag to for the object to be released.
		/// </summary>
		private bool _blnDisposed = false;

		/// <summary>
		/// The dataset that is used to store the user settings
		/// </summary>
		private DataSet _dstUserSettings;
		#endregion

		#region [ Public Instance Variables ]

		/// <summary>
		/// The current user settings
		/// </summary>
		public clsSettings CurrentSettings { get; set; }

		#endregion

		#region [ Private Enums ]

		/// <summary>
		/// Defines the legacy ESet settings file for backwards compatability.
		/// </summary>
		private enum LegacySettings
		{
			/// <summary>
			/// The member order is the segment index in a legacy file, so members must not be
			/// reordered, inserted or removed. Each segment is 8 hex characters, so GRND_MinTrip
			/// (17) starts at character 136. Members not read by LoadLegacySettings still hold
			/// their place.
			/// </summary>
			DownLoadCurve,
			CurveType,
			MinTrip,
			Adder,
			Multiplier,
			MinRsp,
			IR_MTM,
			IR_ActiveTime,
			GroundFaultPercent,
			GF_TimeDelay,
			OverCurrentTimeDelay,
			ActiveIndex,
			InstantTripOn,
			InstantTripValue,
			GroundFaultBlocked,
			GRND_DownLoadCurve,
			GRND_CurveType,
			GRND_MinTrip,
			GRND_Adder,
			GRND_Multiplier,
			GRND_MinRsp,
			GRND_IR_MTM,
			GRND_IR_ActiveTime,
			GRND_GroundFaultPercent,
			GRND_GF_TimeDelay,
			GRND_OverCurrentTimeDelay,
			GRND_ActiveIndex,
			GRND_InstantTripOn,
			GRND_InstantTripValue,
			GRND_GroundFaultBlocked,
		}
		#endregion

		#region [ Constructor ]

		/// <summary>
		/// Constructor for the clsUserSettings 
		/// </summary>
		public clsUserSettings(ref VelriZa.State.clsState sfkState)
		{
			try
			{
				this._sfkState = sfkState;
			}
			catch (Exception ex)
			{
				//write error to event log to record the generic message
				clsEventLog.WriteError(ref this._sfkState, ex, String.Empty);

				//handle all the exceptions that need to be handled
				clsErrorHandling.HandleErrors(ref this._sfkState, ex, "");
			}
		}

		#endregion

		#region [ Destructor ]

		/// <summary>
		/// Releases the object and allows the garbage collector to reclaim required memory
		/// </summary>
		public void Dispose()
		{
			// Dispose of unmanaged resources.  
			Dispose(true);

			// Suppress finalization.  
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the memory for the object.
		/// </summary>
		/// <param name="disposing">Flag to determine if object should release memory.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (!this._blnDisposed)
			{
				//Cleanup the dataset
				this._dstUserSettings?.Dispose();
				this._dstUserSettings = null;
				this._blnDisposed = true;
			}
		}
		#endregion

		#region [Private Methods]

		/// <summary>
		/// Determines the control type based on the XML string provided.
		/// </summary>
		/// <param name="strType">The XML string for control type.</param>
		/// <returns>ControlTypes enum of the control type.</returns>
		private clsBRARIMEXBase.ControlTypes DetermineControlType(string strType)
		{
			// Unrecognised text, including an empty string, leaves NONE. A null argument throws
			// inside the try and also returns NONE.
			clsBRARIMEXBase.ControlTypes selectedContollerType = clsBRARIMEXBase.ControlTypes.NONE;

			try
			{
				// Matching ignores case, so lowercase names written by SaveSettings and names
				// written in enum case both load.
				if (clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI.ToString().ToLower() == strType.ToLower())
				{
					selectedContollerType = clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI;
				}
				else if (clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI.ToString().ToLower() == strType.ToLower())
				{
					selectedContollerType = clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI;
				}
				else if (clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2.ToString().ToLower() == strType.ToLower())
				{
					selectedContollerType = clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2;
				}
				else if (clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2.ToString().ToLower() == strType.ToLower())
				{
					selectedContollerType = clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2;
				}
				else if (clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3.ToString().ToLower() == strType.ToLower())
				{
					// A saved V3 type loads as V2 when Type3Controls is off in the application
					// state.
					if (((clsApplicationSpecificState)this._sfkState.ApplicationSpecific).Type3Controls)
					{
						selectedContollerType = clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3;
					}
					else
					{
						selectedContollerType = clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2;
					}
				}
			}
			catch (Exception ex)
			{
				//write error to event log to record the generic message
				clsEventLog.WriteError(ref this._sfkState, ex, String.Empty);

				//handle all the exceptions that need to be handled
				clsErrorHandling.HandleErrors(ref this._sfkState, ex, "");
			}
			return selectedContollerType;
		}

		/// <summary>
		/// Determines the curve type based on the XML string provided.
		/// </summary>
		/// <param name="strType">The XML string for curve type.</param>
		/// <returns>CurveTypes enum of the curve type.</returns>
		private clsBRARIMEXCurveBase.CurveTypes DetermineCurveType(string strType)
		{
			// Unrecognised or null text yields NONE. Matching ignores case, since SaveSettings
			// writes the curve type in enum case.
			clsBRARIMEXCurveBase.CurveTypes curveType = clsBRARIMEXCurveBase.CurveTypes.NONE;

			try
			{
				if (clsBRARIMEXCurveBase.CurveTypes.FUSE.ToString().ToLower() == strType.ToLower())
				{
					curveType = clsBRARIMEXCurveBase.CurveTypes.FUSE;
				}
				else if (clsBRARIMEXCurveBase.CurveTypes.RELAY.ToString().ToLower() == strType.ToLower())
				{
					curveType = clsBRARIMEXCurveBase.CurveTypes.RELAY;
				}
				else if (clsBRARIMEXCurveBase.CurveTypes.CUSTOM.ToString().ToLower() == strType.ToLower())
				{
					curveType = clsBRARIMEXCurveBase.CurveTypes.CUSTOM;
				}
				else if (clsBRARIMEXCurveBase.CurveTypes.DISABLED.ToString().ToLower() == strType.ToLower())
				{
					curveType = clsBRARIMEXCurveBase.CurveTypes.DISABLED;
				}
			}
			catch (Exception ex)
			{
				//write error to event log to record the generic message
				clsEventLog.WriteError(ref this._sfkState, ex, String.Empty);

				//handle all the exceptions that need to be handled
				clsErrorHandling.HandleErrors(ref this._sfkState, ex, "");
			}
			return curveType;
		}

		/// <summary>
		/// Determines the setting type based on the XML string provided.
		/// </summary>
		/// <param name="strType">The XML string for setting type.</param>
		/// <returns>SettingTypes enum of the setting type.</returns>
		private clsControlSetting.SettingTypes DetermineSettingType(string strType)
		{
			// Unrecognised or null text yields NONE.
			clsControlSetting.SettingTypes SettingType = clsControlSetting.SettingTypes.NONE;

			try
			{
				if (clsControlSetting.SettingTypes.ALL.ToString().ToLower() == strType.ToLower())
				{
					SettingType = clsControlSetting.SettingTypes.ALL;
				}
				else if (clsControlSetting.SettingTypes.PHASE.ToString().ToLower() == strType.ToLower())
				{
					SettingType = clsControlSetting.SettingTypes.PHASE;
				}
				else if (clsControlSetting.SettingTypes.GROUND.ToString().ToLower() == strType.ToLower())
				{
					SettingType = clsControlSetting.SettingTypes.GROUND;
				}
			}
			catch (Exception ex)
			{
				//write error to event log to record the generic message
				clsEventLog.WriteError(ref this._sfkState, ex, String.Empty);

				//handle all the exceptions that need to be handled
				clsErrorHandling.HandleErrors(ref this._sfkState, ex, "");
			}
			return SettingType;
		}

		/// <summary>
		/// Loads the legacy ESet User Settings File
		/// </summary>
		/// <param name="binaryData">String binaryData of settings</param>
		/// <param name="controller">The currently connected controller</param>
		/// <returns>TRUE if file load is successful, FALSE otherwise.</returns>
		public bool LoadLegacySettings(string binaryData, IController controller)
		{
			bool result = false;
			string[] binarySegments = null;

			try
			{
				// Each 8-character hex segment holds one 4-byte field in the position given by
				// LegacySettings. A short string makes an index below throw, and the catch then
				// returns false.
				binarySegments = binaryData.SplitByLength(8).ToArray();

				CurrentSettings = new clsSettings();
				// Legacy files carry no controller type, so every legacy load is treated as
				// THREE_PHASE_V2.
				CurrentSettings.ControlType = clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2;
				// The two-character byte pairs are reversed because the file stores the low byte
				// first. For example, "0A000000" becomes "0000000A", which is 10.
				CurrentSettings.MinimumTrip = int.Parse(string.Concat(binarySegments[(int)LegacySettings.MinTrip].SplitByLength(2).Reverse().ToArray()), NumberStyles.HexNumber, CultureInfo.InvariantCulture).ToString();
				// Float fields reuse the raw 32 bits as an IEEE single. For example, "0000803F"
				// reverses to 3F800000, which is 1.0.
				CurrentSettings.Adder = BitConverter.ToSingle(BitConverter.GetBytes(uint.Parse(string.Concat(binarySegments[(int)LegacySettings.Adder].SplitByLength(2).Reverse().ToArray()), NumberStyles.HexNumber, CultureInfo.InvariantCulture)), 0).ToString();
				CurrentSettings.Multiplier = BitConverter.ToSingle(BitConverter.GetBytes(uint.Parse(string.Concat(binarySegments[(int)LegacySettings.Multiplier].SplitByLength(2).Reverse().ToArray()), NumberStyles.HexNumber, CultureInfo.InvariantCulture)), 0).ToString();
				CurrentSettings.MinimumResponseTime = BitConverter.ToSingle(BitConverter.GetBytes(uint.Parse(string.Concat(binarySegments[(int)LegacySettings.MinRsp].SplitByLength(2).Reverse().ToArray()), NumberStyles.HexNumber, CultureInfo.InvariantCulture)), 0).ToString();
				CurrentSettings.InrushMinimumTripMultiplier = BitConverter.ToSingle(BitConverter.GetBytes(uint.Parse(string.Concat(binarySegments[(int)LegacySettings.IR_MTM].SplitByLength(2).Reverse().ToArray()), NumberStyles.HexNumber, CultureInfo.InvariantCulture)), 0).ToString();
				CurrentSettings.InrushActiveTime = BitConverter.ToSingle(BitConverter.GetBytes(uint.Parse(string.Concat(binarySegments[(int)LegacySettings.IR_ActiveTime].SplitByLength(2).Reverse().ToArray()), NumberStyles.HexNumber, CultureInfo.InvariantCulture)), 0).ToString();
				CurrentSettings.InstantaneousTrip = BitConverter.ToSingle(BitConverter.GetBytes(uint.Parse(string.Concat(binarySegments[(int)LegacySettings.InstantTripValue].SplitByLength(2).Reverse().ToArray()), NumberStyles.HexNumber, CultureInfo.InvariantCulture)), 0).ToString();
				CurrentSettings.OCTimeDelay = BitConverter.ToSingle(BitConverter.GetBytes(uint.Parse(string.Concat(binarySegments[(int)LegacySettings.OverCurrentTimeDelay].SplitByLength(2).Reverse().ToArray()), NumberStyles.HexNumber, CultureInfo.InvariantCulture)), 0).ToString();

				CurrentSettings.CurveNumber = int.Parse(string.Concat(binarySegments[(int)LegacySettings.ActiveIndex].SplitByLength(2).Reverse().ToArray()), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
				// The stored curve type is one less than the matching CurveTypes value, hence the
				// +1. Stored 0 becomes CurveTypes value 1.
				CurrentSettings.CurveType = (clsBRARIMEXCurveBase.CurveTypes)int.Parse(string.Concat(binarySegments[(int)LegacySettings.CurveType].SplitByLength(2).Reverse().ToArray()), NumberStyles.HexNumber, CultureInfo.InvariantCulture) + 1;
				var curvesPhase = controller.GetCurves(clsControlSetting.SettingTypes.PHASE);
				// The name comes from the connected controller's phase curves. If no curve matches
				// both type and number, CurveName is left unset.
				foreach (clsBRARIMEXCurveBase curve in curvesPhase)
				{
					if (curve.CurveType == CurrentSettings.CurveType && curve.Number == CurrentSettings.CurveNumber)
					{
						CurrentSettings.CurveName = curve.Name;
						break;
					}
				}

				// The ground fields use the same little-endian layout as the phase fields above.
				CurrentSettings.GFIMinimumTrip = int.Parse(string.Concat(binarySegments[(int)LegacySettings.GRND_MinTrip].SplitByLength(2).Reverse().ToArray()), NumberStyles.HexNumber, CultureInfo.InvariantCulture).ToString();
				CurrentSettings.GFIAdder = BitConverter.ToSingle(BitConverter.GetBytes(uint.Parse(string.Concat(binarySegments[(int)LegacySettings.GRND_Adder].SplitByLength(2).Reverse().ToArray()), NumberStyles.HexNumber, CultureInfo.InvariantCulture)), 0).ToString();
				CurrentSettings.GFIMultiplier = BitConverter.ToSingle(BitConverter.GetBytes(uint.Parse(string.Concat(binarySegments[(int)LegacySettings.GRND_Multiplier].SplitByLength(2).Reverse().ToArray()), NumberStyles.HexNumber, CultureInfo.InvariantCulture)), 0).ToString();
				CurrentSettings.GFIMinimumResponseTime = BitConverter.ToSingle(BitConverter.GetBytes(uint.Parse(string.Concat(binarySegments[(int)LegacySettings.GRND_MinRsp].SplitByLength(2).Reverse().ToArray()), NumberStyles.HexNumber, CultureInfo.InvariantCulture)), 0).ToString();
				CurrentSettings.GFIInrushMinimumTripMultiplier = BitConverter.ToSingle(BitConverter.GetBytes(uint.Parse(string.Concat(binarySegments[(int)LegacySettings.GRND_IR_MTM].SplitByLength(2).Reverse().ToArray()), NumberStyles.HexNumber, CultureInfo.InvariantCulture)), 0).ToString();
				CurrentSettings.GFIInrushActiveTime = BitConverter.ToSingle(BitConverter.GetBytes(uint.Parse(string.Concat(binarySegments[(int)LegacySettings.GRND_IR_ActiveTime].SplitByLength(2).Reverse().ToArray()), NumberStyles.HexNumber, CultureInfo.InvariantCulture)), 0).ToString();
				CurrentSettings.GFIInstantaneousTrip = BitConverter.ToSingle(BitConverter.GetBytes(uint.Parse(string.Concat(binarySegments[(int)LegacySettings.GRND_InstantTripValue].SplitByLength(2).Reverse().ToArray()), NumberStyles.HexNumber, CultureInfo.InvariantCulture)), 0).ToString();
				CurrentSettings.GFITimeDelay = BitConverter.ToSingle(BitConverter.GetBytes(uint.Parse(string.Concat(binarySegments[(int)LegacySettings.GRND_OverCurrentTimeDelay].SplitByLength(2).Reverse().ToArray()), NumberStyles.HexNumber, CultureInfo.InvariantCulture)), 0).ToString();

				CurrentSettings.GFICurveNumber = int.Parse(string.Concat(binarySegments[(int)LegacySettings.GRND_ActiveIndex].SplitByLength(2).Reverse().ToArray()), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
				CurrentSettings.GFICurveType = (clsBRARIMEXCurveBase.CurveTypes)int.Parse(string.Concat(binarySegments[(int)LegacySettings.GRND_CurveType].SplitByLength(2).Reverse().ToArray()), NumberStyles.HexNumber, CultureInfo.InvariantCulture) + 1;
				var curvesGround = controller.GetCurves(clsControlSetting.SettingTypes.GROUND);
				// As with phase, an unmatched ground curve leaves GFICurveName unset.
				foreach (clsBRARIMEXCurveBase curve in curvesGround)
				{
					if (curve.CurveType == CurrentSettings.GFICurveType && curve.Number == CurrentSettings.GFICurveNumber)
					{
						CurrentSettings.GFICurveName = curve.Name;
						break;
					}
				}
				// Only the first byte pair is read, which is the low byte. Any non-zero value
				// there means true.
				CurrentSettings.UploadGroundCurve = Convert.ToBoolean(int.Parse(binarySegments[(int)LegacySettings.GRND_DownLoadCurve].Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture));

				// True is set only after every field above parsed without throwing.
				result = true;
			}
			catch (Exception ex)
			{
				//write error to event log to record the generic message
				clsEventLog.WriteError(ref this._sfkState, ex, String.Empty);

				//handle all the exceptions that need to be handled
				clsErrorHandling.HandleErrors(ref this._sfkState, ex, "");
			}

			return result;
		}

		/// <summary>
		/// Loads the current ESet User Settings File
		/// </summary>
		/// <param name="strFilename">The filename of the file to load.</param>
		/// <param name="controller">The currently connected controller</param>
		/// <returns>TRUE if file load is successful, FALSE otherwise.</returns>
		public bool LoadSettings(string strFilename, IController controller)
		{
			FileInfo fileInfo;
			bool result = false;

			try
			{
				fileInfo = new FileInfo(strFilename);

				// A missing file returns false without throwing.
				if (fileInfo.Exists)
				{
					try
					{
						// DTD processing is prohibited and no resolver is set, so the reader
						// fetches no external entities while parsing.
						this._dstUserSettings = new DataSet("UserSettings");
						//Read file 
						using (XmlReader reader = XmlReader.Create(strFilename, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
						{
							this._dstUserSettings.ReadXml(reader);
						}

						//Load values 
						this.CurrentSettings = new clsSettings();
						// Every field is read from the first row of the user_settings table. A
						// missing table, row or column throws, and the load then falls back to the
						// legacy format below.
						this.CurrentSettings.ControlType = this.DetermineControlType(_dstUserSettings.Tables["user_settings"].Rows[0]["control_type"].ToString());
						this.CurrentSettings.MinimumTrip = _dstUserSettings.Tables["user_settings"].Rows[0]["minimum_trip"].ToString();
						this.CurrentSettings.Adder = _dstUserSettings.Tables["user_settings"].Rows[0]["adder"].ToString();
						this.CurrentSettings.Multiplier = _dstUserSettings.Tables["user_settings"].Rows[0]["multiplier"].ToString();
						this.CurrentSettings.MinimumResponseTime = _dstUserSettings.Tables["user_settings"].Rows[0]["minimum_response_time"].ToString();
						this.CurrentSettings.InrushMinimumTripMultiplier = _dstUserSettings.Tables["user_settings"].Rows[0]["inrush_minimum_trip_multiplier"].ToString();
						this.CurrentSettings.InrushActiveTime = _dstUserSettings.Tables["user_settings"].Rows[0]["inrush_active_time"].ToString();
						this.CurrentSettings.InstantaneousTrip = _dstUserSettings.Tables["user_settings"].Rows[0]["instantaneous_trip"].ToString();
						this.CurrentSettings.OCTimeDelay = _dstUserSettings.Tables["user_settings"].Rows[0]["oc_time_delay"].ToString();
						this.CurrentSettings.CurveName = _dstUserSettings.Tables["user_settings"].Rows[0]["curve_name"].ToString();
						// Curve numbers are parsed with the invariant culture, matching the plain
						// integer text that SaveSettings writes.
						this.CurrentSettings.CurveNumber = int.Parse(_dstUserSettings.Tables["user_settings"].Rows[0]["curve_number"].ToString(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
						this.CurrentSettings.CurveType = this.DetermineCurveType(_dstUserSettings.Tables["user_settings"].Rows[0]["curve_type"].ToString());
						this.CurrentSettings.GFIMinimumTrip = _dstUserSettings.Tables["user_settings"].Rows[0]["gfi_min_trip"].ToString();
						this.CurrentSettings.GFIAdder = _dstUserSettings.Tables["user_settings"].Rows[0]["gfi_adder"].ToString();
						this.CurrentSettings.GFIMultiplier = _dstUserSettings.Tables["user_settings"].Rows[0]["gfi_multiplier"].ToString();
						this.CurrentSettings.GFIMinimumResponseTime = _dstUserSettings.Tables["user_settings"].Rows[0]["gfi_minimum_response_time"].ToString();
						this.CurrentSettings.GFIInrushMinimumTripMultiplier = _dstUserSettings.Tables["user_settings"].Rows[0]["gfi_inrush_minimum_trip_multiplier"].ToString();
						this.CurrentSettings.GFIInrushActiveTime = _dstUserSettings.Tables["user_settings"].Rows[0]["gfi_inrush_active_time"].ToString();
						this.CurrentSettings.GFIInstantaneousTrip = _dstUserSettings.Tables["user_settings"].Rows[0]["gfi_instantaneous_trip"].ToString();
						this.CurrentSettings.GFITimeDelay = _dstUserSettings.Tables["user_settings"].Rows[0]["gfi_time_delay"].ToString();
						this.CurrentSettings.GFICurveName = _dstUserSettings.Tables["user_settings"].Rows[0]["gfi_curve_name"].ToString();
						this.CurrentSettings.GFICurveNumber = int.Parse(_dstUserSettings.Tables["user_settings"].Rows[0]["gfi_curve_number"].ToString(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
						this.CurrentSettings.GFICurveType = this.DetermineCurveType(_dstUserSettings.Tables["user_settings"].Rows[0]["gfi_curve_type"].ToString());
						// bool.Parse accepts the "True"/"False" text that SaveSettings writes.
						this.CurrentSettings.UploadGroundCurve = bool.Parse(_dstUserSettings.Tables["user_settings"].Rows[0]["upload_ground_curve"].ToString());
						result = true;
					}
					catch
					{
						// This fallback runs for any failure in the XML path, including an XML
						// file with a bad field value.
						bool isEsetFile = false;
						//try open as legacy
						foreach (string line in System.IO.File.ReadLines(fileInfo.FullName))
						{
							// Only this marker line proves the file is a legacy settings file.
							// Every other line is treated as encoded data.
							if (line.Contains("[CURVES_SETTINGS]"))
							{
								isEsetFile = true;
							}
							else
							{
								try
								{
									// The data follows the first '='. If a line has no '=',
									// IndexOf returns -1, so the whole line is used.
									// LoadLegacySettings handles its own errors, so the result
									// reflects the last data line processed.
									result = this.LoadLegacySettings(line.Substring(line.IndexOf("=")+1), controller);
								}
								catch { isEsetFile = false; }
							}
						}
						// A file without the marker is rejected even if a data line happened to
						// decode.
						if (!isEsetFile)
						{
							throw new InvalidUserSettingsFileException("Settings file " + Path.GetFileName(strFilename) + " is not a valid ESet settings file.");
						}
					}
				}
			}
			catch (InvalidUserSettingsFileException ex)
			{
				// This exception type is passed to the caller instead of being logged, so the
				// caller can report an invalid file.
				throw ex;
			}
			catch (Exception ex)
			{
				//write error to event log to record the generic message
				clsEventLog.WriteError(ref this._sfkState, ex, String.Empty);

				//handle all the exceptions that need to be handled
				clsErrorHandling.HandleErrors(ref this._sfkState, ex, "");
			}

			//return value
			return result;
		}
		
		/// <summary>
		/// Saves the ESet User Settings File to XML
		/// </summary>
		/// <param name="strFilename">The filename of the file to save.</param>
		/// <returns>TRUE if file save is successful, FALSE otherwise.</returns>
		public bool SaveSettings(string strFilename)
		{
			bool result = false;
			// Element names written here must match the column names read by LoadSettings, or
			// saved files will not load back.
			StringBuilder builder = new StringBuilder();

			try
			{
				builder.Append(XML_HEADER + "<user_settings>");
				// Control type is written in lowercase. DetermineControlType ignores case, so it
				// still loads.
				builder.Append("<control_type>" + this.CurrentSettings.ControlType.ToString().ToLower() + "</control_type>");
				builder.Append("<minimum_trip>" + this.CurrentSettings.MinimumTrip.ToString() + "</minimum_trip>");
				builder.Append("<adder>" + this.CurrentSettings.Adder.ToString() + "</adder>");
				builder.Append("<multiplier>" + this.CurrentSettings.Multiplier.ToString() + "</multiplier>");
				builder.Append("<minimum_response_time>" + this.CurrentSettings.MinimumResponseTime.ToString() + "</minimum_response_time>");
				builder.Append("<inrush_minimum_trip_multiplier>" + this.CurrentSettings.InrushMinimumTripMultiplier.ToString() + "</inrush_minimum_trip_multiplier>");
				builder.Append("<inrush_active_time>" + this.CurrentSettings.InrushActiveTime.ToString() + "</inrush_active_time>");
				builder.Append("<instantaneous_trip>" + this.CurrentSettings.InstantaneousTrip.ToString() + "</instantaneous_trip>");
				builder.Append("<oc_time_delay>" + this.CurrentSettings.OCTimeDelay.ToString() + "</oc_time_delay>");
				// A null value among these fields throws, and the save then returns false. Only
				// CurveName and GFICurveName are guarded against null.
				builder.Append("<curve_name>" + (this.CurrentSettings.CurveName == null ? "" : this.CurrentSettings.CurveName.ToString()) + "</curve_name>");
				builder.Append("<curve_number>" + this.CurrentSettings.CurveNumber.ToString() + "</curve_number>");
				builder.Append("<curve_type>" + this.CurrentSettings.CurveType.ToString() + "</curve_type>");
				builder.Append("<gfi_min_trip>" + this.CurrentSettings.GFIMinimumTrip.ToString() + "</gfi_min_trip>");
				builder.Append("<gfi_adder>" + this.CurrentSettings.GFIAdder.ToString() + "</gfi_adder>");
				builder.Append("<gfi_multiplier>" + this.CurrentSettings.GFIMultiplier.ToString() + "</gfi_multiplier>");
				builder.Append("<gfi_minimum_response_time>" + this.CurrentSettings.GFIMinimumResponseTime.ToString() + "</gfi_minimum_response_time>");
				builder.Append("<gfi_inrush_minimum_trip_multiplier>" + this.CurrentSettings.GFIInrushMinimumTripMultiplier.ToString() + "</gfi_inrush_minimum_trip_multiplier>");
				builder.Append("<gfi_inrush_active_time>" + this.CurrentSettings.GFIInrushActiveTime.ToString() + "</gfi_inrush_active_time>");
				builder.Append("<gfi_instantaneous_trip>" + this.CurrentSettings.GFIInstantaneousTrip.ToString() + "</gfi_instantaneous_trip>");
				builder.Append("<gfi_time_delay>" + this.CurrentSettings.GFITimeDelay.ToString() + "</gfi_time_delay>");
				// A null ground curve name, which a legacy load leaves when no curve matched, is
				// written as an empty element.
				builder.Append("<gfi_curve_name>" + (this.CurrentSettings.GFICurveName == null ? "" : this.CurrentSettings.GFICurveName.ToString()) + "</gfi_curve_name>");
				builder.Append("<gfi_curve_number>" + this.CurrentSettings.GFICurveNumber.ToString() + "</gfi_curve_number>");
				builder.Append("<gfi_curve_type>" + this.CurrentSettings.GFICurveType.ToString() + "</gfi_curve_type>");
				builder.Append("<upload_ground_curve>" + this.CurrentSettings.UploadGroundCurve.ToString() + "</upload_ground_curve>");
				builder.Append("</user_settings>");

				// File.WriteAllText writes UTF-8, which agrees with the encoding in XML_HEADER,
				// and it overwrites any existing file.
				File.WriteAllText(strFilename, builder.ToString());
				result = true;
			}
			catch (Exception ex)
			{
				//write error to event log to record the generic message
				clsEventLog.WriteError(ref this._sfkState, ex, String.Empty);

				//handle all the exceptions that need to be handled
				clsErrorHandling.HandleErrors(ref this._sfkState, ex, "");
			}

			// False means the error was already logged and handled above.
			return result;
		}
		#endregion
	}
}
