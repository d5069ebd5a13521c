/*
 * Turns a WFS answer in GML into parcels. Each Jordstykke_Gaeldende member becomes a Jordstykke
 * with a coloured shape and a label in the active model and is added to Jordstykker. For each
 * parcel, three lookups start, and their handlers later receive that same Jordstykke as user state
 * to fill in addresses, ejerlav and owners. After the loop the first parcel becomes the active
 * one.
 */
namespace DalveRia.ViewModels
{
    using Bentley.DgnPlatformNET;
    using Bentley.DgnPlatformNET.Elements;
    using Bentley.GeometryNET;
    using Bentley.MstnPlatformNET;
    using Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Windows.Media;
    using System.Xml.Linq;
    using AddIn = DalveRia.AddIn;

    public partial class UIViewModel
    {
        /// <summary>
        /// Datafordeler's WFS answer (GML) with the parcels found: each is drawn in its own colour with a
        /// label, listed, and its addresses, ejerlav and owners are looked up
        /// </summary>
        private void wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // A cancelled download returns quietly, without an error message.
            if (e.Cancelled)
            {
                return;
            }
            if (e.Error != null)
            {
                MessageCenter.Instance.ShowErrorMessage(e.Error.Message, "", false);
                return;
            }
            try
            {
                XNamespace wfs = "http://www.opengis.net/wfs/2.0";
                XNamespace gml = "http://www.opengis.net/gml/3.2";
                XNamespace mat = "http://data.gov.dk/schemas/matrikel/1";
                XDocument doc = XDocument.Parse(e.Result);
                // The answer is saved to LastResult before any geometry is built, so it is kept
                // even if a later member throws.
                using (StringWriterUTF8 writer = new StringWriterUTF8(Encoding.UTF8))
                {
                    doc.Save(writer);
                    LastResult = writer.ToString();
                }

                // Members without a Jordstykke_Gaeldende child are dropped here, so index i lines
                // up with the colour list made next.
                List<XElement> members = doc.Root.Elements(wfs + "member").Select(m => m.Element(mat + "Jordstykke_Gaeldende")).Where(m => m != null).ToList();
                // One colour per parcel, picked by the same index i.
                List<Color> colors = CreateUniqueColors(members.Count);
                DgnModel dm = Session.Instance.GetActiveDgnModel();
                double uor = dm.GetModelInfo().UorPerMaster;
                for (int i = 0; i < members.Count; i++)
                {
                    XElement member = members[i];
                    Jordstykke js = new Jordstykke();
                    js.matrikelnr = (string)member.Element(mat + "matrikelnummer");
                    js.ejerlavkode = (string)member.Element(mat + "ejerlavskode");
                    js.lokalid = (string)member.Element(mat + "id.lokalId");
                    // The int conversion throws when this element is missing or not a whole
                    // number; the catch then ends the loop, and parcels drawn before it stay in
                    // the model.
                    js.sfeejdnr = (int)member.Element(mat + "samletFastEjendomLokalId");
                    js.color = colors[i];

                    // Only the first posList under the exterior ring is read. Its
                    // whitespace-separated numbers are taken as pairs, so "1 2 3 4" gives two
                    // points, and an odd last number is dropped by the integer division.
                    string[] pos = member.Element(mat + "geometri").Descendants(gml + "exterior").Descendants(gml + "posList").First().Value
                        .Split(new[] { ' ', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    DPoint3d[] points = new DPoint3d[pos.Length / 2];
                    for (int k = 0; k < points.Length; k++)
                    {
                        // Each pair goes through Reverse and is then scaled by UorPerMaster from
                        // master units to the model's units.
                        points[k] = Reverse(new DPoint3d(double.Parse(pos[2 * k], nfi), double.Parse(pos[2 * k + 1], nfi)));
                        points[k].ScaleInPlace(uor);
                    }
                    ShapeElement shape = new ShapeElement(dm, null, points);
                    ElementPropertiesSetter setter = new ElementPropertiesSetter();
                    setter.SetColor(GetColor(js.color));
                    setter.Apply(shape);
                    shape.AddToModel();
                    js.geometry = shape;

                    // The label sits at the centre of the bounding box, not the area centroid. For
                    // example, X from 100 to 300 and Y from 50 to 150 give (200, 100).
                    DPoint3d middle = new DPoint3d((points.Min(p => p.X) + points.Max(p => p.X)) / 2, (points.Min(p => p.Y) + points.Max(p => p.Y)) / 2);
                    labels.Add(LocateKote.AddText(middle, js.matrikelnr));
                    Jordstykker.Add(js);

                    // Each request carries js, so its reply updates this parcel. The third request
                    // puts the Datafordeler credentials from AddIn in its query string.
                    Lookup($"https://api.dataforsyningen.dk/adgangsadresser?ejerlavkode={js.ejerlavkode}&matrikelnr={js.matrikelnr}", dawa_DownloadStringCompleted, js);
                    Lookup($"https://api.dataforsyningen.dk/ejerlav?kode={js.ejerlavkode}", Ejerlav_DownloadStringCompleted, js);
                    Lookup($"https://services.datafordeler.dk/Matriklen2/Matrikel/2.0.0/rest/SamletFastEjendom?username={AddIn.DFUsername}&password={AddIn.DFPassword}&SFEBFEnr={js.sfeejdnr}", SamletFastejendom_DownloadStringCompleted, js);
                }

                // With no parcels found, the previous selection and fields are left as they were.
                // Ejerlav and Kode both receive the ejerlav code.
                if (Jordstykker.Count > 0)
                {
                    ActiveJordstykke = Jordstykker[0];
                    MatrNr = ActiveJordstykke.matrikelnr;
                    Ejerlav = ActiveJordstykke.ejerlavkode;
                    Kode = ActiveJordstykke.ejerlavkode;
                }
            }
            catch (Exception ex)
            {
                MessageCenter.Instance.ShowErrorMessage(ex.Message, ex.StackTrace, false);
            }
        }

        /// <summary>
        /// Uses a new WebClient per request that decodes replies as UTF-8. The handler is attached
        /// before the download starts, and js comes back as e.UserState.
        /// </summary>
        private void Lookup(string url, DownloadStringCompletedEventHandler handler, Jordstykke js)
        {
            WebClient client = new WebClient();
            client.Encoding = Encoding.UTF8;
            client.DownloadStringCompleted += handler;
            client.DownloadStringAsync(new Uri(url), js);
        }
    }
}
