/*
 * Loads an image from a stream or a file and writes a JPEG thumbnail at a given quality, or copies
 * the image unchanged when it already fits. Both overloads run the same steps. They can first
 * shrink the target size to fit the bounds while keeping the aspect ratio, then draw the source
 * into a new bitmap with bicubic interpolation and save it through the JPEG encoder. A failed save
 * returns false, while a failure to load the source or to build the bitmap propagates as an
 * exception.
 */
using System;

namespace GPic
{
    
    public class Thumbnail
    {
        /// <summary>
        /// level is the JPEG quality handed to the encoder. When isScaled is false, width and
        /// height are used as given, so the picture is stretched to exactly that size. The stream
        /// is read here but not closed.
        /// </summary>
        public static bool MakeThumbnail(System.IO.Stream stream, string savePath, int level, int width, int height, bool isScaled)
        {
            System.Drawing.Image originalImage = System.Drawing.Image.FromStream(stream);
            // With scaling on, width and height form a bounding box, and the picture is only ever
            // shrunk, never enlarged.
            if (isScaled)
            {
                int w = originalImage.Width;
                int h = originalImage.Height;
                // A picture that fits on both sides is saved as it is rather than redrawn and
                // recompressed with level; for example 100x80 within 200x200 is written unchanged.
                if (w <= width && h <= height)
                {
                    try
                    {
                        //没有超值时直接copy
                        originalImage.Save(savePath);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                    finally
                    {
                        originalImage.Dispose();
                    }
                }

                // w / width >= h / height, cross-multiplied: the width bound is the tighter one.
                if (w * height >= h * width)
                {
                    // Only the side opposite the one at the tighter bound is recomputed, to keep the
                    // proportions. Multiplying before dividing keeps precision, for example
                    // 800x600 with width 200 gives 600*200/800 = 150. Integer division truncates,
                    // so a very thin picture can yield 0.
                    height = (h * width / w);
                }
                else
                {
                    // Height is the tighter bound here, for example 600x800 into 200x200: 600*200
                    // = 120000 is less than 800*200 = 160000, so width becomes 600*200/800 = 150
                    // and the output is 150x200.
                    width = (w * height / h);
                }
            }

            // This line and the drawing below sit outside the try, so an exception here, such as a
            // zero size, propagates instead of returning false, after the source image is released.
            System.Drawing.Image pBitmap;
            try
            {
                pBitmap = new System.Drawing.Bitmap(width, height);
            }
            catch
            {
                originalImage.Dispose();
                throw;
            }
            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(pBitmap);

            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            graphics.Clear(System.Drawing.Color.Transparent);
            graphics.DrawImage(originalImage, new System.Drawing.Rectangle(0, 0, width, height),
            new System.Drawing.Rectangle(0, 0, originalImage.Width, originalImage.Height), System.Drawing.GraphicsUnit.Pixel);
            try
            {
                // JPEG图片质量压缩
                System.Drawing.Imaging.ImageCodecInfo myImageCodecInfo = null;
                // The loop does not stop at the first hit, so the last encoder whose MIME type is
                // image/jpeg is the one used.
                foreach (System.Drawing.Imaging.ImageCodecInfo ice in System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders())
                {
                    if (ice.MimeType == "image/jpeg")
                    {
                        myImageCodecInfo = ice;
                    }
                }
                System.Drawing.Imaging.EncoderParameters myEncoderParameters = new System.Drawing.Imaging.EncoderParameters();
                // The JPEG quality parameter runs from 0 to 100; higher values keep more detail
                // and give a larger file.
                myEncoderParameters.Param[0] =new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, level);
                pBitmap.Save(savePath, myImageCodecInfo, myEncoderParameters);
               return true;
            }
            catch (Exception)
            {
                // Only failures from the encoder lookup and the save land here; the finally block
                // still releases the source, the bitmap and the graphics.
                return false;
            }
            finally
            {
                originalImage.Dispose();
                pBitmap.Dispose();
                graphics.Dispose();
            }
        }
        /// <summary>
        /// Runs the same steps as the stream overload, reading the source from a path instead.
        /// </summary>
        public static bool MakeThumbnail(string originalImagePath, string savePath, int level, int width, int height, bool isScaled)
        {
            // GDI+ keeps the file open for as long as this image lives, which is why every path
            // below disposes it before leaving.
            System.Drawing.Image originalImage = System.Drawing.Image.FromFile(originalImagePath);
            if (isScaled)
            {
                int w = originalImage.Width;
                int h = originalImage.Height;
                
                // Same fit test as the stream overload: a picture already within width by height
                // returns early, so level has no effect on it.
                if (w <= width && h <= height)
                {
                    try
                    {
                        //没有超比例时直接copy
                        originalImage.Save(savePath);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                    finally
                    {
                        originalImage.Dispose();
                    }
                }

                // Compares the two scale ratios by cross-multiplying to avoid integer division; on
                // a tie the width bound is kept and the height is recomputed.
                if (w * height >= h * width)
                {                   
                    height = (h * width / w);
                }
                else
                {                    
                    // Width shrinks in proportion, for example 400x1000 into 300x300: 400*300 =
                    // 120000 is less than 1000*300 = 300000, so width becomes 400*300/1000 = 120
                    // and the output is 120x300.
                    width = (w * height / h);
                }
            }

            System.Drawing.Image pBitmap;
            try
            {
                // A zero size left by the truncating division makes this constructor throw; the
                // source is released and the exception is rethrown rather than turned into false.
                pBitmap = new System.Drawing.Bitmap(width, height);
            }
            catch
            {
                originalImage.Dispose();
                throw;
            }
            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(pBitmap);

            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            graphics.Clear(System.Drawing.Color.Transparent);
            graphics.DrawImage(originalImage, new System.Drawing.Rectangle(0, 0, width, height),
            new System.Drawing.Rectangle(0, 0, originalImage.Width, originalImage.Height), System.Drawing.GraphicsUnit.Pixel);
            try
            {
                // JPEG图片质量压缩
                System.Drawing.Imaging.ImageCodecInfo myImageCodecInfo = null;
                foreach (System.Drawing.Imaging.ImageCodecInfo ice in System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders())
                {
                    if (ice.MimeType == "image/jpeg")
                    {
                        myImageCodecInfo = ice;
                    }
                }
                System.Drawing.Imaging.EncoderParameters myEncoderParameters = new System.Drawing.Imaging.EncoderParameters();
                myEncoderParameters.Param[0] =new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, level);
                // The JPEG encoder sets the output format, whatever extension savePath carries.
                pBitmap.Save(savePath, myImageCodecInfo, myEncoderParameters);
               return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                originalImage.Dispose();
                pBitmap.Dispose();
                graphics.Dispose();
            }
        }
    }
}
