// Stand-in for the Android host: sound, which plays nothing here.
using Android.Content.Res;

namespace Android.Media
{
    public enum Stream
    {
        Music = 3
    }

    public enum VolumeNotificationFlags
    {
        ShowUi = 1
    }

    public class AudioManager : Java.Lang.Object
    {
        private int volume = 7;

        public bool IsVolumeFixed
        {
            get { return false; }
        }

        public bool IsStreamMute(Stream streamType)
        {
            return false;
        }

        public int GetStreamVolume(Stream streamType)
        {
            return volume;
        }

        public int GetStreamMinVolume(Stream streamType)
        {
            return 0;
        }

        public int GetStreamMaxVolume(Stream streamType)
        {
            // Fixed at 15 here; Android gives the device's own maximum.
            return 15;
        }

        public void SetStreamVolume(Stream streamType, int index, VolumeNotificationFlags flags)
        {
            volume = index;
        }
    }

    public class MediaPlayer : Java.Lang.Object
    {
        public void SetDataSource(AssetFileDescriptor afd)
        {
        }

        public void Prepare()
        {
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }

        public void Release()
        {
        }
    }
}
