/*
 * Opens the camera on each resume and releases it on pause, so the camera is held only while the
 * screen is in front. Each preview frame goes to OnPreviewFrame, which decodes it; the first
 * readable code stops the camera, returns the text and finishes.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Hardware;
using Android.OS;
using ZXing;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Reads the course link from a QR code seen by the camera and returns its text as the "link"
    /// extra with Result.Ok. Preview frames (NV21) are decoded with ZXing until one holds a QR
    /// code; Back returns without a result.
    /// </summary>
    [Activity(Label = "QRScanActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class QRScanActivity : Activity, Camera.IPreviewCallback
    {
        private Camera camera;
        /// <summary>
        /// Set after the first decode so that frames still arriving before the camera stops are
        /// ignored.
        /// </summary>
        private bool found;

        private readonly BarcodeReaderGeneric reader = new BarcodeReaderGeneric
        {
            Options = new ZXing.Common.DecodingOptions
            {
                PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE },
                TryHarder = true
            }
        };

        protected override void OnResume()
        {
            base.OnResume();
            camera = Camera.Open();
            camera.SetPreviewCallback(this);
            camera.StartPreview();
        }

        protected override void OnPause()
        {
            StopCamera();
            base.OnPause();
        }

        private void StopCamera()
        {
            if (camera != null)
            {
                camera.StopPreview();
                // Clearing the callback before Release stops further frames, and the null makes
                // the later StopCamera call from OnPause do nothing.
                camera.SetPreviewCallback(null);
                camera.Release();
                camera = null;
            }
        }

        public void OnPreviewFrame(byte[] data, Camera camera)
        {
            if (found || data == null)
            {
                return;
            }

            var size = camera.GetParameters().PreviewSize;
            // The crop spans the whole frame from 0,0; false leaves it unmirrored.
            var source = new PlanarYUVLuminanceSource(data, size.Width, size.Height, 0, 0, size.Width, size.Height, false);
            // Null means no QR code in this frame, so scanning waits for the next one.
            ZXing.Result result = reader.Decode(source);
            if (result == null || string.IsNullOrEmpty(result.Text))
            {
                return;
            }

            found = true;
            StopCamera();

            var intent = new Intent();
            intent.PutExtra("link", result.Text);
            SetResult(Android.App.Result.Ok, intent);
            Finish();
        }
    }
}
