/*
 * Turns a trip curve, given as lists of clsCurvePoint percent and time pairs, into dense point
 * lists for plotting, interpolating between known points on log-log axes. GetGrapherPoints walks
 * percent upward from STARTING_PERCENT and snaps onto the curve's own breakpoints. For each
 * percent it asks ForecastLogLog for the time, then scales and clamps that time.
 * ComputeGroundCurve goes the other way, asking ForecastLogLogX which percent gives each supplied
 * time. Both helpers report the segment they used through clsComputedData, whose SVline flag marks
 * a vertical step. The only shared state is the clsState reference, which each method hands to the
 * logging and error-handling calls when it catches an exception; the method then returns whatever
 * it had built.
 */
using System;
using System.Collections;

using VelriZa.State;
using VelriZa.ErrorHandling;

using ESetIII.Classes.BaseClasses;

namespace ESetIII.Classes
{
    /// <summary>
    /// An instance keeps only the state used for error reporting, so one grapher can serve any
    /// number of calls until it is disposed.
    /// </summary>
    public class clsGrapher : IDisposable
    {
        /// <summary>
        /// Upper bound on a percent returned by ForecastLogLogX, used both to stop its upward
        /// correction loop and as a final cap.
        /// </summary>
        const int MAX_PERCENT = 10000;
        /// <summary>
        /// In GetGrapherPoints with the new model, once a scaled time exceeds this value the
        /// percent step switches to a third of the gap between input breakpoints.
        /// </summary>
        const double NORMAL_RES = 10;

        /// <summary>
        /// Offset added to overcurrent times in ComputeGroundCurve and taken off every output time
        /// in GetGrapherPoints when the default curve is used.
        /// </summary>
        const double USER_CURVE_ADDER = 0.049;

        /// <summary>
        /// Percent at which every GetGrapherPoints output begins, and the base from which the
        /// uniform step is measured.
        /// </summary>
        const int STARTING_PERCENT = 100;
        /// <summary>
        /// Upper clamp on output times when blnNewModel is false.
        /// </summary>
        const Double MAX_USER_RSP_TIME = 65.585;
        const Double MAX_452_CONTROL_RSP_TIME = 1000; //max control response time from 452 model
        /// <summary>
        /// Upper clamp on output times when blnNewModel is true; after the default-curve shift of
        /// USER_CURVE_ADDER a clamped time ends at exactly 1000.
        /// </summary>
        const Double MAX_452_USER_RSP_TIME = 1000+USER_CURVE_ADDER; //max user response time accepted from 452 model

        static Double MAX_CONTROL_RSP_TIME = 65.53599999999999; //New response time max

        /// <summary>
        /// Passed by ref to every logging and error-handling call; Dispose sets it to null.
        /// </summary>
        private VelriZa.State.clsState _sfkState;
        /// <summary>
        /// Keeps Dispose from running its cleanup twice.
        /// </summary>
        private bool _blnDisposed = false;
        //added for grapher to accomodate new model ESettings

        public clsGrapher(ref clsState sfkState)
        {
            try
            {
                // Only the reference is stored; the caller's variable is not changed here.
                _sfkState = sfkState;
            }
            catch (Exception I_exc)
            {
                clsEventLog.WriteError(ref _sfkState, I_exc, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, I_exc, string.Empty);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Drops the state reference on the first call, whatever the disposing flag; later calls do
        /// nothing. Any method used after this passes a null state to the error handlers.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_blnDisposed)
            {
                _sfkState = null;

                _blnDisposed = true;
            }
        }

        /// <summary>
        /// Finds, for each overcurrent point's time, the percent at which this scaled curve reaches
        /// that time, giving a ground curve that shares the overcurrent curve's times. Each result
        /// is clamped to the range from dblMinAmp to dblMaxAmp. If an exception is caught, the
        /// result is null or a partly filled list.
        /// </summary>
        public ArrayList ComputeGroundCurve(ArrayList aryInData, Double dblMinRspTime, Double dblMinAmp, Double dblMaxAmp,
            ArrayList aryOverCurrentPoints, bool blnUseCurve, double dblMultiplier, double dblAdder, double dblOverCurrentMultiplier, double dblOverCurrentAdder)
        {
            ArrayList aryGrapherPoints = null;
            Double[] dblTimes = null;
            Double[] dblPercents = null;
            // Read before the try, so a null aryOverCurrentPoints throws to the caller instead of
            // being logged.
            Int32 I_intPoints = aryOverCurrentPoints.Count;
            clsComputedData cls = null;
            int intCounter = 0;

            try
            {
                if (!blnUseCurve)
                {
                    //Use defaults.
                    if ((dblMinRspTime - USER_CURVE_ADDER) > 0.01)
                        dblMinRspTime -= USER_CURVE_ADDER;
                    else
                        dblMinRspTime = 0.01; //Minimum continuous time setting for device.
                }

                dblTimes = new Double[aryInData.Count];
                dblPercents = new Double[aryInData.Count];

                for (intCounter = 0; intCounter < aryInData.Count; intCounter++)
                {
                    dblPercents[intCounter] = ((clsCurvePoint)aryInData[intCounter]).PercentMinTrip;
                    // Times are scaled here, e.g. a time of 2 with multiplier 1.5 and adder 0.1
                    // becomes 3.1, so the lookup below compares against the scaled curve.
                    dblTimes[intCounter] = (double)((clsCurvePoint)aryInData[intCounter]).Time * dblMultiplier + dblAdder;
                }

                aryGrapherPoints = new ArrayList(I_intPoints);

                for (intCounter = 0; intCounter < I_intPoints; intCounter++)
                {
                    // The lookup target is the overcurrent time plus USER_CURVE_ADDER. The adder
                    // is 0 and the multiplier 1 because dblTimes is already scaled, and the stored
                    // time is the unshifted overcurrent time.
                    aryGrapherPoints.Add(new clsCurvePoint());

                    //ground curve uses the same percent as timing.
                    ((clsCurvePoint)aryGrapherPoints[intCounter]).PercentMinTrip = ForecastLogLogX(((clsCurvePoint)aryOverCurrentPoints[intCounter]).Time + USER_CURVE_ADDER, dblTimes, dblPercents, 0, 1, out cls);
                    ((clsCurvePoint)aryGrapherPoints[intCounter]).Time = ((clsCurvePoint)aryOverCurrentPoints[intCounter]).Time;

                    if (((clsCurvePoint)aryGrapherPoints[intCounter]).PercentMinTrip < dblMinAmp)
                        ((clsCurvePoint)aryGrapherPoints[intCounter]).PercentMinTrip = dblMinAmp;

                    if (((clsCurvePoint)aryGrapherPoints[intCounter]).PercentMinTrip > dblMaxAmp)
                        ((clsCurvePoint)aryGrapherPoints[intCounter]).PercentMinTrip = dblMaxAmp;
                }
            }
            catch (Exception I_exc)
            {
                clsEventLog.WriteError(ref _sfkState, I_exc, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, I_exc, string.Empty);
            }
            return aryGrapherPoints;
        }

        /// <summary>
        /// Interpolates y at dblX on the log-log line through the bracketing pair of known points,
        /// i.e. y = Y2·(dblX/X2)^m. The arrays must be parallel, sorted by ascending x, and hold at
        /// least two points. An x at or below dblKnownX[1] uses the first segment and an x past the
        /// last point uses the last segment, both extrapolating. Returns 0 if an exception is
        /// caught.
        /// </summary>
        private Double ForecastLogLog(Double dblX, Double[] dblKnownX, Double[] dblKnownY, out clsComputedData cls)
        {
            Double dblOutput = 0;
            Double dblTempM = 0;
            Double dblTempB = 0;
            Int32 I_intCounter = 0;

            cls = new clsComputedData();

            try
            {
                I_intCounter = 1;

                if (dblX > dblKnownX[I_intCounter])
                {
                    I_intCounter = 1;

                    for (; I_intCounter < dblKnownX.Length; I_intCounter++)
                    {
                        if (dblX <= dblKnownX[I_intCounter] && dblX >= dblKnownX[I_intCounter - 1])
                            break;
                    }

                    // When no segment brackets dblX the search runs off the end, and the last
                    // segment is used.
                    if (I_intCounter >= dblKnownX.Length)
                        I_intCounter = dblKnownX.Length - 1;
                }

                cls.X1 = dblKnownX[I_intCounter - 1];
                cls.Y1 = dblKnownY[I_intCounter - 1];
                cls.X2 = dblKnownX[I_intCounter];
                cls.Y2 = dblKnownY[I_intCounter];

                try
                {
                    // SVline is set when the segment has equal x at both ends, or when dblX lands
                    // exactly on a point that starts an equal-x run. When the bracket ends at the
                    // last point, reading one past it throws and the catch leaves SVline false.
                    if (dblKnownX[I_intCounter] == dblKnownX[I_intCounter - 1])
                        cls.SVline = true;
                    else if ((dblX == dblKnownX[I_intCounter]) && (I_intCounter < dblKnownX.Length) && (dblKnownX[I_intCounter] == dblKnownX[I_intCounter + 1]))
                        cls.SVline = true;
                    else
                        cls.SVline = false;
                }
                catch (Exception)
                {
                    cls.SVline = false;
                }

                // A flat or vertical segment returns Y2 directly, which also avoids dividing by a
                // zero log difference.
                if (dblKnownY[I_intCounter] == dblKnownY[I_intCounter - 1])
                {
                    dblOutput = dblKnownY[I_intCounter];
                }
                else if (cls.SVline)
                {
                    dblOutput = dblKnownY[I_intCounter];
                }
                else
                {
                    // The slope is a ratio of log differences, so base 10 here and natural logs
                    // below describe the same line. Example: points (100, 10) and (200, 5) give m
                    // = -1, so x = 150 yields 5·(150/200)^-1 ≈ 6.667.
                    dblTempM = (Math.Log10(dblKnownY[I_intCounter]) - Math.Log10(dblKnownY[I_intCounter - 1])) / (Math.Log10(dblKnownX[I_intCounter]) - Math.Log10(dblKnownX[I_intCounter - 1]));
                    dblTempB = Math.Log(dblKnownY[I_intCounter]) - dblTempM * Math.Log(dblKnownX[I_intCounter]);
                    dblOutput = dblTempM * Math.Log(dblX) + dblTempB;
                    dblOutput = Math.Exp(dblOutput);
                }
            }
            catch (Exception I_exc)
            {
                clsEventLog.WriteError(ref _sfkState, I_exc, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, I_exc, string.Empty);
            }

            return dblOutput;
        }

        /// <summary>
        /// Inverse of ForecastLogLog: finds the x where the log-log line through the bracketing
        /// pair reaches dblY. The search wants dblKnownY[i] ≤ dblY ≤ dblKnownY[i-1], so y must fall
        /// as x rises. dblMultiplier and dblAdder give how the caller scales y, and the result is
        /// moved until the scaled curve is at or below dblY. Returns 0 if an exception is caught.
        /// </summary>
        private Double ForecastLogLogX(Double dblY, Double[] dblKnownY, Double[] dblKnownX, Double dblAdder, Double dblMultiplier, out clsComputedData cls)
        {
            //Get X values from Y values (such as minimum amp, max amp etc.)
            Double dblOutput = 0;
            Double dblTempM = 0;
            Double dblTempB = 0;
            Int32 I_intCounter = 0;

            cls = new clsComputedData();

            try
            {
                I_intCounter = 1;

                // The loop stops at Length-1, so when no pair brackets dblY it exits on the last
                // segment rather than past it.
                for (; I_intCounter < dblKnownY.Length - 1; I_intCounter++)
                {
                    if (dblY >= dblKnownY[I_intCounter] && dblY <= dblKnownY[I_intCounter - 1])
                        break;
                }

                if (I_intCounter >= dblKnownY.Length)
                    I_intCounter = dblKnownY.Length - 1;

                cls.X1 = dblKnownX[I_intCounter - 1];
                cls.Y1 = dblKnownY[I_intCounter - 1];
                cls.X2 = dblKnownX[I_intCounter];
                cls.Y2 = dblKnownY[I_intCounter];
                cls.SVline = dblKnownX[I_intCounter] == dblKnownX[I_intCounter - 1];

                // A hit within 1e-6 of a known y returns that point's x without interpolation.
                if (Math.Abs(dblKnownY[I_intCounter] - dblY) < 0.000001)
                {
                    dblOutput = dblKnownX[I_intCounter];
                }
                else if (dblKnownY[I_intCounter] == dblKnownY[I_intCounter - 1])
                {
                    // A flat or vertical segment has no usable slope, so the result is X2 plus the
                    // number of points, e.g. X2 of 300 with 8 points gives 308.
                    dblOutput = dblKnownX[I_intCounter] + dblKnownY.Length;
                }
                else if (dblKnownX[I_intCounter] == dblKnownX[I_intCounter - 1])
                {
                    dblOutput = dblKnownX[I_intCounter] + dblKnownY.Length;
                }
                else
                {
                    // The same line as in ForecastLogLog, solved for x: x = exp((ln y - B)/m).
                    // Example: times 10 and 5 at percents 100 and 200 give m = -1 and B = ln 1000,
                    // so dblY = 8 gives x = 125.
                    dblTempM = (Math.Log10(dblKnownY[I_intCounter]) - Math.Log10(dblKnownY[I_intCounter - 1])) / (Math.Log10(dblKnownX[I_intCounter]) - Math.Log10(dblKnownX[I_intCounter - 1]));
                    dblTempB = Math.Log(dblKnownY[I_intCounter]) - dblTempM * Math.Log(dblKnownX[I_intCounter]);
                    dblOutput = (Math.Log(dblY) - dblTempB) / dblTempM;
                    dblOutput = Math.Exp(dblOutput);

                    // The unscaled result is corrected by stepping x up by 0.01 until the scaled
                    // value y·dblMultiplier + dblAdder is no more than 1e-7 above dblY, or x
                    // reaches MAX_PERCENT. In the example above with multiplier 2, 2000/x must
                    // drop to 8, so x climbs from 125 to about 250.
                    if (true)
                    {
                        // added this because there was a precision problem with doubles
                        while (dblOutput < MAX_PERCENT && Math.Exp(dblTempM * Math.Log(dblOutput) + dblTempB) * dblMultiplier + dblAdder - dblY > 0.0000001)
                        {
                            dblOutput += .01;
                        }
                        // Stepping can pass MAX_PERCENT by less than 0.01, so the result is
                        // capped.
                        if (dblOutput > MAX_PERCENT)
                        {
                            dblOutput = MAX_PERCENT;
                        }
                    }
                }
            }
            catch (Exception I_exc)
            {
                clsEventLog.WriteError(ref _sfkState, I_exc, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, I_exc, string.Empty);
            }

            return dblOutput;
        }

        const int DEFAULT_OUT_DATA_LENGTH = 256;
        /// <summary>
        /// Builds intOutputLength points from STARTING_PERCENT to an end percent. Each time comes
        /// from the curve, is scaled by dblMultiplier and dblAdder, and is clamped between the
        /// minimum time and the model's maximum. The end is percent when given, otherwise the
        /// percent where the scaled curve drops to dblMinRspTime. aryInData must be ordered by
        /// rising percent with falling time.
        /// </summary>
        public ArrayList GetGrapherPoints(ArrayList aryInData, Double dblMinRspTime, bool blnUseCurve, double dblMultiplier, double dblAdder, bool blnNewModel, int intOutputLength = DEFAULT_OUT_DATA_LENGTH, Double? percent = null)
        {
            ArrayList aryGrapherPoints = null;
            Double[] dblTimes = null;
            Double[] dblPercents = null;

            Double dblMaxRspTime = 0;

            Double dblCurPercent = 0; //axis-percent
            Double dblStep = 0;
            Double dblPercentEnd = 0;
            Double dblPercentNextTimeIncrease = 0;
            int intPercentIndex = 0;
            int intCounter = 0;

            clsComputedData cls = null;

            try
            {
                // A zero minimum time falls back to the last input point's time.
                if (dblMinRspTime == 0)
                    dblMinRspTime = ((clsCurvePoint)aryInData[aryInData.Count - 1]).Time;

                dblTimes = new Double[aryInData.Count];
                dblPercents = new Double[aryInData.Count];

                for (int i = 0; i < aryInData.Count; i++)
                {
                    dblPercents[i] = (double)((clsCurvePoint)aryInData[i]).PercentMinTrip;
                    dblTimes[i] = (double)((clsCurvePoint)aryInData[i]).Time;
                }

                if (blnNewModel)
                    dblMaxRspTime = MAX_452_USER_RSP_TIME;
                else
                    dblMaxRspTime = MAX_USER_RSP_TIME;

                if (percent.HasValue)
                {
                    dblPercentEnd = (double)percent.Value;
                }
                else
                {
                    // If the segment reached here is vertical, the end is moved a further point
                    // count plus 5, e.g. 13 more for 8 points.
                    dblPercentEnd = ForecastLogLogX(dblMinRspTime, dblTimes, dblPercents, dblAdder, dblMultiplier, out cls);

                    if (cls.SVline)
                        dblPercentEnd = dblPercentEnd + (dblPercents.Length + 5);
                }

                aryGrapherPoints = new ArrayList(intOutputLength);

                // Uniform step, e.g. an end of 612 with 256 points gives (612-100)/256 = 2 percent
                // per point.
                dblStep = (dblPercentEnd - STARTING_PERCENT) / intOutputLength;
                dblPercentNextTimeIncrease = dblPercentEnd;
                // intPercentIndex is the next input breakpoint to snap onto, starting with the
                // second.
                intPercentIndex = 1;
                dblCurPercent = STARTING_PERCENT;

                for (intCounter = 0; intCounter < intOutputLength; intCounter++)
                {
                    try
                    {
                        //If curve time doesnt change for more than 10sw
                        //start adding points to percents to prevent large
                        //changes in output times.
                        if (dblCurPercent > STARTING_PERCENT)
                        {
                            // Past the start, once the current percent reaches the next breakpoint
                            // it is set to that breakpoint's percent and the index moves on.
                            // Snapping also happens within 0.001 below a breakpoint that differs
                            // from its predecessor; && binds tighter than ||, so that duplicate
                            // test applies only to the near miss. Reading past the last breakpoint
                            // throws, and the empty catch skips snapping for that point.
                            if (intPercentIndex <= aryGrapherPoints.Count)
                            {
                                if (dblCurPercent >= dblPercents[intPercentIndex] || dblCurPercent - dblPercents[intPercentIndex] >= -0.001 
                                    && (dblPercents[intPercentIndex] != dblPercents[intPercentIndex - 1] || dblTimes[intPercentIndex] != dblTimes[intPercentIndex - 1])
                                    
                                    )
                                {
                                    dblCurPercent = dblPercents[intPercentIndex];
                                    intPercentIndex++;
                                }
                            }
                        }
                    }
                    catch { }
                    // The last point is forced to the end percent so the curve reaches it, unless
                    // snapping already carried it further.
                    if (intCounter == intOutputLength - 1 && dblCurPercent < dblPercentEnd) {
                        dblCurPercent = dblPercentEnd;
                    }
                    // The time is looked up unscaled, percent to time, and scaled further down.
                    aryGrapherPoints.Add(new clsCurvePoint());
                    ((clsCurvePoint)aryGrapherPoints[intCounter]).PercentMinTrip = dblCurPercent;
                    //Get Times for given percents
                    ((clsCurvePoint)aryGrapherPoints[intCounter]).Time = ForecastLogLog(((clsCurvePoint)aryGrapherPoints[intCounter]).PercentMinTrip, dblPercents, dblTimes, out cls);

                    // On a vertical segment the point moves to the segment's percent X2 and takes
                    // the time at breakpoint intPercentIndex-1, drawing the step. The current
                    // percent jumps there as well, and a vertical segment met on the first point
                    // restarts tracking at the second breakpoint.
                    if (cls.SVline)
                    {
                        if (intCounter == 0 && intPercentIndex > 1) {
                            intPercentIndex = 1;
                        }
                        //we need to draw a straight line... from cls first time where P = cls.X1... to cls last time where P = cls.X2
                        ((clsCurvePoint)aryGrapherPoints[intCounter]).PercentMinTrip = cls.X2;
                        dblCurPercent = ((clsCurvePoint)aryGrapherPoints[intCounter]).PercentMinTrip;
                        // Once the index runs past the breakpoints it is parked at 255, and a
                        // later vertical-segment point then takes dblMinRspTime as its time.
                        if (intPercentIndex > dblPercents.Length && intPercentIndex == 255){
                            ((clsCurvePoint)aryGrapherPoints[intCounter]).Time = dblMinRspTime;
                        }
                        else{
                            ((clsCurvePoint)aryGrapherPoints[intCounter]).Time = dblTimes[intPercentIndex-1];
                        }
                        if (intPercentIndex > dblPercents.Length)
                        {
                            intPercentIndex = 255;
                        }
                        if (intCounter == aryGrapherPoints.Count){
                            ((clsCurvePoint)aryGrapherPoints[intCounter]).Time = dblMinRspTime;
                        }
                    }

                    ((clsCurvePoint)aryGrapherPoints[intCounter]).Time = ((clsCurvePoint)aryGrapherPoints[intCounter]).Time * dblMultiplier + dblAdder;

                    // Clamp, e.g. with the old model a scaled time of 80 becomes 65.585.
                    if (((clsCurvePoint)aryGrapherPoints[intCounter]).Time < dblMinRspTime)
                        ((clsCurvePoint)aryGrapherPoints[intCounter]).Time = dblMinRspTime;
                    else if (((clsCurvePoint)aryGrapherPoints[intCounter]).Time > dblMaxRspTime)
                        ((clsCurvePoint)aryGrapherPoints[intCounter]).Time = dblMaxRspTime;

                    // For the new model, a time above NORMAL_RES moves the percent by a third of
                    // the gap between the previous and next input breakpoints, e.g. 150 to 300
                    // gives a step of 50. The step is then reset to spread what remains up to the
                    // end over the remaining points.
                    if (blnNewModel && ((clsCurvePoint)aryGrapherPoints[intCounter]).Time > NORMAL_RES)
                    {
                        if (intPercentIndex < aryInData.Count)
                            dblPercentNextTimeIncrease = ((clsCurvePoint)aryInData[intPercentIndex]).PercentMinTrip;
                        else
                            dblPercentNextTimeIncrease = dblPercentEnd;

                        dblStep = (dblPercentNextTimeIncrease - ((clsCurvePoint)aryInData[intPercentIndex - 1]).PercentMinTrip) / 3;
                        dblCurPercent += dblStep;

                        if (aryGrapherPoints.Count - (intCounter - 1) > 0)
                            dblStep = (dblPercentEnd - dblCurPercent + 0*USER_CURVE_ADDER) / (intOutputLength - (intCounter - 1));
                    }
                    else
                    {
                        dblCurPercent += dblStep;
                    }
                }

                // With the default curve, the minimum and every output time are shifted down by
                // USER_CURVE_ADDER, and the minimum is floored at 0.001. For example, a minimum of
                // 0.5 becomes 0.451 and a time of 1.0 becomes 0.951.
                if (!blnUseCurve)
                {
                    //Use defaults for minimum continuous time and ground curve.

                    dblMinRspTime = Math.Max(dblMinRspTime - USER_CURVE_ADDER, 0.001);

                    for (intCounter = 0; intCounter < intOutputLength; intCounter++)
                    {
                        ((clsCurvePoint)aryGrapherPoints[intCounter]).Time = Math.Max((double)((clsCurvePoint)aryGrapherPoints[intCounter]).Time - (double)USER_CURVE_ADDER, dblMinRspTime);
                    }
                }
            }
            catch (Exception I_exc)
            {
                // A caught exception leaves the list as built so far, which may be null.
                clsEventLog.WriteError(ref _sfkState, I_exc, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, I_exc, string.Empty);
            }

            return aryGrapherPoints;
        }
    }

    /// <summary>
    /// Reports the segment an interpolation used: X1/Y1 is the earlier known point and X2/Y2 the
    /// later one, with X taken from the array the method treats as x. SVline marks a segment whose
    /// ends share an x value, or, in ForecastLogLog, an x sitting where such a run begins.
    /// </summary>
    public sealed class clsComputedData
    {
        public bool SVline { get; set; }
        public Double X1 { get; set; }
        public Double Y1 { get; set; }
        public Double X2 { get; set; }
        public Double Y2 { get; set; }
    }
}
