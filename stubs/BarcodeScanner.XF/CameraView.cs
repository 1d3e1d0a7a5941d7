// Stand-in for BarcodeScanner.XF (namespace GoogleVisionBarCodeScanner): CameraView and its detection
// event. There is no camera: the text screen's `scan CODE` calls RaiseDetected(code).
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GoogleVisionBarCodeScanner
{
    [Flags]
    public enum BarcodeFormats
    {
        Code128 = 1,
        Code39 = 2,
        CodaBar = 4,
        Ean13 = 8,
        Itf = 16,
        QRCode = 32,
    }

    public enum CameraFacing { Back, Front }

    public static class Methods
    {
        // The text screen's codes have no format: every format is read.
        public static void SetSupportBarcodeFormat(BarcodeFormats formats)
        {
        }
    }

    public class BarcodeResult
    {
        public string DisplayValue { get; set; }
    }

    public class OnDetectedEventArg : EventArgs
    {
        public List<BarcodeResult> BarcodeResults { get; set; }
    }

    public class CameraView : View
    {
        public event EventHandler<OnDetectedEventArg> OnDetected;

        public bool VibrationOnDetected { get; set; } = true;
        public bool TorchOn { get; set; }
        public int ScanInterval { get; set; } = 500;
        public bool IsScanning { get; set; } = true;
        public CameraFacing CameraFacing { get; set; } = CameraFacing.Back;

        // Hook for the text screen: the camera reads `code`. Only while scanning; a detection stops
        // scanning until the page sets IsScanning back on (as GoogleScanner does in continue mode).
        public void RaiseDetected(string code)
        {
            if (!IsScanning) return;
            IsScanning = false;
            OnDetected?.Invoke(this, new OnDetectedEventArg
            {
                BarcodeResults = new List<BarcodeResult> { new BarcodeResult { DisplayValue = code } },
            });
        }
    }
}
