using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using FenraLor;
using Xunit;

namespace FenraLor.Tests
{
    // Loading the settings, saving the all-receipts flag and the daily log rest on hidden strings
    // (StringResources) and are not tested: see the README. The collection keeps the tests that
    // answer on the cloud service's port from running at the same time.
    [Collection("Cloud service port")]
    public class FunctionTests
    {
        /// <summary>Answers each request path with a fixed content type and body.</summary>
        sealed class Server : IDisposable
        {
            readonly HttpListener listener = new HttpListener();

            public Server(string prefix, Dictionary<string, KeyValuePair<string, byte[]>> replies)
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                new Thread(() =>
                {
                    while (true)
                    {
                        HttpListenerContext context;
                        try { context = listener.GetContext(); } catch { return; }
                        KeyValuePair<string, byte[]> reply;
                        if (replies.TryGetValue(context.Request.Url.AbsolutePath, out reply))
                        {
                            context.Response.ContentType = reply.Key;
                            context.Response.OutputStream.Write(reply.Value, 0, reply.Value.Length);
                        }
                        else
                        {
                            context.Response.StatusCode = 404;
                        }
                        context.Response.Close();
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                listener.Close();
            }
        }

        static KeyValuePair<string, byte[]> Json(string json)
        {
            return new KeyValuePair<string, byte[]>("application/json", Encoding.UTF8.GetBytes(json));
        }

        /// <summary>Logs in and registers the device against a cloud reply on the Resource addresses.</summary>
        static Function LoggedIn(string retailerName, out Server cloud)
        {
            var login = new Uri(Resource.LoginProductionURL);
            cloud = new Server(login.GetLeftPart(UriPartial.Authority) + "/", new Dictionary<string, KeyValuePair<string, byte[]>>
            {
                { login.AbsolutePath, Json("{\"result\":{\"session\":\"RS\",\"key\":\"k1\",\"name\":\"" + retailerName + "\",\"retailer_id\":\"R1\"}}") },
                { new Uri(Resource.CreateProductionURL).AbsolutePath, Json("{\"result\":{\"name\":\"Till 1\",\"device_id\":\"D1\",\"session\":\"DS\"}}") },
            });
            var function = new Function();
            Assert.Equal((int)Function.MethodResult.Success, function.LoginService001("user", "secret"));
            Assert.True(function.CreateDevice001());
            return function;
        }

        /// <summary>The bitmap rows of StarGraphic bytes, which hold only ESC*rY feeds and b rows.</summary>
        static List<byte[]> Rows(string base64)
        {
            byte[] bytes = Convert.FromBase64String(base64);
            var rows = new List<byte[]>();
            for (int i = 0; i < bytes.Length;)
            {
                if (bytes.Skip(i).Take(4).SequenceEqual(new byte[] { 0x1B, 0x2A, 0x72, 0x59 }))
                {
                    i += 8;
                    continue;
                }
                Assert.Equal((byte)'b', bytes[i]);
                int count = bytes[i + 1] + bytes[i + 2] * 256;
                rows.Add(bytes.Skip(i + 3).Take(count).ToArray());
                i += 3 + count;
            }
            return rows;
        }

        [Fact]
        public void ImageBlocksAreStarGraphicRowsDoubledOnRequest()
        {
            Server cloud;
            Function function = LoggedIn("Example Retailer of the Long Shopping Street Number 1234", out cloud);
            using (cloud)
            {
                var blocks = new Func<bool, int, string>[] { function.GenerateOfflineImageData, function.GenerateDateImageData, function.GenerateRetailerNameImageData };
                foreach (var block in blocks)
                {
                    List<byte[]> single = Rows(block(false, 576));
                    List<byte[]> doubled = Rows(block(true, 576));
                    Assert.NotEmpty(single);
                    Assert.Equal(single.Count * 2, doubled.Count);
                    for (int i = 0; i < doubled.Count; i += 2)
                    {
                        Assert.Equal(doubled[i], doubled[i + 1]);
                    }
                }

                // The retailer name is wrapped into lines of at most 400 dots.
                var dots = Rows(function.GenerateRetailerNameImageData(false, 576))
                    .SelectMany(row => Enumerable.Range(0, row.Length * 8).Where(x => (row[x / 8] & (0x80 >> (x % 8))) != 0)).ToList();
                Assert.InRange(dots.Max() - dots.Min(), 1, 400);
            }
        }

        [Fact]
        public void QrPayloadDecryptsToRetailerDeviceAndHash()
        {
            Server cloud;
            Function function = LoggedIn("Shop", out cloud);
            using (cloud)
            using (var aes = Aes.Create())
            {
                byte[] cipher = Convert.FromBase64String(function.GenerateQrCode("receipt-1"));
                aes.Key = Encoding.ASCII.GetBytes("REPLACE_WITH_KEY");
                aes.IV = Encoding.ASCII.GetBytes("REPLACE_WITH_IV_");
                string plain = Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));

                byte[] hash = SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes("R1D1receipt-1"));
                Assert.Equal("R1,D1," + string.Concat(hash.Select(b => b.ToString("X2"))), plain);
            }
        }

        [Fact]
        public void StoredCouponComesBackInsideItsWindowOnly()
        {
            // 16 x 2 dots: the left half black, so each raster row is b 02 00 FF 00.
            byte[] png;
            using (var bitmap = new Bitmap(16, 2))
            using (var stream = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                    g.FillRectangle(Brushes.Black, 0, 0, 8, 2);
                }
                bitmap.Save(stream, ImageFormat.Png);
                png = stream.ToArray();
            }
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string path = Path.Combine(dir, "Configuration.xml");
            string url = "http://127.0.0.1:" + port + "/coupon.png";
            using (new Server("http://127.0.0.1:" + port + "/", new Dictionary<string, KeyValuePair<string, byte[]>> { { "/coupon.png", new KeyValuePair<string, byte[]>("image/png", png) } }))
            {
                Store(path, "now", url, "01/01/2000", "12/31/2099");
                Store(path, "past", url, "01/01/2000", "01/02/2000");
            }

            var function = new Function();
            function.LoadConfiguration001(path);
            byte[] row = { 0x62, 0x02, 0x00, 0xFF, 0x00 };
            Assert.Equal(Repeat(row, 2), Convert.FromBase64String(function.GetCouponRaster()).Skip(16).Take(10));
            Assert.Equal(40 + 10, Convert.FromBase64String(function.GetCouponRaster()).Length);
            Assert.Equal(Repeat(row, 4), Convert.FromBase64String(function.GetCouponRasterDouble()).Skip(16).Take(20));

            // An empty url removes the stored coupon.
            Store(path, "now", "", "01/01/2000", "12/31/2099");
            Assert.Equal("", function.GetCouponRaster());
        }

        static byte[] Repeat(byte[] row, int count)
        {
            return Enumerable.Repeat(row, count).SelectMany(b => b).ToArray();
        }

        static void Store(string path, string id, string url, string startDate, string endDate)
        {
            string message = "{\"id\":\"" + id + "\",\"print_timing\":\"Store\",\"url\":\"" + url + "\",\"priority\":1,"
                + "\"start_date\":\"" + startDate + "\",\"end_date\":\"" + endDate + "\",\"start_time\":\"00:00\",\"end_time\":\"00:00\","
                + "\"days\":\"sun,mon,tue,wed,thu,fri,sat\",\"limit_per_day\":0}";
            Assert.True(CouponPrinter.ApplyCouponMessage(new Function.C2DContent { Function = "2DBarcode", Message = message }, path));
        }
    }
}
