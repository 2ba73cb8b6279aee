using System;
using System.IO;
using System.Linq;
using System.Threading;

/// <summary>
/// The library's example host: loads the account settings file Configuration.xml of the folder
/// given and registers with the cloud service as a host does at its start (ConnectDevice001, else
/// CreateServiceAccount001, LoginService001 and CreateDevice001 with the example account below).
/// It opens the device client, waits up to 15 s for a cloud-to-device message to update the coupon
/// store C2DMessage.xml of the folder and reports its status once. Then it shows what the receipt
/// image blocks, the QR payload and the stored coupons come back as (bytes and the first of them
/// as hex, or null), and closes the device client.
/// Usage: FenraLor.Example.exe folder [qr-source] [double]
/// </summary>
static class Program
{
    const string RetailerName = "Example Retailer";
    const string UserName = "example";
    const string Password = "example-password";

    static void Main(string[] args)
    {
        string folder = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
        string qrSource = args.Length > 1 ? args[1] : "receipt";
        bool doubleResolution = args.Contains("double");

        var function = new FenraLor.Function();
        function.LoadConfiguration001(Path.Combine(folder, "Configuration.xml"));
        Register(function);
        ReceiveCoupon(function, Path.Combine(folder, "C2DMessage.xml"));
        Console.WriteLine("{0,-30} {1}", "UpdateStatus001", function.UpdateStatus001("0"));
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
        Console.WriteLine("{0,-30} {1}", "CloseDeviceClient001", function.CloseDeviceClient001());
    }

    static void Register(FenraLor.Function function)
    {
        bool connected = function.ConnectDevice001();
        Console.WriteLine("{0,-30} {1}", "ConnectDevice001", connected);
        if (!connected)
        {
            Console.WriteLine("{0,-30} {1}", "CreateServiceAccount001", (FenraLor.Function.MethodResult)function.CreateServiceAccount001(RetailerName, UserName, Password));
            Console.WriteLine("{0,-30} {1}", "LoginService001", (FenraLor.Function.MethodResult)function.LoginService001(UserName, Password));
            Console.WriteLine("{0,-30} {1}", "CreateDevice001", function.CreateDevice001());
        }
    }

    static void ReceiveCoupon(FenraLor.Function function, string store)
    {
        DateTime before = File.GetLastWriteTimeUtc(store);
        bool open = function.CreateDeviceClient001();
        Console.WriteLine("{0,-30} {1}", "CreateDeviceClient001", open);
        for (int i = 0; open && i < 150 && File.GetLastWriteTimeUtc(store) == before; i++)
        {
            Thread.Sleep(100);
        }
        Console.WriteLine("{0,-30} {1}", "coupon store", File.GetLastWriteTimeUtc(store) == before ? "unchanged" : "updated: " + store);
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
