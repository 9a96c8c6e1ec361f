/*
 * Converts images to and from Base64 text: ImageToBase64 saves an Image in its own format to a
 * memory buffer and encodes the bytes, and Base64ToImage decodes a string and builds an Image over
 * a memory stream.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Drawing;
using System.IO;

namespace FormularioRegistro1
{
    public class ImagenString
    {
        public string ImageToBase64(Image imageIn)
        {

            using (MemoryStream ms = new MemoryStream())
            {
                // RawFormat keeps the source encoding, so a PNG is written back as PNG.
                imageIn.Save(ms, imageIn.RawFormat);

                byte[] imageBytes = ms.ToArray();
                return Convert.ToBase64String(imageBytes);
            }
        }

        public static Image Base64ToImage(string base64String)
        {
            byte[] imageBytes = Convert.FromBase64String(base64String);
            // The image reads from its stream while it lives, so the stream is not disposed here
            MemoryStream ms = new MemoryStream(imageBytes, 0, imageBytes.Length);
            return Image.FromStream(ms, true);
        }


    }
}
