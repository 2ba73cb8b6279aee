using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using CloudStandIn;
using FenraLor;
using Xunit;

namespace FenraLor.Tests
{
    // The cloud jobs against the cloud-service stand-in on the port of the Resource addresses.
    // The user name and password that CreateDeviceClient001 sends come only from the account
    // settings file, which rests on hidden strings: here they are empty, and the stand-in does not
    // check them.
    [Collection("Cloud service port")]
    public class CloudTests
    {
        internal static CloudService StartCloud()
        {
            // Start returns the service itself. Every test uses this one port, which is why the
            // class belongs to a single xunit collection, whose tests do not run in parallel.
            return new CloudService(new Uri(Resource.LoginProductionURL).Port).Start();
        }

        /// <summary>Creates the service account, logs in and registers the device.</summary>
        internal static Function Registered(string retailerName, out CloudService cloud)
        {
            // The caller owns the started service and must dispose it; tests that log in again
            // reuse this user and password.
            cloud = StartCloud();
            var function = new Function();
            Assert.Equal((int)Function.MethodResult.Success, function.CreateServiceAccount001(retailerName, "user", "secret"));
            Assert.Equal((int)Function.MethodResult.Success, function.LoginService001("user", "secret"));
            Assert.True(function.CreateDevice001());
            return function;
        }

        internal static string NewFolder()
        {
            // A new uniquely named temporary folder, so a test sees only the files it makes there;
            // it is not removed afterwards.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        /// <summary>16 x 2 dots, the left half black (each raster row is b 02 00 FF 00).</summary>
        internal static Bitmap CouponImage()
        {
            var bitmap = new Bitmap(16, 2);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                // Black covers x 0 to 7 on both rows, which is exactly the first byte of each
                // raster row.
                g.FillRectangle(Brushes.Black, 0, 0, 8, 2);
            }
            return bitmap;
        }

        /// <summary>Has the stand-in serve the coupon image as a PNG; returns its url.</summary>
        internal static string CouponUrl(CloudService cloud)
        {
            using (Bitmap bitmap = CouponImage())
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                // Served at /coupon.png; a later call replaces the earlier image.
                cloud.Files["/coupon.png"] = stream.ToArray();
            }
            return "http://127.0.0.1:" + cloud.Port + "/coupon.png";
        }

        /// <summary>
        /// Polls up to 100 times, 100 ms apart (about ten seconds), then checks once more and
        /// returns that result, so a condition that turns true late still passes.
        /// </summary>
        static bool Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        /// <summary>The body of a cloud-to-device message carrying the coupon message.</summary>
        static string C2D(string couponMessage)
        {
            // Only double quotes are escaped, since the message sits inside a JSON string: a"b
            // becomes a\"b.
            return "{\"function\":\"2DBarcode\",\"message\":\"" + couponMessage.Replace("\"", "\\\"") + "\"}";
        }

        [Fact]
        public void CreatedDeviceConnectsWithItsSession()
        {
            CloudService cloud;
            Function function = Registered("Shop", out cloud);
            using (cloud)
            {
                Device device = cloud.Devices[function.GetDeviceId()];
                // The service's record of the device must carry the same session that the Function
                // holds.
                Assert.Equal(device.Session, function.GetDeviceSession());
                Assert.True(function.ConnectDevice001());
                Assert.Equal(device.Name, function.GetDeviceName());

                // A device the service does not know is not connected.
                var other = new Function();
                // This Function logs in to the same account but never calls CreateDevice001, so it
                // has no device to connect.
                Assert.Equal((int)Function.MethodResult.Success, other.LoginService001("user", "secret"));
                Assert.False(other.ConnectDevice001());
            }
        }

        [Fact]
        public void ServiceAccountIsCreatedOnce()
        {
            using (CloudService cloud = StartCloud())
            {
                var function = new Function();
                Assert.Equal((int)Function.MethodResult.Success, function.CreateServiceAccount001("Shop", "user", "secret"));
                Assert.Equal("Shop", cloud.Accounts["user"].RetailerName);
                Assert.Equal("secret", cloud.Accounts["user"].Password);
                // The same user name is refused even with a different retailer and password.
                Assert.Equal((int)Function.MethodResult.InvalidAlreadyExists, function.CreateServiceAccount001("Other", "user", "other"));
            }
        }

        [Fact]
        public void ServiceAccountValuesKeepQuotesAndBackslashes()
        {
            using (CloudService cloud = StartCloud())
            {
                // Quotes and backslashes must reach the service unchanged inside the request.
                Assert.Equal((int)Function.MethodResult.Success, new Function().CreateServiceAccount001("Shop \"A\\B\"", "user\\1", "se\"cret\\"));
                Assert.Equal("Shop \"A\\B\"", cloud.Accounts["user\\1"].RetailerName);
                Assert.Equal("se\"cret\\", cloud.Accounts["user\\1"].Password);
            }
        }

        [Fact]
        public void LoginWithRefusedPasswordGivesAuthenticationCode()
        {
            CloudService cloud;
            Registered("Shop", out cloud);
            using (cloud)
            {
                var function = new Function();
                // Registered made this user with "secret"; a wrong password gives
                // InvalidAuthentication and leaves the Function with no key.
                Assert.Equal((int)Function.MethodResult.InvalidAuthentication, function.LoginService001("user", "wrong"));
                Assert.Equal("", function.GetKey());
            }
        }

        [Fact]
        public void StatusCodeReachesTheDevice()
        {
            CloudService cloud;
            Function function = Registered("Shop", out cloud);
            using (cloud)
            {
                Assert.True(function.UpdateStatus001("1234"));
                Assert.Equal(new[] { "1234" }, cloud.Devices[function.GetDeviceId()].Statuses);
                // Refused without a device session.
                Assert.False(new Function().UpdateStatus001("1234"));
            }
        }

        [Fact]
        public void QueuedStoreMessageIsStoredAndCompleted()
        {
            CloudService cloud;
            Function function = Registered("Shop", out cloud);
            using (cloud)
            {
                function.LoadConfiguration001(Path.Combine(NewFolder(), "Configuration.xml"));
                Assert.True(function.CreateDeviceClient001());
                string message = C2D(FunctionTests.CouponMessage("c1", CouponUrl(cloud), "01/01/2000", "12/31/2099"));
                // Queued after the client is up; the client takes the message, stores the coupon
                // and completes the message, which Eventually waits for.
                cloud.Queue(function.GetDeviceId(), message);

                Assert.True(Eventually(() => cloud.Completed.Contains(message)));
                // The stored raster decodes to 50 bytes, 10 of which are the two five-byte rows of
                // CouponImage.
                Assert.Equal(40 + 10, Convert.FromBase64String(function.GetCouponRaster()).Length);
                Assert.True(function.CloseDeviceClient001());
            }
        }

        [Fact]
        public void ClosedDeviceClientReceivesNoMore()
        {
            CloudService cloud;
            Function function = Registered("Shop", out cloud);
            using (cloud)
            {
                string dir = NewFolder();
                function.LoadConfiguration001(Path.Combine(dir, "Configuration.xml"));
                Assert.True(function.CreateDeviceClient001());
                Thread.Sleep(500); // the client waits for a message now
                Assert.True(function.CloseDeviceClient001());
                string message = C2D(FunctionTests.CouponMessage("c1", CouponUrl(cloud), "01/01/2000", "12/31/2099"));
                // Queued only after closing, so a client still running would take it within the
                // wait below.
                cloud.Queue(function.GetDeviceId(), message);

                Thread.Sleep(1000);
                // The message is still queued, and nothing, not even the named configuration file,
                // was written to the folder.
                Assert.Equal(new[] { message }, cloud.Queued(function.GetDeviceId()));
                Assert.Empty(Directory.GetFiles(dir));
            }
        }

        [Fact]
        public void ReceiptFileIsUploadedAndItsCopyRemoved()
        {
            CloudService cloud;
            Function function = Registered("Shop", out cloud);
            using (cloud)
            {
                string dir = NewFolder();
                byte[] receipt = { 0x1B, 0x40, 0x41, 0x0A };
                File.WriteAllBytes(Path.Combine(dir, "receipt.bin"), receipt);
                Assert.True(function.UploadBinFile001(Path.Combine(dir, "receipt.bin"), Function.Emulation.StarGraphic, Function.CharacterCode.Japanese, 576));

                Assert.Equal(receipt, cloud.Uploads[function.GetRetailerId() + function.GetDeviceId() + "receipt"]);
                // Afterwards the folder holds only the source file.
                Assert.Equal(new[] { "receipt.bin" }, Directory.GetFiles(dir).Select(Path.GetFileName));
            }
        }

        [Fact]
        public void WaitingPngCopiesAreUploadedAndRemoved()
        {
            // The PNG copy of the source is saved by native GDI+, which MONO_IOMAP does not reach: its
            // "\"-joined name lands beside the folder. So here only copies already waiting are sent.
            CloudService cloud;
            Function function = Registered("Shop", out cloud);
            using (cloud)
            {
                string dir = Directory.CreateDirectory(Path.Combine(NewFolder(), "receipts")).FullName;
                using (Bitmap bitmap = CouponImage())
                {
                    bitmap.Save(Path.Combine(dir, "receipt.bmp"), ImageFormat.Bmp);
                    // A .moving.png already in the folder stands for a copy left waiting by an
                    // earlier upload.
                    bitmap.Save(Path.Combine(dir, "earlier.moving.png"), ImageFormat.Png);
                }
                byte[] waiting = File.ReadAllBytes(Path.Combine(dir, "earlier.moving.png"));
                Assert.True(function.UploadPngFile001(Path.Combine(dir, "receipt.bmp")));

                // The waiting copy is keyed by its name without .png, with no retailer or device
                // prefix, unlike the .bin upload.
                Assert.Equal(waiting, cloud.Uploads["earlier.moving"]);
                Assert.Equal(new[] { "receipt.bmp" }, Directory.GetFiles(dir).Select(Path.GetFileName));
            }
        }

        [Fact]
        public void PrintedPromotionIdsAreSent()
        {
            CloudService cloud;
            Function function = Registered("Shop", out cloud);
            using (cloud)
            {
                // The call may return before the ids are sent, so the device's list is polled
                // until both arrive, in the order given.
                Assert.True(function.UploadPrintedPromoNumber001(new List<string> { "c1", "c2" }));
                Device device = cloud.Devices[function.GetDeviceId()];
                // Sent in the background.
                Assert.True(Eventually(() => device.PrintedPromoIds.Count == 2));
                Assert.Equal(new[] { "c1", "c2" }, device.PrintedPromoIds);
            }
        }
    }
}
