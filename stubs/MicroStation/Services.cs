// Stand-in for the web services that DalveRia's runnable jobs ask: Datafordeler's DHM heights
// (HentKoter) and DAWA's road segments (vejstykker/reverse). They answer on 127.0.0.1 at the port that
// DALVERIA_SERVICE_PORT gives (8719 when unset), from the terrain grid and roads in services.json, and
// requests for the services' hosts are routed to them.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MicroStation
{
    static class ReplacementServices
    {
        static string address;
        static JObject data;

        class Route : IWebRequestCreate
        {
            public WebRequest Create(Uri uri) => WebRequest.CreateDefault(new Uri(address + uri.PathAndQuery.TrimStart('/')));
        }

        internal static void Start()
        {
            if (address != null) return;
            address = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("DALVERIA_SERVICE_PORT") ?? "8719") + "/";
            using (var reader = new StreamReader(typeof(ReplacementServices).Assembly.GetManifestResourceStream("services.json")))
                data = JObject.Parse(reader.ReadToEnd());
            var listener = new HttpListener();
            listener.Prefixes.Add(address);
            listener.Start();
            foreach (string host in new[] { "https://services.datafordeler.dk/", "https://api.dataforsyningen.dk/" })
                WebRequest.RegisterPrefix(host, new Route());
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    try { Answer(context); }
                    catch (Exception) { context.Response.StatusCode = 400; context.Response.Close(); }
                }
            }) { IsBackground = true }.Start();
        }

        static void Answer(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            object answer = null;
            switch (context.Request.Url.AbsolutePath)
            {
                case "/DHMTerraen/DHMKoter/1.0.0/GEOREST/HentKoter":
                    // Only a non-empty username is checked, with no password, whereas Datafordeler
                    // rejects requests without valid credentials.
                    if (string.IsNullOrEmpty(query["username"])) context.Response.StatusCode = 401;
                    else answer = HentKoter(query["geop"]);
                    break;
                case "/vejstykker/reverse":
                    // Every parameter but x and y is ignored, so the answer is always a GeoJSON
                    // Feature in longitude and latitude, whereas DAWA also reads parameters such
                    // as format and srid.
                    answer = NearestRoad(Number(query["x"]), Number(query["y"]));
                    break;
                default:
                    context.Response.StatusCode = 404;
                    break;
            }
            byte[] body = Encoding.UTF8.GetBytes(answer == null ? "" : JsonConvert.SerializeObject(answer));
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        // The height at POINT(x y), interpolated between the four grid heights around it; null outside the grid.
        static object HentKoter(string geop)
        {
            Match m = Regex.Match(geop ?? "", @"POINT\(([-\d.]+) ([-\d.]+)\)");
            if (!m.Success) return null;
            double x = Number(m.Groups[1].Value), y = Number(m.Groups[2].Value);
            JToken terrain = data["terrain"];
            double[][] h = terrain["heights"].ToObject<double[][]>();
            double step = (double)terrain["step"], gx = (x - (double)terrain["x0"]) / step, gy = (y - (double)terrain["y0"]) / step;
            double? kote = null;
            if (gx >= 0 && gy >= 0 && gx <= h[0].Length - 1 && gy <= h.Length - 1)
            {
                int i = Math.Min((int)gx, h[0].Length - 2), j = Math.Min((int)gy, h.Length - 2);
                double fx = gx - i, fy = gy - j;
                kote = Math.Round((h[j][i] * (1 - fx) + h[j][i + 1] * fx) * (1 - fy) + (h[j + 1][i] * (1 - fx) + h[j + 1][i + 1] * fx) * fy, 2);
            }
            string at = m.Groups[1].Value + "," + m.Groups[2].Value;
            return new { HentKoterRespons = new { georef = "EPSG:25832", elevationmodel = "dtm", data = new[] { new { geop = at, kote } } } };
        }

        // The road segment nearest to longitude x, latitude y, as a GeoJSON Feature.
        static object NearestRoad(double x, double y)
        {
            double scale = Math.Cos(y * Math.PI / 180);
            double Distance(double[] a, double[] b)
            {
                double ax = (a[0] - x) * scale, ay = a[1] - y, dx = (b[0] - a[0]) * scale, dy = b[1] - a[1];
                double t = Math.Max(0, Math.Min(1, -(ax * dx + ay * dy) / (dx * dx + dy * dy)));
                return Math.Sqrt(Math.Pow(ax + t * dx, 2) + Math.Pow(ay + t * dy, 2));
            }
            JObject road = data["roads"].Cast<JObject>().OrderBy(r =>
            {
                double[][] line = r["coordinates"].ToObject<double[][]>();
                return line.Zip(line.Skip(1), Distance).Min();
            }).First();
            var properties = (JObject)road.DeepClone();
            properties.Remove("coordinates");
            return new { type = "Feature", properties, geometry = new { type = "MultiLineString", coordinates = new[] { road["coordinates"] } } };
        }
    }
}
