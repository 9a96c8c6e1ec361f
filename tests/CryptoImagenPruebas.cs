/*
 * Unit tests that call the Crypto string cipher and ImagenString's image conversion directly, with
 * no web server. They check round trips, that a wrong secret never gives the text back, that empty
 * input is rejected, and that a PNG keeps its size and a pixel's colour through base64.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using FormularioRegistro1;
using Xunit;

namespace FormularioRegistro1.Tests
{
    public class CryptoImagenPruebas
    {
        [Fact]
        public void CifraYDescifraDosTextos()
        {
            foreach (string texto in new[] { "secreta", "Contraseña con ñ, espacios y 123" })
            {
                string cifrado = Crypto.EncryptStringAES(texto, "<shared-secret>");
                Assert.NotEqual(texto, cifrado);
                Assert.Equal(texto, Crypto.DecryptStringAES(cifrado, "<shared-secret>"));
            }
        }

        [Fact]
        public void OtroSecretoNoDescifra()
        {
            string cifrado = Crypto.EncryptStringAES("secreta", "uno");
            string descifrado = null;
            try
            {
                // A wrong secret may throw CryptographicException or decrypt to other text. The
                // test accepts either, with null standing for the throw, and fails only if the
                // original comes back.
                descifrado = Crypto.DecryptStringAES(cifrado, "otro");
            }
            catch (CryptographicException)
            {
            }
            Assert.NotEqual("secreta", descifrado);
        }

        [Fact]
        public void TextoOSecretoVacioLanzaArgumentNullException()
        {
            Assert.Throws<ArgumentNullException>(() => Crypto.EncryptStringAES("", "secreto"));
            Assert.Throws<ArgumentNullException>(() => Crypto.EncryptStringAES("texto", ""));
            Assert.Throws<ArgumentNullException>(() => Crypto.DecryptStringAES("", "secreto"));
            // The ciphertext here comes from a valid encryption, so the empty secret is the only
            // possible cause of the exception.
            Assert.Throws<ArgumentNullException>(() => Crypto.DecryptStringAES(Crypto.EncryptStringAES("texto", "secreto"), ""));
        }

        [Fact]
        public void ImagenABase64YVuelta()
        {
            var png = new MemoryStream();
            using (var mapa = new Bitmap(3, 2))
            {
                // PNG is lossless, so this exact ARGB value must come back unchanged at (2, 1)
                // after the round trip.
                mapa.SetPixel(2, 1, Color.FromArgb(255, 10, 200, 30));
                mapa.Save(png, ImageFormat.Png);
            }
            string base64 = new ImagenString().ImageToBase64(Image.FromStream(png));

            using (var imagen = (Bitmap)ImagenString.Base64ToImage(base64))
            {
                Assert.Equal(new Size(3, 2), imagen.Size);
                Assert.Equal(Color.FromArgb(255, 10, 200, 30).ToArgb(), imagen.GetPixel(2, 1).ToArgb());
            }
        }
    }
}
