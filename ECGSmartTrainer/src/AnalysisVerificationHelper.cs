/*
 * Writes detected QRS complexes to a fixed-width text annotation file, one line per beat, and
 * supplies an app-private directory to hold such files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Java.IO;

using MelraVex.DalvaLix.AnalysisOfECGEpisodes;

namespace ECGSmartTrainer
{
	class AnalysisVerificationHelper
	{
        public static string WritePhysioNetBaseAnnotationsFile(string recordName, List<QRSEventArgs> qrsInfoList, double samplingFrequency, Java.IO.File destinationDirectory)
        {
            if (recordName == null || recordName.Length == 0)
                throw new ArgumentNullException("recordName", "Record name is null or it's length is 0!");

            if (qrsInfoList == null || qrsInfoList.Count == 0)
                throw new ArgumentNullException("qrsInfoList", "QRSEventArgs list is null or it's count is 0!");

            // Only negative rates are rejected here.
            if (samplingFrequency < 0.0)
                throw new ArgumentOutOfRangeException("samplingFrequency", "Sampling frequency must be positive!");

            if (destinationDirectory == null || destinationDirectory.Path.Length == 0)
                throw new ArgumentNullException("destinationDirectory", "Destination directory is null or it's length is 0!");

            // The file is "<directory>/<recordName>.txt", and an existing file of that name is
            // overwritten.
            string recordNameWithExtension = destinationDirectory.Path + "/" + recordName + ".txt";

            StreamWriter fileSw = new StreamWriter(recordNameWithExtension, false);

            for (int i = 0; i < qrsInfoList.Count; i++)
            {
                QRSEventArgs qrsInfo = qrsInfoList[i];

                // Example: Time 75.5 s at 250 Hz gives "1:15.500" and sample 18875. A time of an
                // hour or more switches the format to h:mm:ss.fff.
                TimeSpan time = TimeSpan.FromSeconds(qrsInfo.Time);
                string timeFormat = time.ToString(@"m\:ss\.fff");
                if (time.Hours != 0)
                    timeFormat = time.ToString(@"h\:mm\:ss\.fff");

                int samples = (int)Math.Round(qrsInfo.Time * samplingFrequency);

                char type = 'Q';
                // Ventricular beats are labelled V, and all other beats N.
                if (qrsInfo.Ventricular)
                    type = 'V';
                else
                    type = 'N';

                // The subtype, channel and num columns are always 0, and the aux column is a
                // single space.
                int subType = 0;
                int channel = 0;
                int num = 0;
                string aux = " ";

                string str = string.Format("{0,12}  {1,8}  {2,3}  {3,3} {4,4}  {5,3}\t{6,0}", timeFormat, samples, type, subType, channel, num, aux);

                fileSw.WriteLine(str);
            }

            fileSw.Close();

            return recordNameWithExtension;
        }

        public static Java.IO.File GetTempFilesDirectory(string postfix)
        {
            // The directory is "ann-" plus postfix inside the app's files directory; Mkdir creates
            // only this last level.
            var dir = new Java.IO.File(Android.App.Application.Context.FilesDir, "ann-" + postfix);
            if (!dir.Exists())
                dir.Mkdir();
            return dir;
        }
    }
}
