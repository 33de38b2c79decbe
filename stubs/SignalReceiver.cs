// Stand-in for the analyzer's receiver hardware (Agilent.SA.Physics): the input signal is a list of tones read
// from the --signal file (lines of "frequency_Hz amplitude_dBm"); a sweep measures it over the requested
// frequencies above the receiver's noise floor.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Agilent.SA.Physics
{
    public class SignalReceiver
    {
        private readonly List<KeyValuePair<double, double>> _tones = new List<KeyValuePair<double, double>>();

        /// <summary>A receiver whose input carries the tones of the signal file; no file means no signal.</summary>
        public SignalReceiver(string signalFile, double noiseFloorDbm)
        {
            NoiseFloorDbm = noiseFloorDbm;
            if (signalFile == null)
            {
                return;
            }
            foreach (string line in File.ReadAllLines(signalFile))
            {
                string[] cells = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (cells.Length < 2 || cells[0].StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                _tones.Add(new KeyValuePair<double, double>(
                    double.Parse(cells[0], CultureInfo.InvariantCulture), double.Parse(cells[1], CultureInfo.InvariantCulture)));
            }
        }

        public double NoiseFloorDbm { get; private set; }

        /// <summary>
        /// The power (dBm) at each of the points from start to stop: the noise floor plus the tones whose frequency
        /// is nearest to that point.
        /// </summary>
        public double[] Sweep(double start, double stop, int points)
        {
            double[] milliwatts = new double[points];
            double noiseFloor = Math.Pow(10.0, NoiseFloorDbm / 10.0);
            for (int i = 0; i < points; i++)
            {
                milliwatts[i] = noiseFloor;
            }
            double step = points > 1 ? (stop - start) / (points - 1) : 0;
            foreach (KeyValuePair<double, double> tone in _tones)
            {
                int point = step > 0 ? (int)Math.Round((tone.Key - start) / step) : 0;
                if (point >= 0 && point < points && Math.Abs(tone.Key - (start + point * step)) <= Math.Max(step / 2, 0.5))
                {
                    milliwatts[point] += Math.Pow(10.0, tone.Value / 10.0);
                }
            }
            double[] dbm = new double[points];
            for (int i = 0; i < points; i++)
            {
                dbm[i] = 10.0 * Math.Log10(milliwatts[i]);
            }
            return dbm;
        }
    }
}
