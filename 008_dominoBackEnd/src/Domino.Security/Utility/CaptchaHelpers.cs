/*
 * Produces a numeric captcha. A random four-digit salt is drawn as distorted text in a 230×60
 * bitmap, and separately the salt is RSA-encrypted together with the current time into a
 * dash-separated hex token. CaptchaImageResult runs one round per request: CreateSalt, then
 * GetCaptchaImage and Encrypt on the same salt, then the token goes into a cookie and the image is
 * written as JPEG. Decrypt turns a token back into its "salt,time" text using a key container
 * whose name is a resource string plus today's date, so it opens the key Encrypt used only on the
 * same day. The drawing helpers share one Graphics and depend on the order GetCaptchaImage calls
 * them in.
 */
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Security.Cryptography;
using System.Web;
using System.Web.Mvc;
using Color = System.Drawing.Color;
using Image = System.Drawing.Image;
using Point = System.Drawing.Point;

namespace Domino.Security.Utility
{
    public static class CaptchaHelpers
    {
        /// <summary>
        /// Light grey fill that CreateGraphics clears the canvas to before anything is drawn.
        /// </summary>
        private static readonly Color ColorBackground = Color.FromArgb(0xEF, 0xEF, 0xEF);

        public static int CreateSalt()
        {
            using (var rng = new RNGCryptoServiceProvider())
            {
                var bytes = new byte[4];
                rng.GetBytes(bytes);
                // The modulo keeps the salt in 1000..9998: a raw value of 9000 gives 9000 % 8999 =
                // 1, so the salt is 1001.
                return 1000 + (int)(BitConverter.ToUInt32(bytes, 0) % 8999);
            }
        }

        public static string Encrypt(int salt)
        {
            // The container name changes with the calendar date, and ToString follows the current
            // culture, so Decrypt must run on the same day and culture to rebuild the same name.
            string dateString = ResourceStrings.GetString(1313693784) + DateTime.Now.Date.ToString();
            // The plaintext is the salt and the full local time joined by a comma, and that is
            // what Decrypt returns.
            return string.Format("{0},{1}", salt, DateTime.Now).Encrypt(dateString);
        }

        private static string Encrypt(this string stringToRncrypt, string keyContainerName)
        {
            if (String.IsNullOrEmpty(stringToRncrypt)) throw new ArgumentException("An empty string value cannot be encrypted.");
            if (String.IsNullOrEmpty(keyContainerName)) throw new ArgumentException("Cannot encrypt using an empty key.  Please supply an encryption key.");

            CspParameters cspp = new CspParameters { KeyContainerName = keyContainerName };
            // With a named container and PersistKeyInCsp, the key pair stays stored under that
            // name, so Decrypt with the same name opens the same keys instead of a new pair.
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(cspp) { PersistKeyInCsp = true };
            // The true argument selects OAEP padding, and BitConverter.ToString writes each
            // ciphertext byte as two hex digits joined by dashes, which is the exact form Decrypt
            // splits on.
            return BitConverter.ToString(rsa.Encrypt(System.Text.Encoding.UTF8.GetBytes(stringToRncrypt), true));
        }

        public static string Decrypt(string token)
        {
            // A null or empty token returns null before it reaches the argument checks of the
            // private overload.
            if (string.IsNullOrEmpty(token)) return null;
            string dateString = ResourceStrings.GetString(1313693784) + DateTime.Now.Date.ToString();
            return token.Decrypt(dateString);
        }

        private static string Decrypt(this string stringToDecrypt, string keyContainerName)
        {
            if (String.IsNullOrEmpty(stringToDecrypt)) throw new ArgumentException("An empty string value cannot be encrypted.");
            if (String.IsNullOrEmpty(keyContainerName)) throw new ArgumentException("Cannot decrypt using an empty key.  Please supply a decryption key.");
            var cspp = new CspParameters { KeyContainerName = keyContainerName };
            var rsa = new RSACryptoServiceProvider(cspp) { PersistKeyInCsp = true };
            // Reverses BitConverter.ToString: "0A-FF" splits into "0A" and "FF", which parse as
            // bytes 10 and 255. Any piece that is not hex throws FormatException.
            var decryptArray = Array.ConvertAll(stringToDecrypt.Split(new string[] { "-" }, StringSplitOptions.None), val => Convert.ToByte(byte.Parse(val, NumberStyles.HexNumber)));
            // The OAEP flag must match Encrypt. A different container key or altered bytes make
            // this call throw CryptographicException.
            var bytesDecrypted = rsa.Decrypt(decryptArray, true);
            return System.Text.Encoding.UTF8.GetString(bytesDecrypted);
        }

        public static Bitmap GetCaptchaImage(int salt)
        {
            // The NumberToText extension turns the salt into text, and that text, not the bare
            // digits, is what gets drawn.
            string id = salt.NumberToText(Language.English, NumberSequenceType.Serial);
            var bitmap = new Bitmap(230, 60, PixelFormat.Format32bppArgb);
            Font font = new Font("Comic Sans MS", 10);
            Graphics graphics = CreateGraphics(bitmap);
            StringFormat format = CreateStringFormat();
            GraphicsPath path = CreateText(id, format, font, graphics);
            // The outline is drawn before DropWave, so the text is warped, while the circles from
            // AddIotas come afterwards and stay undistorted.
            AddImpurity(graphics, path);
            DropWave(bitmap);
            AddIotas(graphics);
            DrawImage(bitmap, graphics);
            font.Dispose();
            graphics.Dispose();
            // The caller owns the returned bitmap and releases it through CleanImage.
            return bitmap;
        }

        public static void CleanImage(this Bitmap image)
        {
            image.Dispose();
        }

        private static Graphics CreateGraphics(Bitmap bitmap)
        {
            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.PageUnit = GraphicsUnit.Pixel;
            graphics.SmoothingMode = SmoothingMode.HighQuality;
            graphics.Clear(ColorBackground);
            return graphics;
        }

        private static StringFormat CreateStringFormat()
        {
            var stringFormat = new StringFormat();
            // National digits come from the fa-IR culture, and the text is laid out right to left,
            // centred both ways in the layout rectangle.
            var lcid = new CultureInfo("fa-IR").LCID;
            stringFormat.SetDigitSubstitution(lcid, StringDigitSubstitute.National);
            stringFormat.Alignment = StringAlignment.Center;
            stringFormat.LineAlignment = StringAlignment.Center;
            stringFormat.FormatFlags = StringFormatFlags.DirectionRightToLeft;
            return stringFormat;
        }

        private static GraphicsPath CreateText(string id, StringFormat stringFormat, Font font, Graphics graphics)
        {
            var path = new GraphicsPath();
            // Converts the font size from points to pixels: at 96 DPI a 10-point font gives 96 ×
            // 10 / 72 ≈ 13.3 pixels. The layout rectangle matches the bitmap.
            path.AddString(id, font.FontFamily, (int)font.Style, graphics.DpiY * font.SizeInPoints / 72, new Rectangle(0, 0, 230, 60), stringFormat);
            return path;
        }

        private static void AddImpurity(Graphics graphics, GraphicsPath path)
        {
            var random = new Random();
            // Random.Next excludes its upper bound, so each channel is 0..99, which gives a dark
            // outline on the light background.
            Pen pen = new Pen(Color.FromArgb(random.Next(00, 100), random.Next(00, 100), random.Next(00, 100)));
            graphics.DrawPath(pen, path);
        }

        private static void DropWave(Bitmap target)
        {
            var random = new Random();
            // The offset lies in -10..9, and its sign and size set the direction and depth of the
            // wave.
            int offset = random.Next(-10, 10);
            // Pixels are read from this snapshot so that pixels already moved in target are never
            // read back as sources.
            var bitmap = (Bitmap)target.Clone();

            try
            {
                for (int i = 0; i < 60; i++)
                {
                    for (int j = 0; j < 230; j++)
                    {
                        // Pixel (j, i) samples a source shifted by offset·sin(πi/64) across and
                        // offset·cos(πj/64) down. With offset 5 at row 32, sin(π/2) = 1, so
                        // sourceX = j + 5, and at column 0 cos 0 = 1, so sourceY = i + 5.
                        var sourceX = (int)(j + offset * Math.Sin(Math.PI * i / 64));
                        var sourceY = (int)(i + offset * Math.Cos(Math.PI * j / 64));
                        // Out-of-range coordinates are not clamped to the edge but reset to 0, so
                        // those pixels copy from the first column or row.
                        if (sourceX < 0 || sourceX >= 230) sourceX = 0;
                        if (sourceY < 0 || sourceY >= 60) sourceY = 0;
                        target.SetPixel(j, i, bitmap.GetPixel(sourceX, sourceY));
                    }
                }
            }
            finally
            {
                if (bitmap != null) ((IDisposable)bitmap).Dispose();
            }
        }

        private static void AddIotas(Graphics graphics)
        {
            var random = new Random();
            var pen = new Pen(Color.FromArgb(random.Next(00, 100), random.Next(00, 100), random.Next(00, 100)));
            // The loop runs for i = 1..9, drawing nine circles, and the pen's initial colour is
            // replaced before the first one.
            for (int i = 1; i < 10; i++)
            {
                pen.Color = Color.FromArgb(random.Next(0, 255), random.Next(0, 255), random.Next(0, 255));
                var r = random.Next(0, 76);
                var x = random.Next(0, 230);
                var y = random.Next(0, 60);
                // DrawEllipse takes a box of width and height r, so (x, y) is the box's
                // lower-right corner and circles can run off the top or left edge.
                var xCenter = x - r;
                var yCenter = y - r;
                graphics.DrawEllipse(pen, xCenter, yCenter, r, r);
            }
        }

        private static void DrawImage(Bitmap bitmap, Graphics graphics)
        {
            graphics.DrawImage(bitmap, new Point(0, 0));
            graphics.Flush();
        }
    }
    public class CaptchaImageResult : ActionResult
    {
        public CaptchaImageResult()
        {
        }

        public override void ExecuteResult(System.Web.Mvc.ControllerContext context)
        {
            var salt = CaptchaHelpers.CreateSalt();
            var image = CaptchaHelpers.GetCaptchaImage(salt);
            // Image and token are built from the same salt, which is what ties the picture to the
            // cookie.
            var token = CaptchaHelpers.Encrypt(salt);

            var captchaToken = new HttpCookie("captchastring") { Value = token };
            HttpContext.Current.Response.Cookies.Add(captchaToken);

            HttpResponseBase response = context.HttpContext.Response;
            // The content type and the Save format are both JPEG, and the bitmap is disposed only
            // after it has been written.
            response.ContentType = "image/jpeg";
            image.Save(response.OutputStream, ImageFormat.Jpeg);
            image.CleanImage();
        }
    }
}
