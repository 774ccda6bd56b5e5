/*
 * Estimates how much storage a training recording will need and compares it with the space left
 * after keeping a reserve free. BytesInMinute sets a per-minute rate from the stored device type,
 * and GetFreeAviableSpace subtracts the reserve from usable space. The check methods return true
 * only when the estimate is strictly smaller than that result.
 */
using Android.App;
using Android.OS;
using System;
using System.Linq;
using Xamarin.Essentials;

namespace ECGSmartTrainer
{
    public class StorageHelper
    {
        const double BYTES_IN_MEGABYTE = 1048576;
        const double MAXIMUM_SPACE_IN_MEGABYTES = 500;
        /// <summary>
        /// Re-read from preferences on each access, so a change of paired device applies on the
        /// next check. The base 60000 bytes times 13, 6 or 3 gives 780000, 360000 or 180000 bytes
        /// per minute.
        /// </summary>
        static int BytesInMinute
        {
            get
            {
                var nowDeviceType = Preferences.Get(Application.Context.GetText(Resource.String.current_device_type), "");
                var bytesInMinute = 60000;
                if (nowDeviceType.Contains(PolySpectrum8EX.GetName()))
                {
                    bytesInMinute *= 13;
                }
                else if (nowDeviceType.Contains(HardShell.GetName()))
                {
                    bytesInMinute *= 6;
                }
                else //If SmartBodyWear or no device was paired
                {
                    bytesInMinute *= 3;
                }
                return bytesInMinute;
            }
            
        }

        public static double GetFreeAviableSpace()
        {
            // The reserve kept free is the smaller of 10% of total storage and 500 MB (524288000
            // bytes). With 64 GB total it is 500 MB; with 2 GB total it is about 205 MB.
            double GetMaxAviableSpace()
            {
                double totalAviableSpace = Android.OS.Environment.ExternalStorageDirectory.TotalSpace;
                        
                double tenPercentOfTotalAviableSpace = totalAviableSpace * 0.1;
                double fivehundredMbInBytes = MAXIMUM_SPACE_IN_MEGABYTES * BYTES_IN_MEGABYTE;
                double freeAviableSpaceForApp = tenPercentOfTotalAviableSpace > fivehundredMbInBytes ? fivehundredMbInBytes : tenPercentOfTotalAviableSpace;
                return freeAviableSpaceForApp;
            }

            double freeAviableSpace = Android.OS.Environment.ExternalStorageDirectory.UsableSpace;
            // The result can be negative when usable space is below the reserve; then any
            // non-negative estimate fails the checks.
            var freeAviableSpaceInBytes = freeAviableSpace - GetMaxAviableSpace();
            return freeAviableSpaceInBytes;
        }


        public static bool CheckFreeSpaceAviabled()
        {
            // Duration sources are tried in order: today's planned training, then the course
            // settings, then 6 minutes. Each is treated as minutes; for example, 30 minutes at
            // 180000 bytes per minute needs 5400000 bytes.
            double sizeTraining;
            var todayTraining = Course.TryGetPlannedTraining();
            if (todayTraining != null && todayTraining.Duration != null)
            {
                sizeTraining = BytesInMinute * Convert.ToDouble(todayTraining.Duration);
            }
            else
            {
                var courseSettings = Repository.GetCourseSettings();
                if (courseSettings != null && courseSettings.TrainingDuration != null)
                {
                    sizeTraining = BytesInMinute * Convert.ToDouble(courseSettings.TrainingDuration);
                }
                else
                {
                    sizeTraining = BytesInMinute * 6; //Common value
                }
            }

            // A size equal to the free space counts as not enough.
            if (sizeTraining >= GetFreeAviableSpace())
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public static bool CheckFreeSpaceAviabled(double trainingTime)
        {
            // Here trainingTime is in seconds, so it is divided by 60: 300 seconds at 180000 bytes
            // per minute gives 900000 bytes.
            var filesize = trainingTime * BytesInMinute / 60;

            if (filesize >= GetFreeAviableSpace())
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Takes a size already in bytes and applies the same comparison.
        /// </summary>
        public static bool CheckFreeSpaceAviabledForValue(double filesize)
        {
            if (filesize >= GetFreeAviableSpace())
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
