// Stand-in for the Android host: Android.Hardware (SensorManager is named by a using directive only; Camera is the device that Host.DeliverCameraFrame feeds).
namespace Android.Hardware
{
    public sealed class SensorManager : Java.Lang.Object
    {
    }

    /// <summary>The camera: the preview frames are the ones the host delivers, as NV21.</summary>
    public sealed class Camera : Java.Lang.Object
    {
        internal static Camera Current;

        private IPreviewCallback callback;
        private bool previewing;
        private readonly Parameters parameters = new Parameters();

        public static Camera Open()
        {
            // Each Open replaces Current; Android instead throws when the camera is already open.
            Current = new Camera();
            return Current;
        }

        public Parameters GetParameters()
        {
            return parameters;
        }

        public void SetPreviewCallback(IPreviewCallback cb)
        {
            callback = cb;
        }

        public void StartPreview()
        {
            previewing = true;
        }

        public void StopPreview()
        {
            previewing = false;
        }

        public void Release()
        {
            previewing = false;
            callback = null;
            if (Current == this)
            {
                Current = null;
            }
        }

        internal void Deliver(byte[] nv21, int width, int height)
        {
            if (!previewing || callback == null)
            {
                return;
            }
            // Preview size follows each delivered frame and cannot be chosen by the app, unlike
            // Android's Parameters.SetPreviewSize.
            parameters.PreviewSize = new Size(width, height);
            callback.OnPreviewFrame(nv21, this);
        }

        public interface IPreviewCallback
        {
            void OnPreviewFrame(byte[] data, Camera camera);
        }

        public sealed class Parameters : Java.Lang.Object
        {
            public Size PreviewSize { get; internal set; } = new Size(0, 0);
        }

        public sealed class Size : Java.Lang.Object
        {
            internal Size(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; }

            public int Height { get; }
        }
    }
}
