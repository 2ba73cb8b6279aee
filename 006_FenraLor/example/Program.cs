using System;
using System.IO;
using System.Linq;

/// <summary>
/// The library's example host: loads the account settings file Configuration.xml of the folder
/// given, then shows what the receipt image blocks, the QR payload and the stored coupons come
/// back as (bytes and the first of them as hex, or null).
/// Usage: FenraLor.Example.exe folder [qr-source] [double]
/// </summary>
static class Program
{
    static void Main(string[] args)
    {
        string folder = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
        string qrSource = args.Length > 1 ? args[1] : "receipt";
        bool doubleResolution = args.Contains("double");

        var function = new FenraLor.Function();
        function.LoadConfiguration001(Path.Combine(folder, "Configuration.xml"));
        int width = function.GetPrintWidth();
        Console.WriteLine("settings: retailer \"{0}\", device \"{1}\", print width {2}", function.GetRetailerName(), function.GetDeviceId(), width);

        Show("GenerateInfoImageData", function.GenerateInfoImageData(doubleResolution, width));
        Show("GenerateOfflineImageData", function.GenerateOfflineImageData(doubleResolution, width));
        Show("GenerateDateImageData", function.GenerateDateImageData(doubleResolution, width));
        Show("GenerateRetailerNameImageData", function.GenerateRetailerNameImageData(doubleResolution, width));
        Show("GenerateQRImageData", function.GenerateQRImageData(qrSource, doubleResolution, width));
        Console.WriteLine("{0,-30} {1}", "GenerateQrCode", function.GenerateQrCode(qrSource));
        Show("GetCoupon", function.GetCoupon());
        Show("GetCouponRaster", function.GetCouponRaster());
        Show("GetCouponRasterDouble", function.GetCouponRasterDouble());
        Show("GetCouponESCPOS", function.GetCouponESCPOS());
    }

    static void Show(string name, string base64)
    {
        if (base64 == null)
        {
            Console.WriteLine("{0,-30} null", name);
            return;
        }
        byte[] bytes = Convert.FromBase64String(base64);
        string hex = string.Join(" ", bytes.Take(24).Select(b => b.ToString("X2")));
        Console.WriteLine("{0,-30} {1,6} bytes {2}{3}", name, bytes.Length, hex, bytes.Length > 24 ? " ..." : "");
    }
}
