// Stand-in for ZXing.Net.Mobile.Forms (ZXingScannerPage). Not the real library: it is the camera; a frame handed to
// SendFrame is decoded with the served ZXing.Net and a found barcode raises OnScanResult.
using Xamarin.Forms;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerPage : ContentPage
    {
        static readonly BarcodeReaderGeneric Reader = new BarcodeReaderGeneric { Options = new DecodingOptions { TryHarder = true } };

        public event ScanResultDelegate OnScanResult;

        // handle: a camera frame (one luminance byte per pixel, row by row)
        public void SendFrame(byte[] luminance, int width, int height)
        {
            Result result;
            lock (Reader) result = Reader.Decode(new PlanarYUVLuminanceSource(luminance, width, height, 0, 0, width, height, false));
            if (result != null) OnScanResult?.Invoke(result);
        }
    }
}
