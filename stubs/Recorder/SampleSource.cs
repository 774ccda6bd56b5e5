// Stand-in for the two Bluetooth ECG recorders: the samples they stream, read from the input file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace RecorderStandIn
{
    /// <summary>
    /// Rows of the CSV input, looped. Lines that are not numbers (a header) are skipped. Without a
    /// file every row is all zeros.
    /// </summary>
    internal sealed class SampleSource
    {
        private readonly List<double[]> rows = new List<double[]>();
        private readonly int columns;
        private int position;

        public SampleSource(string path, int columns)
        {
            this.columns = columns;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return;
            foreach (string line in File.ReadLines(path))
            {
                string[] cells = line.Split(',');
                double[] row = new double[columns];
                bool ok = cells.Length > 0 && line.Trim().Length > 0;
                for (int i = 0; i < cells.Length && i < columns && ok; i++)
                {
                    ok = double.TryParse(cells[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out row[i]);
                }
                if (ok)
                    rows.Add(row);
            }
        }

        public double[] Next()
        {
            if (rows.Count == 0)
                return new double[columns];
            double[] row = rows[position];
            position = (position + 1) % rows.Count;
            return row;
        }
    }
}
