/*
 * Integration tests that work the registration site over HTTP, as a user would. Each helper opens
 * a page, copies its hidden fields (view state), adds the named controls and the clicked button,
 * and posts the form back. The tests then check a 302 to listado.aspx or a message in the returned
 * HTML. All tests share one static HttpClient whose handler keeps cookies, so the login made once
 * in the static constructor applies to each request. Every user and surname gets a unique suffix
 * from Unico, so runs against the same database don't collide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using FormularioRegistro1;
using Xunit;

namespace FormularioRegistro1.Tests
{
    // Drives the running program (the start command) through nginx, as a browser does
    public class PaginasPruebas
    {
        /// <summary>
        /// Redirects are not followed, so tests can assert the 302 and its Location header. The
        /// handler's default cookie store carries the session cookie from the login to every later
        /// request.
        /// </summary>
        static readonly HttpClient cliente = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
        {
            BaseAddress = new Uri("http://127.0.0.1:8080/"),
            Timeout = TimeSpan.FromMinutes(5)
        };

        /// <summary>
        /// A small PNG file kept as base64. RegistraConFotoYLaBorra uploads it and expects the same
        /// bytes back in the edit page's data URI.
        /// </summary>
        static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

        // The list and the edit pages need a logged-in user: registers one and logs in once
        static PaginasPruebas()
        {
            string usuario = Unico("admin");
            // Registering a user, even with empty city and gender, must redirect to the list. The
            // same user then logs in with the same password.
            AssertVaAlListado(Enviar("FormRegistro.aspx", Registro("Admin", "Admin", "", "", usuario, "clave")));
            AssertVaAlListado(Enviar("Login.aspx", new Dictionary<string, string> { ["TextBox1"] = usuario, ["TextBox2"] = "clave", ["Button1"] = "Entrar" }));
        }

        static string Leer(string pagina)
        {
            // .Result blocks, keeping the helpers synchronous. Any status but 200 fails the
            // caller, so a protected page that redirects to Login.aspx fails here.
            HttpResponseMessage respuesta = cliente.GetAsync(pagina).Result;
            Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
            return respuesta.Content.ReadAsStringAsync().Result;
        }

        // Opens the page, then posts its form back: its hidden fields (view state) and the given fields
        static HttpResponseMessage Enviar(string pagina, Dictionary<string, string> campos, string archivo = null, string tipoArchivo = null, byte[] datos = null)
        {
            var formulario = new MultipartFormDataContent();
            // Only hidden inputs whose attributes come in exactly this order are picked up. Values
            // are HTML-decoded because the page writes them escaped, and the server expects them
            // as they were before escaping.
            foreach (Match m in Regex.Matches(Leer(pagina), "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
            {
                formulario.Add(new StringContent(WebUtility.HtmlDecode(m.Groups[2].Value)), m.Groups[1].Value);
            }
            foreach (var campo in campos)
            {
                formulario.Add(new StringContent(campo.Value), campo.Key);
            }
            if (archivo != null)
            {
                var contenido = new ByteArrayContent(datos);
                contenido.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(tipoArchivo);
                // The upload always uses the part name FileUpload1. The given content type lets
                // FotoQueNoEsJpegNiPngMuestraElMensaje send a text file that the page must refuse.
                formulario.Add(contenido, "FileUpload1", archivo);
            }
            return cliente.PostAsync(pagina, formulario).Result;
        }

        static string Html(HttpResponseMessage respuesta)
        {
            // The whole page is decoded so assertions can use text like "contraseña" as written.
            // Leer returns raw markup, which is why ListaYBusca looks for &#39;.
            return WebUtility.HtmlDecode(respuesta.Content.ReadAsStringAsync().Result);
        }

        static Dictionary<string, string> Registro(string nombre, string apellido, string ciudad, string genero, string usuario, string contraseña)
        {
            // Both registration forms use these control names. The email is built from the user
            // name, and Button1 in the post makes the page run the save button's click.
            return new Dictionary<string, string>
            {
                ["TextBox1"] = nombre, ["TextBox2"] = apellido, ["DropDownList1"] = ciudad, ["DropDownList2"] = genero,
                ["TextBox3"] = usuario, ["TextBox4"] = contraseña, ["TextBox5"] = usuario + "@correo.es", ["TextBox6"] = "600111222",
                ["Button1"] = "Guardar"
            };
        }

        static void AssertVaAlListado(HttpResponseMessage respuesta)
        {
            // Found is 302: a successful save or login redirects rather than rendering a page.
            Assert.Equal(HttpStatusCode.Found, respuesta.StatusCode);
            Assert.EndsWith("listado.aspx", respuesta.Headers.Location.ToString());
        }

        static string Registrar(string pagina, Dictionary<string, string> campos, string archivo = null, string tipo = null, byte[] datos = null)
        {
            AssertVaAlListado(Enviar(pagina, campos, archivo, tipo, datos));
            // The new id is found by searching the user name in TextBox20. Single fails the test
            // unless exactly one row matches.
            return Ids(Buscar(new Dictionary<string, string> { ["TextBox20"] = campos["TextBox3"] })).Single();
        }

        static string Buscar(Dictionary<string, string> campos)
        {
            // Button2 in the post makes the list page run its search.
            campos["Button2"] = "Buscar";
            return Html(Enviar("listado.aspx", campos));
        }

        // The ids of the grid's rows, from their links to the edit form
        static List<string> Ids(string html)
        {
            // The ids are kept in page order, so ListaYBusca can assert the exact order of the
            // grid's rows.
            return Regex.Matches(html, @"FormRegistro1\.aspx\?id=(\d+)").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        }

        static List<string> Celdas(string html, string id)
        {
            // The lazy match stops at the first </tr> after this id's link. For example, cells[0]
            // is the link cell, cells[1] to cells[6] are id, name, surname, city, gender and user,
            // and cells[7] is the stored password.
            string fila = Regex.Match(html, "<tr>\\s*<td><a href=\"FormRegistro1\\.aspx\\?id=" + id + "\">.*?</tr>", RegexOptions.Singleline).Value;
            return Regex.Matches(fila, "<td>(.*?)</td>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        }

        static string Unico(string prefijo)
        {
            // Takes the first ten hex digits of a new GUID, so "ana" becomes a 13-character name
            // that no earlier run has used.
            return prefijo + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        [Fact]
        public void CryptoResponde()
        {
            Assert.Contains("<form method=\"post\" action=\"Crypto.aspx\" id=\"form1\">", Leer("Crypto.aspx"));
        }

        [Fact]
        public void LoginConContraseñaCifrada()
        {
            string usuario = Unico("ana");
            Registrar("FormRegistro.aspx", Registro("Ana", "López", "Madrid", "Mujer", usuario, "secreta"));

            // The right password must redirect to the list. A wrong password for this user and an
            // unknown user must both show the same failure message.
            AssertVaAlListado(Enviar("Login.aspx", new Dictionary<string, string> { ["TextBox1"] = usuario, ["TextBox2"] = "secreta", ["Button1"] = "Entrar" }));
            foreach (var (intento, contraseña) in new[] { (usuario, "otra"), (Unico("nadie"), "secreta") })
            {
                string html = Html(Enviar("Login.aspx", new Dictionary<string, string> { ["TextBox1"] = intento, ["TextBox2"] = contraseña, ["Button1"] = "Entrar" }));
                Assert.Contains("<div id=\"mensajer\" style=\"Display:block\">Usuario y/o contraseña incorrectos. Vuelva a intentarlo</div>", html);
            }
        }

        [Fact]
        public void ListaYBusca()
        {
            string apellido = Unico("Apellido");
            string id1 = Registrar("FormRegistro.aspx", Registro("Eva", apellido, "Madrid", "Mujer", Unico("eva"), "clave1"));
            string id2 = Registrar("FormRegistro.aspx", Registro("Juan", apellido, "Bilbao", "Hombre", Unico("juan"), "clave2"));

            // This client has no cookies, so both protected pages must redirect it to Login.aspx.
            var anonimo = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = cliente.BaseAddress };
            foreach (string pagina in new[] { "listado.aspx", "FormRegistro1.aspx?id=" + id1 })
            {
                Assert.EndsWith("Login.aspx", anonimo.GetAsync(pagina).Result.Headers.Location.ToString());
            }

            string todo = Leer("listado.aspx");
            Assert.Contains(id1, Ids(todo));
            Assert.Contains(id2, Ids(todo));
            // "%" is the value of the all-cities option, and the search below sends it as a
            // wildcard for city and gender.
            Assert.Contains("<option value=\"%\">Todas las ciudades</option>", todo);
            Assert.Contains("<option value=\"Zaragoza\">Zaragoza</option>", todo);
            // Leer does not decode, so the quotes in the page's script appear escaped as &#39;.
            Assert.Contains("location.href = &#39;FormRegistro1.aspx&#39;", todo);

            string porId = Buscar(new Dictionary<string, string> { ["TextBox10"] = id1, ["DropDownList1"] = "%", ["DropDownList2"] = "%" });
            Assert.Equal(new[] { id1 }, Ids(porId));
            Assert.Contains("<div id=\"mensajev\" style=\"Display:block\">Mostrando resultados</div>", porId);

            List<string> porCiudadYGenero = Ids(Buscar(new Dictionary<string, string> { ["DropDownList1"] = "Bilbao", ["DropDownList2"] = "Hombre" }));
            Assert.Contains(id2, porCiudadYGenero);
            Assert.DoesNotContain(id1, porCiudadYGenero);

            // Both users share the unique surname, and Assert.Equal also checks order, so the grid
            // must list id1 before id2.
            Assert.Equal(new[] { id1, id2 }, Ids(Buscar(new Dictionary<string, string> { ["TextBox20"] = apellido })));

            string noEntero = Buscar(new Dictionary<string, string> { ["TextBox10"] = "uno" });
            Assert.Contains("<div id=\"mensajer\" style=\"Display:block\">El valor introducido no es un entero, vuelva a intentarlo</div>", noEntero);

            // Button3 (reload) must also answer with a redirect to the list.
            AssertVaAlListado(Enviar("listado.aspx", new Dictionary<string, string> { ["Button3"] = "Recargar" }));
        }

        [Fact]
        public void RegistraYEdita()
        {
            string usuario = Unico("luis");
            string id = Registrar("FormRegistro.aspx", Registro("Luis", "Gil", "Sevilla", "Hombre", usuario, "clave"));

            // The list shows the password cell encrypted with the same secret the tests use, so
            // decrypting it must give the typed password.
            string cifrada = Celdas(Buscar(new Dictionary<string, string> { ["TextBox20"] = usuario }), id)[7];
            Assert.NotEqual("clave", cifrada);
            Assert.Equal("clave", Crypto.DecryptStringAES(cifrada, "<shared-secret>"));

            string edicion = Leer("FormRegistro.aspx?id=" + id);
            // The edit form fills TextBox4 with the decrypted password and preselects the saved
            // city.
            Assert.Contains("value=\"clave\" name=\"TextBox4\"", edicion);
            Assert.Contains("<option selected=\"selected\" value=\"Sevilla\">", edicion);
            Assert.Contains("value=\"Luis\"", Leer("FormRegistro1.aspx?id=" + id));

            // Posting to FormRegistro.aspx with ?id= updates that row instead of adding one: the
            // search still finds the same id, now with the new values.
            AssertVaAlListado(Enviar("FormRegistro.aspx?id=" + id, Registro("Luis Miguel", "Gil", "Valencia", "Hombre", usuario, "nueva")));
            List<string> celdas = Celdas(Buscar(new Dictionary<string, string> { ["TextBox20"] = usuario }), id);
            Assert.Equal(new[] { id, "Luis Miguel", "Gil", "Valencia", "Hombre", usuario }, celdas.Skip(1).Take(6));
            Assert.Equal("nueva", Crypto.DecryptStringAES(celdas[7], "<shared-secret>"));
        }

        [Fact]
        public void RegistraConFotoYLaBorra()
        {
            // Goes four folders up from the test binaries to reach src/Imagen, so the file count
            // only works when the tests run from their usual output folder.
            string imagenes = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "src", "Imagen");
            int ficheros = Directory.GetFiles(imagenes).Length;
            Dictionary<string, string> rosa = Registro("Rosa", "Sanz", "Valencia", "Mujer", Unico("rosa"), "clave");
            string id = Registrar("FormRegistro1.aspx", rosa, "foto.png", "image/png", Png);
            AssertVaAlListado(Enviar("FormRegistro1.aspx?id=" + id, rosa, "foto.png", "image/png", Png));
            // Both the registration and the edit upload store a file, hence two. xUnit runs the
            // tests of one class one at a time, so no other test here adds files between the two
            // counts.
            Assert.Equal(ficheros + 2, Directory.GetFiles(imagenes).Length);

            string edicion = Leer("FormRegistro1.aspx?id=" + id);
            Assert.Contains("value=\"Rosa\"", edicion);
            // The edit page shows each photo in a div tarjetaN as a data URI. N, captured here, is
            // the image id that the delete call needs.
            Match tarjeta = Regex.Match(edicion, "<div id=tarjeta(\\d+) [^>]*><img [^>]*src=\"data:image/png;base64," + Regex.Escape(Convert.ToBase64String(Png)) + "\"");
            Assert.True(tarjeta.Success);

            var json = new StringContent("{\"id_imagen\": " + tarjeta.Groups[1].Value + "}", Encoding.UTF8, "application/json");
            // BorradorFotos is called as a JSON page method, and ASP.NET wraps its return value in
            // a "d" property.
            Assert.Equal("{\"d\":\"Imagen borrada correctamente\"}", cliente.PostAsync("FormRegistro1.aspx/BorradorFotos", json).Result.Content.ReadAsStringAsync().Result);
            // The trailing space keeps card 12 from matching card 123.
            Assert.DoesNotContain("<div id=tarjeta" + tarjeta.Groups[1].Value + " ", Leer("FormRegistro1.aspx?id=" + id));
        }

        [Fact]
        public void FotoQueNoEsJpegNiPngMuestraElMensaje()
        {
            string html = Html(Enviar("FormRegistro1.aspx", Registro("Pedro", "Ruiz", "", "", Unico("pedro"), "clave"), "nota.txt", "text/plain", Encoding.UTF8.GetBytes("hola")));
            Assert.Contains("<div id=\"mensajer\" style=\"Display:block\">Estado: Solo se aceptan imagenes en formato JPEG o PNG!</div>", html);
            // The refused file keeps the form on the page (200, not a redirect), still filled in,
            // with the password kept in TextBox4.
            Assert.Contains("value=\"clave\" name=\"TextBox4\"", html);
        }

        [Fact]
        public void ContraseñaVaciaMuestraElMensaje()
        {
            foreach (string pagina in new[] { "FormRegistro.aspx", "FormRegistro1.aspx" })
            {
                // An empty password must be refused on both forms with a 200 and the message, not
                // a 302.
                HttpResponseMessage respuesta = Enviar(pagina, Registro("Sin", "Clave", "", "", Unico("sinclave"), ""));
                Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
                Assert.Contains("<div id=\"mensajer\" style=\"Display:block\">La contraseña no puede estar vacía</div>", Html(respuesta));
            }
        }
    }
}
