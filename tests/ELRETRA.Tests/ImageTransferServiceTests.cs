/*
 * Exercises the image transfer service over a TCP channel against the picture folder that the
 * picpath app setting names. Each test sends generated pictures through Transfer or Erase and then
 * checks the files on disk directly, so the service and the test must resolve the same folder.
 * Each test instance opens its own channel and aborts it in Dispose.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.ServiceModel;
using System.Threading;
using ELRETRA.ImageTransfer.Service.Interface;
using Xunit;

namespace ELRETRA.Tests
{
    public class ImageTransferServiceTests : IDisposable
    {
        /// <summary>
        /// Every assertion builds its file paths under this absolute form of the configured folder,
        /// including the paths that step outside it with "..".
        /// </summary>
        readonly string folder = Path.GetFullPath(ConfigurationManager.AppSettings["picpath"]);
        readonly IImageTransfer client = ServiceHosts.OpenChannel(() => new ChannelFactory<IImageTransfer>(new NetTcpBinding(SecurityMode.None), ServiceHosts.Address(typeof(IImageTransfer))).CreateChannel());

        /// <summary>
        /// Builds real image bytes in the requested format: a 4 by 3 bitmap with one red pixel,
        /// saved to memory and returned as an array.
        /// </summary>
        static byte[] Picture(ImageFormat format)
        {
            using (Bitmap bitmap = new Bitmap(4, 3))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.SetPixel(1, 1, Color.Red);
                bitmap.Save(stream, format);
                return stream.ToArray();
            }
        }

        [Fact]
        public void TransferSavesJpegAndDeletesTemporaryPicture()
        {
            string pub = ServiceHosts.UniqueName("org");
            Directory.CreateDirectory(Path.Combine(folder, pub));
            // A non-picture file with the temporary name exists before the transfers, and the test
            // expects Transfer to remove it.
            File.WriteAllText(Path.Combine(folder, pub, "upload.jpg"), "temporary");

            // PNG and BMP input are both accepted, and each is expected to be stored under its own
            // name with a .jpg extension.
            Assert.True(client.Transfer(Picture(ImageFormat.Png), "upload", "first", pub));
            Assert.True(client.Transfer(Picture(ImageFormat.Bmp), "upload", "second", pub));
            foreach (string name in new[] { "first", "second" })
            {
                byte[] saved = File.ReadAllBytes(Path.Combine(folder, pub, name + ".jpg"));
                // 0xFF 0xD8 is the JPEG start-of-image marker, so the stored file was re-encoded
                // rather than copied as sent.
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { saved[0], saved[1] });
            }

            Assert.False(File.Exists(Path.Combine(folder, pub, "upload.jpg")));
        }

        [Fact]
        public void TransferRefusesNoPictureAndPathOutsideFolder()
        {
            string pub = ServiceHosts.UniqueName("org");
            // Three arbitrary bytes decode as no image, so Transfer answers false and writes no
            // file.
            Assert.False(client.Transfer(new byte[] { 1, 2, 3 }, "upload", "broken", pub));
            Assert.False(File.Exists(Path.Combine(folder, pub, "broken.jpg")));

            string outside = ServiceHosts.UniqueName("outside");
            // A publisher of "../" plus a name would place the folder beside the picture folder;
            // Transfer must answer false and create no directory there.
            Assert.False(client.Transfer(Picture(ImageFormat.Png), "upload", "escaped", "../" + outside));
            Assert.False(Directory.Exists(Path.Combine(folder, "..", outside)));
        }

        [Fact]
        public void EraseDeletesOnlyInsideFolder()
        {
            string pub = ServiceHosts.UniqueName("org"), outside = Path.Combine(folder, "..", ServiceHosts.UniqueName("outside") + ".jpg");
            Assert.True(client.Transfer(Picture(ImageFormat.Png), "upload", "erased", pub));
            File.WriteAllText(outside, "kept");

            // With ".." as the publisher, Erase points at a file outside the folder, which must
            // survive; the inside file's removal is polled for up to 10 s because it may land
            // after Erase returns.
            client.Erase(Path.GetFileNameWithoutExtension(outside), "..");
            client.Erase("erased", pub);
            Assert.True(SpinWait.SpinUntil(() => !File.Exists(Path.Combine(folder, pub, "erased.jpg")), TimeSpan.FromSeconds(10)));
            Assert.True(File.Exists(outside));
            File.Delete(outside);
        }

        /// <summary>
        /// Abort ends the channel at once, without a closing handshake with the service.
        /// </summary>
        public void Dispose()
        {
            ((ICommunicationObject)client).Abort();
        }
    }
}
