using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using CloudStandIn;
using FenraLor;
using Xunit;

namespace FenraLor.Tests
{
    // Loading the settings, saving the all-receipts flag and the daily log rest on hidden strings
    // (StringResources) and are not tested: see the README. The collection keeps the tests that
    // start the cloud stand-in on the service's port from running at the same time.
    [Collection("Cloud service port")]
    public class FunctionTests
    {
        /// <summary>The bitmap rows of StarGraphic bytes, which hold only ESC*rY feeds and b rows.</summary>
        static List<byte[]> Rows(string base64)
        {
            byte[] bytes = Convert.FromBase64String(base64);
            var rows = new List<byte[]>();
            // i is advanced only by whole commands, and any byte that starts neither a feed nor a
            // 'b' row fails the assert below.
            for (int i = 0; i < bytes.Length;)
            {
                // The ESC * r Y prefix is skipped together with the four bytes after it, eight in
                // all, and the feed amount itself is not checked.
                if (bytes.Skip(i).Take(4).SequenceEqual(new byte[] { 0x1B, 0x2A, 0x72, 0x59 }))
                {
                    i += 8;
                    continue;
                }
                Assert.Equal((byte)'b', bytes[i]);
                // The row length is a little-endian 16-bit count: the bytes 0x02,0x00 give 2, so
                // "b 02 00 FF 00" yields the two data bytes FF 00.
                int count = bytes[i + 1] + bytes[i + 2] * 256;
                rows.Add(bytes.Skip(i + 3).Take(count).ToArray());
                i += 3 + count;
            }
            return rows;
        }

        [Fact]
        public void ImageBlocksAreStarGraphicRowsDoubledOnRequest()
        {
            CloudService cloud;
            Function function = CloudTests.Registered("Example Retailer of the Long Shopping Street Number 1234", out cloud);
            using (cloud)
            {
                // Each generator takes the doubling flag and the width in dots, here 576.
                var blocks = new Func<bool, int, string>[] { function.GenerateOfflineImageData, function.GenerateDateImageData, function.GenerateRetailerNameImageData };
                foreach (var block in blocks)
                {
                    List<byte[]> single = Rows(block(false, 576));
                    List<byte[]> doubled = Rows(block(true, 576));
                    Assert.NotEmpty(single);
                    // Doubling must repeat every row once, so the doubled output has twice the
                    // rows and its pairs 0/1, 2/3 and so on are equal.
                    Assert.Equal(single.Count * 2, doubled.Count);
                    for (int i = 0; i < doubled.Count; i += 2)
                    {
                        Assert.Equal(doubled[i], doubled[i + 1]);
                    }
                }

                // The retailer name is wrapped into lines of at most 400 dots.
                var dots = Rows(function.GenerateRetailerNameImageData(false, 576))
                    .SelectMany(row => Enumerable.Range(0, row.Length * 8).Where(x => (row[x / 8] & (0x80 >> (x % 8))) != 0)).ToList();
                // Each set bit becomes its x position, most significant bit first, so x = 9 tests
                // mask 0x40 of byte 1; the spread from the leftmost to the rightmost set dot over
                // all rows must lie between 1 and 400.
                Assert.InRange(dots.Max() - dots.Min(), 1, 400);
            }
        }

        [Fact]
        public void QrPayloadDecryptsToRetailerDeviceAndHash()
        {
            CloudService cloud;
            Function function = CloudTests.Registered("Shop", out cloud);
            using (cloud)
            using (var aes = Aes.Create())
            {
                Device device = cloud.Devices[function.GetDeviceId()];
                byte[] cipher = Convert.FromBase64String(function.GenerateQrCode("receipt-1"));
                aes.Key = Encoding.ASCII.GetBytes("REPLACE_WITH_KEY");
                aes.IV = Encoding.ASCII.GetBytes("REPLACE_WITH_IV_");
                // Aes.Create uses CBC mode with PKCS7 padding by default, and TransformFinalBlock
                // over the whole cipher yields the complete plaintext.
                string plain = Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));

                // The hash covers the three ids joined with no separator, and each byte is written
                // as two upper-case hex digits, giving 40 characters.
                byte[] hash = SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(device.Retailer.RetailerId + device.Id + "receipt-1"));
                Assert.Equal(device.Retailer.RetailerId + "," + device.Id + "," + string.Concat(hash.Select(b => b.ToString("X2"))), plain);
            }
        }

        [Fact]
        public void StoredCouponComesBackInsideItsWindowOnly()
        {
            string path = Path.Combine(CloudTests.NewFolder(), "Configuration.xml");
            // A one-day window on today's day of an earlier month is over.
            DateTime now = DateTime.Now;
            // The same day number one month back, or two months back when the previous month lacks
            // it: on 31 March, AddMonths(-1) gives a February day, so -2 is used and gives 31
            // January.
            string monthAgo = now.AddMonths(now.AddMonths(-1).Day == now.Day ? -1 : -2).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
            using (CloudService cloud = CloudTests.StartCloud())
            {
                Store(path, "now", CloudTests.CouponUrl(cloud), "01/01/2000", "12/31/2099");
                // This window ended in 2000, so only the "now" coupon is inside its dates.
                Store(path, "past", CloudTests.CouponUrl(cloud), "01/01/2000", "01/02/2000");
                Store(path, "monthAgo", CloudTests.CouponUrl(cloud), monthAgo, monthAgo);
            }

            var function = new Function();
            function.LoadConfiguration001(path);
            // One 'b' row of two bytes: eight dots set, then eight clear.
            byte[] row = { 0x62, 0x02, 0x00, 0xFF, 0x00 };
            // The image rows start 16 bytes into the raster, and the raster holds the image's two
            // rows.
            Assert.Equal(Repeat(row, 2), Convert.FromBase64String(function.GetCouponRaster()).Skip(16).Take(10));
            // The total of 50 bytes is the 10 bytes of image rows plus 40 other bytes.
            Assert.Equal(40 + 10, Convert.FromBase64String(function.GetCouponRaster()).Length);
            // The doubled raster repeats each of the two rows, giving four.
            Assert.Equal(Repeat(row, 4), Convert.FromBase64String(function.GetCouponRasterDouble()).Skip(16).Take(20));

            // An empty url removes the stored coupon.
            Store(path, "now", "", "01/01/2000", "12/31/2099");
            // Storing the same id with an empty url makes this Function return an empty string
            // without another LoadConfiguration001.
            Assert.Equal("", function.GetCouponRaster());
        }

        [Fact]
        public void StoredCouponComesBackInsideItsDailyHoursAsRasterAndGsV0Bands()
        {
            string path = Path.Combine(CloudTests.NewFolder(), "Configuration.xml");
            DateTime now = DateTime.Now;
            using (CloudService cloud = CloudTests.StartCloud())
            {
                // The "now" window runs from an hour ago to an hour ahead, and "later" only starts
                // an hour from now, so only "now" is inside its hours.
                Store(path, "now", CloudTests.CouponUrl(cloud), "01/01/2000", "12/31/2099", now.AddHours(-1).ToString("HH:mm"), now.AddHours(1).ToString("HH:mm"));
                Store(path, "later", CloudTests.CouponUrl(cloud), "01/01/2000", "12/31/2099", now.AddHours(1).ToString("HH:mm"), now.AddHours(2).ToString("HH:mm"));
            }

            var function = new Function();
            function.LoadConfiguration001(path);
            Assert.Equal(40 + 10, Convert.FromBase64String(function.GetCouponRaster()).Length);
            // One GS v 0 band of 24 rows: the image's two rows, zero rows to fill it, then feed and cut.
            byte[] band = new byte[] { 0x1D, 0x76, 0x30, 0x30, 0x02, 0x00, 0x18, 0x00 }.Concat(Repeat(new byte[] { 0xFF, 0x00 }, 2))
                .Concat(new byte[22 * 2]).Concat(new byte[] { 0x0A, 0x1D, 0x56, 0x42, 0x00 }).ToArray();
            // The header gives a width of 2 bytes (0x02,0x00) and a height of 24 rows (0x18). The
            // two image rows plus 22 zero rows fill those 24 rows of 2 bytes each.
            Assert.Equal(band, Convert.FromBase64String(function.GetCouponESCPOS()));
        }

        [Fact]
        public void SettingsFileWithBareNameIsSaved()
        {
            string previous = Environment.CurrentDirectory;
            // The bare name resolves against the current directory, so the test moves into a fresh
            // folder and restores the old one in finally.
            Environment.CurrentDirectory = CloudTests.NewFolder();
            try
            {
                File.WriteAllText("settings.xml", "<account />");
                using (var file = new XmlSettingsFile("settings.xml"))
                using (file.BeginElement("account"))
                {
                    file.SetElementValue("key", "", "value");
                }
                // A second XmlSettingsFile reads the value back, so it must have reached the file
                // when the first one was disposed.
                using (var file = new XmlSettingsFile("settings.xml"))
                using (file.BeginElement("account"))
                {
                    Assert.Equal("value", file.GetElementText("key", ""));
                }
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }
        }

        static byte[] Repeat(byte[] row, int count)
        {
            // Concatenates count copies of row: Repeat(row, 2) gives 10 bytes.
            return Enumerable.Repeat(row, count).SelectMany(b => b).ToArray();
        }

        /// <summary>A Store coupon message for the url, shown every day between the dates.</summary>
        internal static string CouponMessage(string id, string url, string startDate, string endDate, string startTime = "00:00", string endTime = "00:00")
        {
            // The JSON is built by plain concatenation with no escaping, so id, url, dates and
            // times must not contain quotes or backslashes.
            return "{\"id\":\"" + id + "\",\"print_timing\":\"Store\",\"url\":\"" + url + "\",\"priority\":1,"
                + "\"start_date\":\"" + startDate + "\",\"end_date\":\"" + endDate + "\",\"start_time\":\"" + startTime + "\",\"end_time\":\"" + endTime + "\","
                + "\"days\":\"sun,mon,tue,wed,thu,fri,sat\",\"limit_per_day\":0}";
        }

        static void Store(string path, string id, string url, string startDate, string endDate, string startTime = "00:00", string endTime = "00:00")
        {
            string message = CouponMessage(id, url, startDate, endDate, startTime, endTime);
            // Every message is sent as a "2DBarcode" C2DContent and must be accepted, including
            // one that has an empty url.
            Assert.True(CouponPrinter.ApplyCouponMessage(new Function.C2DContent { Function = "2DBarcode", Message = message }, path));
        }
    }
}
