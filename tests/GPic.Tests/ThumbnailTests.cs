/*
 * xUnit tests for Thumbnail.MakeThumbnail. Each test gets a fresh temp folder from the
 * constructor, which Dispose removes. A test draws source pictures into that folder, calls
 * MakeThumbnail with a path or a stream, then reopens the output to check its format and size, or
 * compares file lengths. Together they fix the expected rules: scaled output fits both bounds and
 * keeps proportion, unscaled output stretches to the exact size, a picture already within bounds
 * keeps its size and format, and a failed save returns false.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace GPic.Tests
{
    public class ThumbnailTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, and xUnit builds one instance per
        /// test, so tests never share files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "gpic-" + Guid.NewGuid().ToString("N"));

        public ThumbnailTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        // Draws a gradient picture, so that JPEG quality makes a difference, and saves it.
        private string Picture(string name, int width, int height, ImageFormat format)
        {
            string path = Path.Combine(dir, name);
            using (Bitmap bitmap = new Bitmap(width, height))
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Brush brush = new LinearGradientBrush(new Point(0, 0), new Point(width, height), Color.Red, Color.Blue))
            {
                g.FillRectangle(brush, 0, 0, width, height);
                g.FillEllipse(Brushes.Yellow, width / 4, height / 4, width / 2, height / 2);
                bitmap.Save(path, format);
            }
            return path;
        }

        private static void AssertSaved(string path, ImageFormat format, int width, int height)
        {
            // Image.FromFile keeps the file locked until disposed, so the using block lets Dispose
            // delete the folder afterwards.
            using (Image image = Image.FromFile(path))
            {
                Assert.Equal(format, image.RawFormat);
                Assert.Equal(new Size(width, height), image.Size);
            }
        }

        [Fact]
        public void ScaledKeepsProportionWithinBothBounds()
        {
            string wide = Path.Combine(dir, "wide.jpg");
            string tall = Path.Combine(dir, "tall.jpg");
            string shortBox = Path.Combine(dir, "short.jpg");

            // For 800x600 in a 200x200 box the factor is min(200/800, 200/600) = 0.25, giving
            // 200x150. The tall picture mirrors this as 150x200.
            Assert.True(Thumbnail.MakeThumbnail(Picture("wide.png", 800, 600, ImageFormat.Png), wide, 80, 200, 200, true));
            Assert.True(Thumbnail.MakeThumbnail(Picture("tall.png", 600, 800, ImageFormat.Png), tall, 80, 200, 200, true));
            // This reuses wide.png drawn two lines up. In a 400x100 box the height limits, so
            // 100/600 of 800 is 133.33, which is expected to come out as 133.
            Assert.True(Thumbnail.MakeThumbnail(Path.Combine(dir, "wide.png"), shortBox, 80, 400, 100, true));

            AssertSaved(wide, ImageFormat.Jpeg, 200, 150);
            AssertSaved(tall, ImageFormat.Jpeg, 150, 200);
            AssertSaved(shortBox, ImageFormat.Jpeg, 133, 100);
        }

        [Fact]
        public void UnscaledStretchesToExactSize()
        {
            string thumb = Path.Combine(dir, "thumb.jpg");

            // An unscaled 800x600 into 100x300 ignores the aspect ratio entirely.
            Assert.True(Thumbnail.MakeThumbnail(Picture("source.png", 800, 600, ImageFormat.Png), thumb, 80, 100, 300, false));

            AssertSaved(thumb, ImageFormat.Jpeg, 100, 300);
        }

        [Fact]
        public void PictureWithinBoundsIsSavedAsItIs()
        {
            string copy = Path.Combine(dir, "copy.png");

            // 120x90 already fits 200x200, so the output is expected to stay PNG at 120x90 rather
            // than becoming a JPEG.
            Assert.True(Thumbnail.MakeThumbnail(Picture("source.png", 120, 90, ImageFormat.Png), copy, 80, 200, 200, true));

            AssertSaved(copy, ImageFormat.Png, 120, 90);
        }

        [Fact]
        public void StreamOverloadMakesTheThumbnail()
        {
            string thumb = Path.Combine(dir, "thumb.jpg");
            string shortBox = Path.Combine(dir, "short.jpg");

            using (Stream stream = File.OpenRead(Picture("source.png", 800, 600, ImageFormat.Png)))
            {
                Assert.True(Thumbnail.MakeThumbnail(stream, thumb, 80, 200, 200, true));
                // The first call may leave the stream at its end, so it is rewound before being
                // read again.
                stream.Position = 0;
                Assert.True(Thumbnail.MakeThumbnail(stream, shortBox, 80, 400, 100, true));
            }

            AssertSaved(thumb, ImageFormat.Jpeg, 200, 150);
            AssertSaved(shortBox, ImageFormat.Jpeg, 133, 100);
        }

        [Fact]
        public void LowerLevelGivesSmallerJpeg()
        {
            string source = Picture("source.png", 400, 300, ImageFormat.Png);
            string low = Path.Combine(dir, "low.jpg");
            string high = Path.Combine(dir, "high.jpg");

            // Both outputs have the source's size, so only the quality level differs.
            Assert.True(Thumbnail.MakeThumbnail(source, low, 10, 400, 300, false));
            Assert.True(Thumbnail.MakeThumbnail(source, high, 90, 400, 300, false));

            Assert.True(new FileInfo(low).Length < new FileInfo(high).Length);
        }

        [Fact]
        public void ReturnsFalseWhenSaveFails()
        {
            string source = Picture("source.png", 800, 600, ImageFormat.Png);
            // The "missing" subfolder is never created, so the save must fail.
            string missing = Path.Combine(dir, "missing", "thumb.jpg");

            Assert.False(Thumbnail.MakeThumbnail(source, missing, 80, 200, 200, true));
            // The 1000x1000 bound exceeds 800x600, which checks the unresized path also reports
            // failure.
            Assert.False(Thumbnail.MakeThumbnail(source, missing, 80, 1000, 1000, true));
        }
    }
}
