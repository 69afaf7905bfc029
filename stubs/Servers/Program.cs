/*
 * Stand-in for the servers the app calls, which can't be reached from here. Requests arrive as
 * /{host}/{path} (the app's ServerSettings rewrites https://host/path to this address):
 * - www.san.gva.es: the consultas page (Liferay token, edition input) and its portlet actions,
 *   computed from data/site.json: personal file, situación laboral, lista operativa, contratos,
 *   and the pages that a browser goes through to the search by DNI and surname.
 *   Each client keeps a session (cookie JSESSIONID); each visit to the page gives the session a new
 *   token that replaces the one before, and a post with any other token gets 403.
 * - www.gva.es: the public-employment search; www2.san.gva.es: the check page.
 * - Any other GET serves data/files/{host}/{path}.
 */
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
var dataDir = Path.Combine(AppContext.BaseDirectory, "data");
var site = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "site.json")));
string instance = (string)site["instance"];
var tokens = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();
var inv = CultureInfo.InvariantCulture;

// Letters go as they are (UTF-8); only what HTML needs is escaped.
string Enc(string s) => s?.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&#39;");
string Portlet(string field) => "_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_" + field;
IEnumerable<JsonNode> Personas() => site["personas"].AsArray();
IEnumerable<JsonNode> Puestos(JsonNode p) => p["puestos"].AsArray();
string CategoriaDesc(string cod) => (string)site["categorias"][cod];
string DepartamentoDesc(string cod) => (string)site["departamentos"][cod];
string TurnoDesc(string cod) => (string)site["turnos"][cod];
decimal Total(JsonNode puesto) => puesto["baremacion"].AsObject().Sum(x => (decimal)x.Value);
string Puntos(decimal d) => d.ToString("0.000", inv);

// The people listed for one edition, category, shift and department, best points first; a
// person's position is their place in this list.
List<(JsonNode persona, JsonNode puesto)> Lista(string edicion, string categoria, string turno, string departamento) =>
    Personas().Where(p => (string)p["edicion"] == edicion)
        .SelectMany(p => Puestos(p).Select(q => (persona: p, puesto: q)))
        .Where(x => (string)x.puesto["categoria"] == categoria && (string)x.puesto["turno"] == turno
            && x.puesto["departamentos"].AsArray().Any(d => (string)d == departamento))
        .OrderByDescending(x => Total(x.puesto)).ThenBy(x => (string)x.persona["nombre"]).ToList();

// The edition the site lists as current: an edition code such as "32.0" is edition 32.
string Edicion(string cod) => (cod ?? "").Split('.')[0];

// Month names as the site and the app write them: upper-case Spanish ("DICIEMBRE").
var es = CultureInfo.GetCultureInfo("es-ES");
string MesNombre(int mes) => es.DateTimeFormat.GetMonthName(mes).ToUpper(es);
DateTime MesActual() => new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

string Page(string body) => "<!DOCTYPE html><html><head><title>Consultas</title></head><body>" + body + "</body></html>";
string Row(params string[] cells) => "<tr>" + string.Concat(cells.Select(c => "<td>" + c + "</td>")) + "</tr>";

string Ficha(string edicion, string dni, string apellido)
{
    var persona = Personas().FirstOrDefault(p => (string)p["edicion"] == edicion
        && string.Equals((string)p["dni"], dni?.Trim(), StringComparison.OrdinalIgnoreCase)
        && ((string)p["nombre"]).StartsWith((apellido ?? "").Trim(), StringComparison.OrdinalIgnoreCase)
        && !string.IsNullOrWhiteSpace(apellido));
    if (persona == null)
        return Page("<section id=\"portlet_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "\"><p>NO SE ENCUENTRA LA INFORMACI&Oacute;N SOLICITADA</p></section>");
    var parrafos = new StringBuilder();
    var tablas = new StringBuilder();
    foreach (var puesto in Puestos(persona))
    {
        string categoria = (string)puesto["categoria"], turno = (string)puesto["turno"];
        parrafos.Append("<p><b>Categor&iacute;a</b> " + Enc(CategoriaDesc(categoria)) + " <b>Turno:</b> " + Enc(TurnoDesc(turno)) + "</p>");
        tablas.Append("<table>" + Row("Situaci&oacute;n", Enc((string)puesto["situacion"])) + "</table>");
        tablas.Append("<table>" + Row("Baremaci&oacute;n", "Puntos"));
        foreach (var b in puesto["baremacion"].AsObject())
            tablas.Append(Row(Enc(b.Key), Puntos((decimal)b.Value)));
        tablas.Append(Row("TOTAL", Puntos(Total(puesto))) + "</table>");
        tablas.Append("<table>" + Row("Departamento", "Posici&oacute;n"));
        foreach (string d in puesto["departamentos"].AsArray().Select(d => (string)d))
        {
            var lista = Lista(edicion, categoria, turno, d);
            tablas.Append(Row(d, (lista.FindIndex(x => x.puesto == puesto) + 1) + " / " + lista.Count));
        }
        tablas.Append("</table>");
    }
    return Page("<section id=\"portlet_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "\"><div><div>Bolsa de trabajo</div><div><div>"
        + "<p>Consulta de candidatos inscritos</p><p>" + Enc((string)persona["nombre"]) + "<br/>DNI:" + Enc((string)persona["dni"]) + "</p>"
        + parrafos + "</div></div></div></section>" + tablas);
}

// Rows of the list between two positions: "Posición", "Nombre", "Situación", "Categoría",
// "Departamento" (where the person works, if active).
string Situacion(IFormCollection f)
{
    string categoria = f[Portlet("categoriaCod")], turno = f[Portlet("turnoCod")], departamento = f[Portlet("departamentoCod")];
    int.TryParse(f[Portlet("posicionInicial")], out int inicial);
    int.TryParse(f[Portlet("posicionFinal")], out int final);
    var lista = Lista(Edicion(f[Portlet("codSituacion")]), categoria, turno, departamento);
    var html = new StringBuilder("<table><tr><th>Situaci&oacute;n laboral</th></tr>" + Row("Baremaci&oacute;n"));
    for (int i = Math.Max(inicial, 1); i <= Math.Min(final, lista.Count); i++)
    {
        var (persona, puesto) = lista[i - 1];
        string destino = (string)puesto["destino"];
        html.Append(Row("Posici&oacute;n: " + i, "Nombre: " + Enc((string)persona["nombre"]), "Situaci&oacute;n: " + Enc((string)puesto["situacion"]),
            "Categor&iacute;a: " + Enc(CategoriaDesc(categoria)), "Departamento: " + Enc(destino == null ? "" : DepartamentoDesc(destino))));
    }
    return Page(html + "</table>");
}

string ListaOperativa(IFormCollection f)
{
    string categoria = f[Portlet("categoriaCod")], turno = f[Portlet("turnoCod")], departamento = f[Portlet("departamentoCod")];
    int.TryParse(f[Portlet("posicionInicial")], out int inicial);
    int.TryParse(f[Portlet("posicionFinal")], out int final);
    var lista = Lista(Edicion(f[Portlet("codedicion")]), categoria, turno, departamento);
    var html = new StringBuilder("<table>" + Row("Posici&oacute;n:", "Nombre:", "Puntos:"));
    for (int i = Math.Max(inicial, 1); i <= Math.Min(final, lista.Count); i++)
        html.Append(Row("Posici&oacute;n:&nbsp;" + i, "Nombre: " + Enc((string)lista[i - 1].persona["nombre"]), "Puntos: " + Puntos(Total(lista[i - 1].puesto)).TrimStart('0')));
    return Page(html + "</table>");
}

// The contracts that started in the month (by name) and year asked for, in one category; shift,
// kind and working day go as codes. A contract's "mes" counts months from the current one, so the
// data stays as recent on whatever day it runs.
string Contratos(IFormCollection f)
{
    string categoria = f[Portlet("categoria")];
    int mes = Enumerable.Range(1, 12).FirstOrDefault(m => MesNombre(m) == f[Portlet("mes")]);
    int.TryParse(f[Portlet("any")], out int anyo);
    string edicion = Edicion(f[Portlet("codedicion")]);
    var html = new StringBuilder("<table>" + Row("Nombre:", "Turno:", "Categor&iacute;a:", "Departamento:", "Posici&oacute;n:", "Fecha inicio:", "Fecha fin", "Tipo de nombramiento:", "Breve:", "Jornada:"));
    foreach (var c in site["contratos"].AsArray())
    {
        var inicio = MesActual().AddMonths((int)c["mes"]).AddDays((int)c["dia"] - 1);
        if ((string)c["categoria"] != categoria || inicio.Month != mes || inicio.Year != anyo) continue;
        var persona = Personas().First(p => (string)p["dni"] == (string)c["dni"]);
        string turno = (string)c["turno"], departamento = (string)c["departamento"];
        int posicion = Lista(edicion, categoria, turno, departamento).FindIndex(x => x.persona == persona) + 1;
        html.Append(Row("Nombre: " + Enc((string)persona["nombre"]), "Turno: " + Enc(turno), "Categor&iacute;a: " + Enc(CategoriaDesc(categoria)),
            "Departamento: " + Enc(DepartamentoDesc(departamento)), "Posici&oacute;n: " + (posicion == 0 ? "(null)" : posicion.ToString()),
            "Fecha inicio: " + inicio.ToString("dd/MM/yyyy"), inicio.AddDays((int)c["dias"] - 1).ToString("dd/MM/yyyy"),
            "Tipo de nombramiento: " + Enc((string)c["tipo"]), "Breve: " + Enc((string)c["breve"]), "Jornada: " + Enc((string)c["jornada"])));
    }
    return Page(html + "</table>");
}

// The public-employment search: calls whose title holds the text, of the kind the call code picks.
string EmpleoPublico(string descripcion, string convocatorias)
{
    var found = site["convocatorias"].AsArray().Where(c => (string)c["convocatorias"] == convocatorias
        && ((string)c["titulo"]).Contains(descripcion ?? "", StringComparison.OrdinalIgnoreCase)).ToList();
    if (found.Count == 0) return Page("<p>No se han encontrado resultados</p>");
    var html = new StringBuilder("<section id=\"portlet_es_gva_es_siac_portlet_SiacEmpleoPublicoPortlet\"><div><div><div><div>Buscador</div><div>Filtros</div><div><ul>");
    foreach (var c in found)
        html.Append("<li><div class=\"resultado\"><div class=\"cuerpo\"><div class=\"estado " + ((bool)c["vigente"] ? "vigente" : "no-vigente") + "\"></div>"
            + "<div><h3><a href=\"" + Enc((string)c["enlace"]) + "\">" + Enc((string)c["titulo"]) + "</a></h3></div>"
            + "<div><span>Organismo</span><span>" + Enc((string)c["organismo"]) + "</span></div>"
            + "<div><span>Proceso selectivo</span><span>" + Enc((string)c["proceso"]) + "</span></div>"
            + "<div><span>Tipo de prueba</span><span>" + Enc((string)c["tipo"]) + "</span></div>"
            + "<div><span>Plazas</span><span>" + (int)c["plazas"] + "</span></div></div></div></li>");
    return Page(html + "</ul></div></div></div></div></section>");
}

// A form of the portlet that posts to one of its actions, with the session's token.
string Form(string token, string id, string action, string inputs) => "<form id=\"" + Portlet(id) + "\" method=\"post\" action=\"/es/web/recursos-humans/consultas?p_p_id=es_gva_san_BolsaPortlet_INSTANCE_"
    + instance + "&amp;p_p_lifecycle=1&amp;p_p_state=normal&amp;p_p_mode=view&amp;" + Portlet("javax.portlet.action") + "=" + action + "&amp;p_auth=" + token + "\">" + inputs + "</form>";

// The help text of the search by DNI and surname, shown above its form and above its results.
const string Ayuda = "<p>Consulta por DNI y primer apellido</p><p>Introduzca su DNI con letra.</p>"
    + "<p>Introduzca su primer apellido.</p><p>Marque la casilla de verificaci&oacute;n y pulse Consultar.</p>";

// The search by DNI and surname as the browser reaches it: the open list, then the form, whose
// captcha has no service behind it here.
string BuscarPorDni(string token) => Page(Ayuda + Form(token, "formConsultaInscritos", "goconsultaCandidatosInscritos",
    "<table><tr><td>DNI</td><td><input type=\"text\" name=\"" + Portlet("dni") + "\"/></td></tr>"
    + "<tr><td>Primer apellido</td><td><input type=\"text\" name=\"" + Portlet("apellidosNombre") + "\"/></td></tr></table>"
    + "<input type=\"hidden\" name=\"" + Portlet("codedicion") + "\" value=\"" + (string)site["codSituacion"] + "\"/>"
    + "<div class=\"g-recaptcha\"><div><iframe title=\"reCAPTCHA\"></iframe></div><textarea name=\"g-recaptcha-response\"></textarea></div>"
    + "<input type=\"submit\" value=\"Consultar\"/>"));

app.MapGet("/www.san.gva.es/es/web/recursos-humans/consultas", (HttpContext context) =>
{
    string session = context.Request.Cookies["JSESSIONID"] ?? Guid.NewGuid().ToString("N");
    context.Response.Cookies.Append("JSESSIONID", session);
    string token = tokens[session] = Guid.NewGuid().ToString("N")[..8];
    return Results.Content(Page("<script>Liferay.authToken = '" + token + "';</script>"
        + "<form><input type=\"hidden\" id=\"" + Portlet("codSituacion") + "\" value=\"" + (string)site["codSituacion"] + "\"/></form>"
        + Form(token, "formListaOp", "goListaOperativa", "")), "text/html");
});

app.MapPost("/www.san.gva.es/es/web/recursos-humans/consultas", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    string sent = request.Query["p_auth"].FirstOrDefault() ?? form["p_auth"].FirstOrDefault();
    if (sent == null || !tokens.TryGetValue(request.Cookies["JSESSIONID"] ?? "", out var token) || sent != token) return Results.StatusCode(403);
    string action = request.Query[Portlet("javax.portlet.action")];
    string html = action switch
    {
        // Sent from the search form (it carries the captcha's answer), the results come below the form's help text.
        "goconsultaCandidatosInscritos" => Ficha(Edicion(form[Portlet("codedicion")]), form[Portlet("dni")], form[Portlet("apellidosNombre")])
            .Replace("<body>", form.ContainsKey("g-recaptcha-response") ? "<body>" + Ayuda : "<body>"),
        "goListaOperativa" => Page("<p>Lista operativa</p>" + Form(token, "formConsDniApellido", "goConsultaDniApellido", "")),
        "goConsultaDniApellido" => BuscarPorDni(token),
        "goListaSituacionCandidatos" => Situacion(form),
        "golstCandidatosListaOperativa" => ListaOperativa(form),
        "goListaContratados" => Contratos(form),
        _ => null
    };
    return html == null ? Results.NotFound() : Results.Content(html, "text/html");
});

app.MapGet("/www.gva.es/es/inicio/atencion_ciudadano/buscadores/busc_empleo_publico", (HttpRequest request) =>
    Results.Content(EmpleoPublico(request.Query["_es_gva_es_siac_portlet_SiacEmpleoPublicoPortlet_descripcion"],
        request.Query["_es_gva_es_siac_portlet_SiacEmpleoPublicoPortlet_convocatorias"]), "text/html"));

app.MapPost("/www2.san.gva.es/bolsa/bolsadetrabajoiiss.jsp", () =>
    Results.Content(Page("<p>Bolsa de trabajo de instituciones sanitarias</p>"), "text/html"));

// The editions by month, newest first, from the current month back two years, all of the site's
// current edition.
app.MapGet("/datos-app.example/ficheros/CodEdicion.txt", () => Results.Json(Enumerable.Range(0, 24).Select(i => MesActual().AddMonths(-i))
    .Select(d => new { Mes = MesNombre(d.Month), Anyo = d.Year.ToString(), Valor = (string)site["codSituacion"] }), new JsonSerializerOptions()));

app.MapGet("/{host}/{**path}", (string host, string path) =>
{
    var file = Path.GetFullPath(Path.Combine(dataDir, "files", host, path ?? ""));
    if (!file.StartsWith(Path.Combine(dataDir, "files")) || !File.Exists(file)) return Results.NotFound();
    return Results.Text(File.ReadAllText(file), "text/plain", Encoding.UTF8);
});

Functions.Map(app, dataDir);
Storage.Map(app);
app.Run();
