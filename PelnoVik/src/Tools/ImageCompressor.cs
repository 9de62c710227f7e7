/*
 * Shrinks images so that their longer side fits a configured limit, and can encode the result as
 * base64 JPEG text. Both the file and the MemoryStream routes load the image in performCompress,
 * which passes it to resizeImage. compressImageToString then encodes the result through
 * stringEncodeImage and disposes the image. compressImageToImage hands the Image back instead, and
 * the caller then owns it and must dispose it.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace PelnoVik.Tools
{
    public class ImageCompressor
    {
        /// <summary>
        /// Fallback limit used when the config has no Image/maxSize entry.
        /// </summary>
        protected static int maxImageSize = 400;

        /// <summary>
        /// Linear search for an exact MIME type match, returning null when no installed encoder has
        /// it.
        /// </summary>
        private static ImageCodecInfo getEncoderInfo(string mimeType)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();

            for (int j = 0; j < codecs.Length; j++)
                if (codecs[j].MimeType == mimeType)
                    return codecs[j];

            return null;
        }

        /// <summary>
        /// Returns the same object when both sides are below the limit; a side exactly equal to it
        /// still goes through resizing. Otherwise it divides by longer side / limit. For example,
        /// 1200x800 with a limit of 400 gives ratio 3 and 400x266, with 266.67 truncated. 300x900
        /// gives ratio 2.25 and 133x400. Callers compare references to tell whether a new Bitmap
        /// was made.
        /// </summary>
        protected static Image resizeImage(Image image)
        {
            int maxSize = Config.get("Image", "maxSize", maxImageSize);
            if (image.Width < maxSize && image.Height < maxSize)
            {
                return image;
            }

            Debug.writeLine("MaxSize of Compressed Image (w or h): " + maxSize, ErrorLevel.Information);
                                               
            double ratio;
            if (image.Width > image.Height)
            {
                ratio = (double)image.Width / maxSize;
            }
            else
            {
                ratio = (double)image.Height / maxSize;
            }
            Size newSize = new Size((int)(image.Width / ratio), (int)(image.Height / ratio));
            Debug.writeLine("Compressed Image Dimentions: " + newSize.Width + " x " + newSize.Height, ErrorLevel.Information);

            return new Bitmap(image, newSize);
        }

        public static string compressImageToString(string filename)
        {
            return compressImageToString(new FileInfo(filename));
        }

        public static string compressImageToString(FileInfo fileInfo)
        {
            // Only the string leaves this method, so the intermediate image is disposed once it
            // has been encoded.
            using (Image image = compressImageToImage(fileInfo))
                return stringEncodeImage(image);
        }

        public static string compressImageToString(MemoryStream fileContent)
        {
            using (Image image = compressImageToImage(fileContent))
                return stringEncodeImage(image);
        }

        protected static Image performCompress(FileInfo fileInfo)
        {
            Image image = Image.FromFile(fileInfo.FullName);
            Debug.writeLine("Start Compress Image: " + fileInfo.FullName, ErrorLevel.Information);
            Debug.writeLine("Uncompressed Image Dimentions: " + image.Width + " x " + image.Height, ErrorLevel.Information);
            Debug.writeLine("Umcompressed Image File Size: " + (fileInfo.Length / 1024) + "KByte", ErrorLevel.Information);
            Image resized = resizeImage(image);
            // The loaded image keeps its file locked until it is disposed.
            if (resized != image) image.Dispose();
            return resized;
        }

        /// <summary>
        /// Image.FromStream needs its stream to stay open while the image is in use. The caller
        /// therefore keeps content alive until the returned image is disposed.
        /// </summary>
        protected static Image performCompress(MemoryStream content)
        {
            Image image = Image.FromStream(content);
            Debug.writeLine("Start Compress Image: MemoryStream", ErrorLevel.Information);
            Debug.writeLine("Uncompressed Image Dimentions: " + image.Width + " x " + image.Height, ErrorLevel.Information);
            Debug.writeLine("Umcompressed Image File Size: " + (content.Length / 1024) + "KByte", ErrorLevel.Information);
            return resizeImage(image);
        }


        /// <summary>
        /// Saves as JPEG at quality 100 with a color-depth parameter of 8. The stream starts at 0,
        /// so the logged size is the number of bytes written in whole kilobytes: 51200 bytes logs
        /// as 50.
        /// </summary>
        protected static string stringEncodeImage(Image image)
        {
            EncoderParameters encoderParameters;
            ImageCodecInfo codecInformation;

            // Create an EncoderParameters object.
            // An EncoderParameters object has an array of EncoderParameter
            // objects.
            encoderParameters = new EncoderParameters(2);
            encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
            encoderParameters.Param[1] = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, 8L);

            codecInformation = getEncoderInfo("image/jpeg");

            MemoryStream stream = new MemoryStream();
            long startPosition = stream.Position;
            image.Save(stream, codecInformation, encoderParameters);
            long endPosition = stream.Position;
            Debug.writeLine("Compressed Image File Size: " + ((endPosition - startPosition) / 1024) + "KByte", ErrorLevel.Information);
            return Convert.ToBase64String(stream.ToArray());
        }

        public static Image compressImageToImage(FileInfo fileInfo)
        {
            return performCompress(fileInfo);
        }

        public static Image compressImageToImage(MemoryStream content)
        {
            return performCompress(content);
        }

    }
}
