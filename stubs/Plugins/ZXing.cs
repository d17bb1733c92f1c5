// Stand-in for ZXing.Net.Mobile, which is not served here: the phone's camera reading a QR code.
// The code read is the environment variable MIBETEC_QR; with it unset the user cancelled the scan.
// Its result is ZXing.Net's own ZXing.Result.
using System;
using System.Threading.Tasks;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        public Task<ZXing.Result> Scan()
        {
            var text = Environment.GetEnvironmentVariable("MIBETEC_QR");
            return Task.FromResult(text == null ? null : new ZXing.Result(text, null, null, ZXing.BarcodeFormat.QR_CODE));
        }
    }
}
