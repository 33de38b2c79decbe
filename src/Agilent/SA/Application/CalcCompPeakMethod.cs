/*
 * Reduces a measured trace to a short result array for the compress and peak queries. ExecCompress
 * picks records of Length points, starting at a scaled start offset and stepping by a scaled
 * record offset. Each record is reduced to one value (max, mean, min, RMS, deviation, dB mean),
 * copied whole (Block) or sampled at its first point (Sample); Pphase instead writes level/phase
 * pairs plus one trailing phase figure. ExecPeaks walks the trace once using threshold and
 * excursion hysteresis and hands each finished peak to recordPeak, which keeps the list sorted by
 * amplitude or in found order. Complex traces are interleaved I/Q pairs and are turned into dBm
 * through SumMagSq and MagSqToDBm.
 */
using System;
using System.Linq;
using Agilent.SA.Utils;
using Agilent.SA.IoSpectrum;
using Agilent.SA.Dsp;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Agilent.SA.Data;

namespace Agilent.SA.Application
{
    public class CalcCompPeakMethod
    {
        public const int CURVE_ORDER_DEF = 2;
        public const int CURVE_ORDER_LIM = 5;
        /// <summary>
        /// Upper bound on the per-record length used when the compress type is Cfit.
        /// </summary>
        public const int CURVE_POINTS = 200;
        /// <summary>
        /// Cap on recorded peaks; ExecPeaks stops scanning once this many are stored and sizes its
        /// work buffer from it.
        /// </summary>
        public const int MAX_NUM_OF_PEAKS = 100;

        public CalcCompPeakMethod()
        { }

        #region HelperFunctions
        public static double[] ExecCompress(CalcDataCompressType compType, double soffset, double length, double roffset,
            int rlimit, double[] traceData, int traceDataLength, double xMagnifier, bool isComplex)
        {
            // Forwards with isPairData false, so only isComplex decides whether the data is read
            // as I/Q pairs.
            return ExecCompress(compType, soffset, length, roffset,
            rlimit, traceData, traceDataLength, xMagnifier, isComplex, false);
        }

        public static double[] ExecCompress(CalcDataCompressType compType, double soffset, double length, double roffset,
            int rlimit, double[] traceData, int traceDataLength, double xMagnifier, bool isComplex,bool isPairData)
        {
            // Interleaved complex data holds two doubles per point, so the point count is half the
            // array length.
            int realTraceDataLength = isComplex ? traceDataLength / 2 : traceDataLength;
            

            //soffset and length are scaled by xMagnifier in order to make soffset and length valid regardless of trace dependenceies.
            int Soffset = (int)(soffset * xMagnifier);
            // If length exceeds data-length, uses data.length for Length.
            int Length = ((length <= realTraceDataLength) ? (int)(length * xMagnifier) : (int)((realTraceDataLength) * xMagnifier));
            // Roffset stays a double so fractional steps are possible; record i starts at Soffset
            // + (int)(i * Roffset).
            double Roffset = roffset * xMagnifier;
            int Rlimit = rlimit;

            // Pphase always treats the trace as I/Q pairs and works in raw point indices, ignoring
            // xMagnifier and isComplex; its Length is clipped to the points left after Soffset.
            if (compType == CalcDataCompressType.Pphase)
            {
                realTraceDataLength = traceDataLength / 2;
                Soffset = (int)soffset;
                Length = ((length <= realTraceDataLength - Soffset) ? (int)length : (realTraceDataLength - Soffset));
                Roffset = roffset;
                Rlimit = rlimit;
            }
            // Pair data is also two doubles per point; this only changes the bounds checked below,
            // not the already scaled offset and length.
            if(isPairData)
            {
                realTraceDataLength = traceDataLength / 2;
            }
            // correct offset and length to be within trace

            if (Soffset >= realTraceDataLength)
            {
                // A start past the end falls back to the first point rather than producing an
                // empty result.
                Soffset = 0;
            }

            // A zero length, or one that would run past the end, becomes the rest of the trace
            // from Soffset; e.g. 1000 points with Soffset 100 and Length 0 gives Length 900.
            if (Length == 0 || Length > realTraceDataLength - Soffset)
            {
                Length = realTraceDataLength - Soffset;
            }

            // find Ndata in order to determine size of output array

            int Ndata;

            // Ndata is set to correspond to the data after the block compression.

            if (Roffset != 0)
            {
                // Counts how many whole records fit: with 1000 points, Soffset 100, Length 50 and
                // Roffset 100, (1000-100-50)/100+1 = 9.5 truncates to 9 records starting at 100,
                // 200, ..., 900, the last ending at 949.
                Ndata = (int)((realTraceDataLength - Soffset - Length) / Roffset + 1);
                // make sure it is not negative
                if (Ndata < 0)
                {
                    Ndata = 0;
                }
            }
            else
            {
                // A zero record offset means a single record.
                Ndata = 1;
            }

            // apply record limit to size of output
            if (Rlimit > 0 && Rlimit < Ndata)
            {
                // A positive rlimit caps the record count; zero or negative leaves it unchanged.
                Ndata = Rlimit;
            }

            // From here the variable means output element count: Block copies Length points per
            // record, and every other type yields one value per record (Pphase later doubles this
            // and adds one).
            realTraceDataLength = compType == CalcDataCompressType.Block ? Ndata * Length : Ndata;	// grand depth of data is dependant on the function generating it.
            //  if this is a curve fit, determine length

            if (compType == CalcDataCompressType.Cfit)
            {
                // The cap only changes curlen in the loop below; the output size was already fixed
                // above.
                if (Length > CalcCompPeakMethod.CURVE_POINTS)
                {
                    Length = CalcCompPeakMethod.CURVE_POINTS;
                }
            }
            // Apply the block compression process (each block compressed block later)

            int nBK = 1;
            if ((compType == CalcDataCompressType.Block) ||
               (compType == CalcDataCompressType.Sample))
            {
                if (isComplex | isPairData) nBK = 2; else nBK = 1; //to preserve complex and pair data, I and Q is processed as a set.
            }
            int curind;
            int curlen;
            double phaseDelta = 0;
            double[] phaseVals = null;

            double[] value;
            if (compType != CalcDataCompressType.Pphase)
            {
                if(realTraceDataLength > 0)
                {
                    value = new double[realTraceDataLength * nBK]; //arrays that are the size of the single trace
                }
                else
                {
                    // With no records the caller still gets a one-element array holding zero.
                    value = new double[1];
                }
            }
            else
            {
                // Pphase output is a level/phase pair for each record plus one final element
                // derived from phaseDelta.
                value = new double[realTraceDataLength * 2 + 1];
                // The unwrapped phase of the whole trace is kept for averagePhase in the main
                // loop.
                phaseVals = MathUtilities.CreatePhaseVec(traceData, 0, traceDataLength / 2);
                MathUtilities.unwrapVec(ref phaseVals);
                // First pass: each record's own unwrapped phase is fitted with leastSqMethod, and
                // the offset out-values are summed and then averaged into phaseDelta.
                for (int i = 0; i < Ndata; i++)
                {
                    curind = Soffset + (int)(i * Roffset);
                    curlen = Length;
                    double[] DataVal = MathUtilities.CreatePhaseVec(traceData, curind, curlen);
                    MathUtilities.unwrapVec(ref DataVal);
                    double slope = 0;
                    double offset = 0;
                    MathUtilities.leastSqMethod(DataVal, out slope, out offset);
                    phaseDelta += offset;
                }
                phaseDelta = phaseDelta / Ndata;

            }
            // k is the Block write cursor; it carries on across records, so each record's points
            // follow those of the previous record.
            int k = 0;
            for (int i = 0; i < Ndata; i++)
            {
                curind = Soffset + (int)(i * Roffset);
                curlen = Length;

                switch (compType)
                {
                    case CalcDataCompressType.Maximum:
                        {
                            // The complex path reduces the magnitudes of I/Q pairs; the real path
                            // reduces the values directly.
                            if (isComplex)
                            {
                                value[i] = MathUtilities.MagMax(traceData, curind, curlen);
                            }
                            else
                            {
                                value[i] = MathUtilities.Max(traceData, curind, curlen);
                            }
                            break;
                        }
                    case CalcDataCompressType.Mean:
                        {
                            if (isComplex)
                            {
                                value[i] = MathUtilities.MagMean(traceData, curind, curlen);
                            }
                            else
                            {
                                value[i] = MathUtilities.Mean(traceData, curind, curlen);
                            }
                            break;
                        }
                    case CalcDataCompressType.Minimum:
                        {
                            if (isComplex)
                            {
                                value[i] = MathUtilities.MagMin(traceData, curind, curlen);
                            }
                            else
                            {
                                value[i] = MathUtilities.Min(traceData, curind, curlen);
                            }
                            break;
                        }
                    case CalcDataCompressType.Sample:
                        {
                            if (isComplex | isPairData)
                            {
                                value[2 * i] = traceData[2 * curind];
                                value[2 * i + 1] = traceData[2 * curind + 1];
                            }
                            else
                            {
                                value[i] = traceData[curind];
                            }
                            break;
                        }
                    case CalcDataCompressType.Rms:
                        {
                            value[i] = MathUtilities.Rms(traceData, isComplex, curind, curlen);
                            break;
                        }
                    case CalcDataCompressType.SDeviation:
                        {
                            value[i] = MathUtilities.SDevMag(traceData, isComplex, curind, curlen);
                            break;
                        }
                    case CalcDataCompressType.Block:
                        {
                            int j, datind;
                            if (isComplex | isPairData)
                            {
                                datind = curind;
                                j = 0;
                                // Copies curlen I/Q pairs for this record into consecutive output
                                // pairs starting at k.
                                while (j++ < curlen)
                                {
                                    value[2 * k] = traceData[2 * datind];
                                    value[2 * k + 1] = traceData[2 * datind + 1];
                                    k++;
                                    datind++;
                                }
                            }
                            else
                            {
                                int datind1 = curind;
                                int j1 = 0;
                                while (j1++ < curlen)
                                {
                                    value[k++] = traceData[datind1++];
                                }
                            }
                            break;
                        }
                    case CalcDataCompressType.DMean:
                        {
                            value[i] = MathUtilities.DBMean(traceData, curind, curlen);
                            break;
                        }
                    case CalcDataCompressType.Pphase:
                        {
                            double curVal = MathUtilities.MagMean(traceData, curind, curlen);
                            // A non-positive mean magnitude would make Log10 undefined, so a fixed
                            // -120 is written; otherwise the level is 20*log10(mean)+10, e.g. a
                            // mean of 0.1 gives -20+10 = -10.
                            if (curVal <= 0)
                            {
                                value[i * 2] = -120;
                            }
                            else
                            {
                                value[i * 2] = (20.0 * Math.Log10(curVal)) + 10.0;
                            }
                            //phaseDelta is the average of phaseValues from start to end of the trace/feature
                            value[i * 2 + 1] = MathUtilities.averagePhase(phaseVals,curind,curlen,phaseDelta);
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }//end switch

            }//end for
            if (compType == CalcDataCompressType.Pphase)
            {
                // The last element, at index 2*Ndata after all pairs, is
                // phaseDelta*xMagnifier/(2*pi); e.g. phaseDelta of pi with xMagnifier 1 gives 0.5.
                value[Ndata * 2] = phaseDelta / (1 / xMagnifier) / (2 * Math.PI);
           }

            return value;
        }

        public static double[]  ExecPeaks(double threshold, double excursion, CalcDataPeakType peakType,
            double[] traceData, int traceDataLength, double xMagnifier, bool isComplex)
        {
            
            // Conversion term used by MagSqToDBm for complex points, fetched once for the whole
            // scan.
            double gVoltsSqToDbmForInputZ = IoUtils.GetVoltsSqToDbmForInput();
            // Work buffer: [0] is the peak count, followed by value/location pairs at 2j-1 and 2j;
            // the spare slots give recordPeak room to shift pairs.
            double[] PeaksList = new double[2 + 2 * MAX_NUM_OF_PEAKS];
            int ddataLength = isComplex ? 2 : 1;

            // Fewer doubles than one point gives a single-element zero result, which reads as a
            // count of zero.
            if (traceDataLength < ddataLength)
            {
                return new double[1];
            }
            PeaksList[0] = 0;
            // Slot 1 holds the threshold only until the first recorded peak overwrites it; it
            // reaches the result only as part of a peak pair.
            PeaksList[1] = threshold;
            double prevData;
            if (isComplex)
            {
                prevData = MagSqToDBm(SumMagSq(traceData[0], traceData[1]), gVoltsSqToDbmForInputZ);
            }
            else
            {
                prevData = traceData[0];
            }
            // A candidate peak must rise above the larger of the first value and threshold by more
            // than excursion.
            double riseThreshold = ((prevData > threshold) ? prevData : threshold) + excursion;
            int dataLength = isComplex ? traceDataLength / 2 : traceDataLength;
            double datum;
            double peakValue = 0;
            int peakLoc = 0;
            // Scanning stops early once MAX_NUM_OF_PEAKS are recorded. Example with threshold -50,
            // excursion 6 and data -60, -52, -40, -38, -45, -55: riseThreshold starts at -44; -40
            // becomes the candidate at index 2 and -38 replaces it at index 3; -45 is below -38-6
            // = -44, so the peak (-38, 3*xMagnifier) is recorded and riseThreshold resets to -45+6
            // = -39.
            for (int i = 1; i < dataLength && PeaksList[0] < MAX_NUM_OF_PEAKS; i++)
            {
                if (isComplex)
                {
                    datum = MagSqToDBm(SumMagSq(traceData[2 * i], traceData[2 * i + 1]), gVoltsSqToDbmForInputZ);
                }
                else
                {
                    datum = traceData[i];
                }
                if (datum > prevData)
                {// rising
                    // A point above riseThreshold becomes the candidate and raises riseThreshold
                    // to itself, so only a higher point can replace it.
                    if (datum > riseThreshold)
                    {
                        peakValue = datum;
                        riseThreshold = peakValue;
                        peakLoc = i;
                    }
                }
                else
                {// not rising
                    // peakLoc 0 means there is no candidate; index 0 never becomes one because the
                    // loop starts at 1.
                    if (peakLoc != 0)
                    {// within top excursion
                        // The candidate is recorded only after the trace drops more than excursion
                        // below it; a candidate still pending when the trace ends is not recorded.
                        if (datum < peakValue - excursion)
                        {// stepped below excursion window
                            
                            double peakLocValue = peakLoc * xMagnifier; 

							recordPeak(PeaksList,(int)peakType,peakValue,peakLocValue);

                            riseThreshold = ((datum > threshold) ? datum : threshold) + excursion;//almost guaranteed to be datum because of the above if statement.
                            peakLoc = 0;
                        }
                    }
                    else
                    {
                        // With no candidate, the rise threshold follows each non-rising point
                        // (never below threshold), so a later rise is measured from the latest low
                        // value.
                        riseThreshold = ((datum > threshold) ? datum : threshold) + excursion;
                    }
                }
                prevData = datum;               
            }

            // Copies only the count and the filled pairs, giving an array of 1 + 2*count values.
            int newnum = (int)PeaksList[0];

            double[] returnval = new double[1 + 2 * newnum];

            returnval[0] = PeaksList[0];
            for (int j = 1; j <= newnum; j++)
            {
                returnval[2 * j - 1] = PeaksList[2 * j - 1];//peakValue
                returnval[2 * j] = PeaksList[2 * j];//peakLocValue
            }
            return returnval;
        }

        /// <summary>
        /// Writes one value/location pair into the buffer and increments the count at [0]. For
        /// Amplitude the pair goes after every stored pair with an equal or larger value, which
        /// keeps values in descending order; other types append, leaving peaks in scan order.
        /// Example: with stored values -20 and -40, a new -30 gets insertPosition 3, the -40 pair
        /// moves to slots 5 and 6, and -30 goes into slots 3 and 4.
        /// </summary>
        private static void recordPeak(double[] peaksList,int peakOrder, double peakValue, double locationValue)
        {

            int insertPosition;

            if (peakOrder == (int)CalcDataPeakType.Amplitude)
            {
                insertPosition = 1;
                while (insertPosition < 2 * (int)peaksList[0] + 1 && peakValue <= peaksList[insertPosition])
                {
                    insertPosition += 2;
                }
                // Shifts every pair from insertPosition onward two slots to the right, working
                // from the end so nothing is overwritten before it has been moved.
                for (int j = 2 * (int)peaksList[0] + 2; j > insertPosition; j--)
                {
                    peaksList[j + 1] = peaksList[j - 1];
                }
            }
            else
            {
                insertPosition = 2 * (int)peaksList[0] + 1;
            }
            
            peaksList[insertPosition] = peakValue;
            insertPosition++;
            peaksList[insertPosition] = locationValue;
            peaksList[0] += 1;
        }

        static double SumMagSq(double realValue, double imaginaryValue)
        {
            return (realValue * realValue) + (imaginaryValue * imaginaryValue);
        }

         /// <summary>
        /// Convert from squared magnitude to DBm for the current input impedance setting
        /// </summary>
        /// <param name="x">squared magnitude</param>
        public static double MagSqToDBm(double x)
        {            
            // Looks up the impedance term on every call; ExecPeaks uses the two-argument form so
            // it fetches the term only once.
            return CalcCompPeakMethod.MagSqToDBm(x, IoUtils.GetVoltsSqToDbmForInput());
        }

        /// <summary>
        /// Convert from double with the given input impedance to dBm
        /// </summary>
        public static double MagSqToDBm(double x, double voltsSqToDbmForInputZ)
        {
            double xx;
            //limit x to minimum value of 2.5E-15
            if (x < 2.5E-15)
            {
                // Values under 2.5E-15, including zero and negatives, are clamped so Log10 stays
                // finite: 10*log10(2.5E-15) is about -146.0 before the impedance term is added.
                xx = 2.5E-15;
            }
            else
            {
                xx = x;
            }
            return 10.0 * Math.Log10(xx) + voltsSqToDbmForInputZ;
        }


        #endregion

    }
}
