/*
 * Backs a property-lookup panel. The user picks a point, line, polygon or element in the design
 * file, and the picked geometry is reprojected from the file's coordinate system to UTM zone 32
 * (EPSG:25832). It is then sent as a WFS spatial filter to a cadastral parcel service, and
 * asynchronous WebClient callbacks fill the parcel, address and ownership collections bound to the
 * UI. Each ownership callback carries its parcel as user state and is dropped once Reset has
 * removed that parcel from Jordstykker. Each shown query method calls Reset first, which cancels
 * the shared client, deletes drawn elements unless Keep is set, and clears both collections.
 * Commands export owners to Excel, save the last result as GML, or open an external program and
 * web pages for a parcel.
 */
namespace DalveRia.ViewModels
{
    using Bentley.DgnPlatformNET;
    using Bentley.DgnPlatformNET.DgnEC;
    using Bentley.DgnPlatformNET.Elements;
    using Bentley.GeometryNET;
    using Bentley.GeoCoordinatesNET;
    using Bentley.MstnPlatformNET;
    using Bentley.MstnPlatformNET.WPF;
    using Bentley.UI.Mvvm;
    using Microsoft.Office.Interop.Excel;
    using Models;
    using Newtonsoft.Json;
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using AddIn = DalveRia.AddIn;
    using DgnEC = Bentley.DgnPlatformNET.DgnEC;

    public partial class UIViewModel : Bentley.UI.Mvvm.ViewModelBase
    {
        public enum SelectMode
        {
            Point,
            Line,
            Polygon,
            Element
        }

        public ToolSettingsHost ToolSetings { get; set; }

        /// <summary>
        /// Shared client for the parcel queries, handled by wc_DownloadStringCompleted; a WebClient
        /// runs one request at a time, so Reset replaces it while a query is still running.
        /// </summary>
        private WebClient wc = new WebClient();
        /// <summary>
        /// Forces "." as the decimal separator so coordinates written into query URLs do not depend
        /// on the machine's culture; the default ToString format inserts no group separators, so
        /// the "," setting does not show up there.
        /// </summary>
        private NumberFormatInfo nfi = new NumberFormatInfo();
        private Jordstykke activeJordstykke = new Jordstykke();
        /// <summary>
        /// Label elements placed in the model; Reset deletes them when Keep is off and forgets them
        /// in every case.
        /// </summary>
        private List<Element> labels = new List<Element>();
        /// <summary>
        /// Used as the first part of the -m argument passed by TLexplorer.
        /// </summary>
        private string Kode = "";

        /// <summary>
        /// Target system for every query (ETRS89 / UTM zone 32N); Forward and Reverse convert to
        /// and from it.
        /// </summary>
        private Bentley.GeoCoordinatesNET.BaseGCS utm32;

        public ObservableCollection<Jordstykke> Jordstykker { get; set; }

        public ObservableCollection<Ejerskab> Ejere { get; set; }

        public UIViewModel()
        {
            Jordstykker = new ObservableCollection<Jordstykke>();
            // Coordinate system of the active model; Udpeg treats null as a file without one and
            // refuses to start a selection tool.
            GCS = DgnGCS.FromModel(Session.Instance.GetActiveDgnModelRef(), true);
            nfi.NumberDecimalSeparator = ".";
            nfi.NumberGroupSeparator = ",";
            wc.Encoding = Encoding.UTF8;
            wc.DownloadStringCompleted += wc_DownloadStringCompleted;
            utm32 = new Bentley.GeoCoordinatesNET.BaseGCS("EPSG:25832");
            Ejere = new ObservableCollection<Ejerskab>();

            // Groups the owner list in bound views by parcel and sorts it by parcel local id, so
            // owners arriving from several separate requests appear in one block per parcel.
            ICollectionView view = CollectionViewSource.GetDefaultView(Ejere);
            if (view != null && view.CanGroup)
            {
                view.GroupDescriptions.Clear();
                view.GroupDescriptions.Add(new PropertyGroupDescription("Jordstykke"));
            }
            view.SortDescriptions.Add(new SortDescription("JordstykkeLokalid", ListSortDirection.Ascending));
            view.Refresh();
            OnPropertyChanged("Kommuner");
        }

        private Ejerskab selectedItem;
        /// <summary>
        /// Set by Ejerskab_DownloadStringCompleted to each owner it adds, so after a response the
        /// last added owner is selected; MAO reads the backing field.
        /// </summary>
        public Ejerskab SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (selectedItem != value)
                {
                    selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }


        public DgnGCS GCS { get; set; }

        /// <summary>
        /// Adds one Adresse per entry of the JSON array to the parcel passed as user state. A
        /// failed request adds nothing; a parse failure is shown in the message center with its
        /// stack trace.
        /// </summary>
        private void dawa_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            Jordstykke js = (Jordstykke)e.UserState;

            if (e.Error == null)
            {
                try
                {
                    DalveRia.Models.adgangsadresse[] features = JsonConvert.DeserializeObject<DalveRia.Models.adgangsadresse[]>(e.Result);
                    foreach (var feature in features)
                    {
                        js.Adresser.Add(new Adresse(feature));
                    }
                }
                catch (Exception ex)
                {
                    Bentley.MstnPlatformNET.MessageCenter.Instance.ShowErrorMessage(ex.Message, ex.StackTrace, false);
                }
            }
        }

        /// <summary>
        /// Converts hue in degrees (0-360) plus saturation and lightness (0-1) to RGB; zero
        /// saturation returns white whatever the lightness. Example with h 0, s 0.9, l 0.5: q =
        /// 0.95 and p = 0.05; red uses t = 1/3 and gets q, green uses t = 0 and gets p, and blue's
        /// t wraps from -1/3 to 2/3 and gets p, giving about (242, 13, 13).
        /// </summary>
        private Color HSLtoRGB(double h, double s, double l)
        {
            if (s == 0)
            {
                // achromatic
                return Color.FromRgb(255, 255, 255);
            }
            else
            {
                double q = l < 0.5 ? l * (1 + s) : l + s - l * s;
                double p = 2 * l - q;
                double hk = (h / 360);
                double[] TC = new double[3];
                TC[0] = hk + 0.333333333333333;
                TC[1] = hk;
                TC[2] = hk - 0.333333333333333;

                // Each channel's t is wrapped into 0..1 and then mapped piecewise: a rising ramp
                // below 1/6, flat at q up to 1/2, a falling ramp up to 2/3, and flat at p after
                // that.
                for (int i = 0; i < 3; i++)
                {
                    if (TC[i] < 0)
                    {
                        TC[i] += 1;
                    }
                    if (TC[i] > 1)
                    {
                        TC[i] -= 1;
                    }
                    if (TC[i] * 6 < 1)
                    {
                        TC[i] = p + ((q - p) * 6 * TC[i]);
                    }
                    else if (TC[i] * 2 < 1)
                    {
                        TC[i] = q;
                    }
                    else if (TC[i] * 3 < 2)
                    {
                        TC[i] = p + ((q - p) * (2.0 / 3 - TC[i]) * 6);
                    }
                    else
                    {
                        TC[i] = p;
                    }
                }
                // The 0-255 value is rounded to two decimals through a format string and then to
                // the nearest byte by Convert.ToByte, e.g. 0.05 * 255 = 12.75 becomes 13.
                return Color.FromRgb(Convert.ToByte(double.Parse(String.Format("{0:0.00}", TC[0] * 255))),
                                     Convert.ToByte(double.Parse(String.Format("{0:0.00}", TC[1] * 255))),
                                     Convert.ToByte(double.Parse(String.Format("{0:0.00}", TC[2] * 255))));
            }
        }


        /// <summary>
        /// Spreads nColors hues evenly around the colour wheel at fixed saturation 0.9 and
        /// lightness 0.5, e.g. 4 colours get hues 0, 90, 180 and 270 degrees; nColors 0 returns an
        /// empty list.
        /// </summary>
        private List<Color> CreateUniqueColors(int nColors)
        {
            List<Color> colors = new List<Color>();
            for (var i = 0; i < nColors; i++)
            {
                double h = (double)i / nColors * 360;
                double s = 0.9;
                double l = 0.5;
                colors.Add(HSLtoRGB(h, s, l));
            }
            return colors;
        }

        /// <summary>
        /// Maps a WPF colour to the colour-table index the platform reports for that RGB value in
        /// the active model; the alpha channel is not used.
        /// </summary>
        public uint GetColor(Color C)
        {
            uint colorIndex;

            RgbColorDef rgbColor = new RgbColorDef(C.R, C.G, C.B);

            RasterAttachmentQuery.ColorIndexFromRgbInModel(out colorIndex, Session.Instance.GetActiveDgnModel(), rgbColor);

            return colorIndex;
        }


        /// <summary>
        /// Converts a point in master units of the active model to UTM32 coordinates in three
        /// steps: cartesian to lat/long in the file's system, datum conversion into the UTM32
        /// system, then lat/long to UTM32 cartesian. Callers divide by UorPerMaster first, as
        /// SelectByLine and DataPoint do.
        /// </summary>
        public DPoint3d Forward(DPoint3d point)
        {
            GeoPoint latlong = new GeoPoint(), utmlatlong = new GeoPoint();
            DPoint3d utm = new DPoint3d();

            GCS.LatLongFromCartesian(ref latlong, ref point);

            this.GCS.LatLongFromLatLong(ref utmlatlong, ref latlong, utm32);

            utm32.CartesianFromLatLong(ref utm, ref utmlatlong);

            return utm;
        }

        /// <summary>
        /// Inverse of Forward: turns UTM32 coordinates into the file's cartesian coordinates in
        /// master units by running the same lat/long steps in reverse order.
        /// </summary>
        public DPoint3d Reverse(DPoint3d point)
        {
            GeoPoint latlong = new GeoPoint(), utmlatlong = new GeoPoint();
            DPoint3d utm = new DPoint3d();

            this.utm32.LatLongFromCartesian(ref latlong, ref point);
            this.utm32.LatLongFromLatLong(ref utmlatlong, ref latlong, this.GCS);
            GCS.CartesianFromLatLong(ref utm, ref utmlatlong);

            return utm;
        }

        /// <summary>
        /// Uses the first returned feature's BFE number: it is stored on the parcel and its
        /// ownership is requested, and each ejerlejlighed entry with status "Gældende" gets its own
        /// ownership request. Every request uses a new WebClient, because one client cannot run
        /// several downloads at once. All of them pass the same parcel as user state, so
        /// Ejerskab_DownloadStringCompleted files each result under it. A failed request or an
        /// empty feature list starts no request.
        /// </summary>
        private void SamletFastejendom_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            Jordstykke js = (Jordstykke)e.UserState;
            if (e.Error != null)
            {
                return;
            }

            dynamic response = JsonConvert.DeserializeObject(e.Result);

            WebClient client = new WebClient();
            client.Encoding = Encoding.UTF8;
            client.DownloadStringCompleted += Ejerskab_DownloadStringCompleted;

            if (response.features.Count > 0)
            {
                dynamic result = response.features[0].properties;

                js.bfenummer = result.BFEnummer;
                string url = string.Format("https://journal-backend.example/ejerskab-med-stamoplysninger?bfenummer={0}", js.bfenummer);
                // Responses may come back in any order; the grouping set up in the constructor
                // keeps them together per parcel.
                client.DownloadStringAsync(new Uri(url), js);

                if (result.ejerlejlighed.Count > 0)
                {
                    foreach (dynamic item in result.ejerlejlighed)
                    {
                        if (item.status.ToString() == "Gældende")
                        {
                            WebClient client2 = new WebClient();
                            client2.Encoding = Encoding.UTF8;
                            client2.DownloadStringCompleted += Ejerskab_DownloadStringCompleted;
                            url = string.Format("https://journal-backend.example/ejerskab-med-stamoplysninger?bfenummer={0}", item.BFEnummer);
                            client2.DownloadStringAsync(new Uri(url), js);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds an Ejerskab to Ejere for each returned feature whose status is exactly the
        /// lowercase "gældende", attached to the parcel from the user state. Responses for parcels
        /// no longer in Jordstykker, as after Reset, are dropped. Any exception, including reading
        /// Result of a failed request, is caught and ends processing of that response.
        /// </summary>
        private void Ejerskab_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                Jordstykke js = (Jordstykke)e.UserState;
                if (!Jordstykker.Contains(js))
                {
                    return;
                }

                dynamic response = JsonConvert.DeserializeObject(e.Result);
                foreach (var result in response.features)
                {
                    if (result.properties.status == "gældende")
                    {
                        SelectedItem = new Ejerskab(result, js);
                        Ejere.Add(SelectedItem);
                    }
                }
            }
            catch (Exception)
            {

            }


        }

        /// <summary>
        /// When the lookup returns exactly one ejerlav, stores its name on the parcel and writes
        /// Matrikelnr, Ejerlav and SFE Ejendomsnr as an item on the parcel's element. Zero or
        /// several matches change nothing, and failures are shown in the message center.
        /// </summary>
        private void Ejerlav_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            Jordstykke js = (Jordstykke)e.UserState;
            if (e.Error == null)
            {
                try
                {
                    DalveRia.Models.ejerlav[] features = JsonConvert.DeserializeObject<DalveRia.Models.ejerlav[]>(e.Result);

                    if (features.Length == 1)
                    {
                        js.Ejerlavnavn = features[0].navn;

                        DgnFile f = Session.Instance.GetActiveDgnFile();
                        ItemTypeLibrary itemTypeLibrary = ItemTypeLibrary.FindByName("Ejendomsinformation", f);
                        // The item type library is created once per file, together with the
                        // Jordstykke type and its three properties, and later calls reuse it.
                        if (itemTypeLibrary == null)
                        {
                            itemTypeLibrary = ItemTypeLibrary.Create("Ejendomsinformation", f);

                            ItemType type = itemTypeLibrary.AddItemType("Jordstykke");
                            type.AddProperty("Matrikelnr").Type = CustomProperty.TypeKind.String;
                            type.AddProperty("Ejerlav").Type = CustomProperty.TypeKind.String;
                            type.AddProperty("SFE Ejendomsnr").Type = CustomProperty.TypeKind.Integer;
                            itemTypeLibrary.Write();
                        }

                        ItemType myitemType = itemTypeLibrary.GetItemTypeByName("Jordstykke");

                        CustomItemHost itemHost = new CustomItemHost(js.geometry, false);

                        DgnEC.IDgnECInstance instance = itemHost.ApplyCustomItem(myitemType, true);

                        instance.FindPropertyValue("Matrikelnr").StringValue = js.matrikelnr;
                        instance.FindPropertyValue("Ejerlav").StringValue = js.Ejerlavnavn;
                        // The property added as "SFE Ejendomsnr" is looked up by its internal
                        // name, in which the space is encoded as __x0020__.
                        instance.FindPropertyValue("SFE__x0020__Ejendomsnr").IntValue = js.sfeejdnr;

                        // Stores the three property values on the element.
                        instance.WriteChanges();

                        itemTypeLibrary.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Bentley.MstnPlatformNET.MessageCenter.Instance.ShowErrorMessage(ex.Message, ex.StackTrace, false);
                }
            }
        }

        private ICommand udpegCommand;
        /// <summary>
        /// Lazily creates a single RelayCommand that starts the selection tool for the current
        /// mode.
        /// </summary>
        public ICommand UdpegCommand
        {
            get
            {
                if (udpegCommand == null)
                {
                    udpegCommand = new RelayCommand(Udpeg);
                }

                return udpegCommand;
            }
        }

        /// <summary>
        /// Kept in the user settings as an int. Setting a different value starts the matching
        /// selection tool at once through Udpeg; setting the same value does nothing.
        /// </summary>
        public SelectMode SelectionMode
        {
            get
            {
                return (SelectMode)Properties.Settings.Default.SelectionMode;
            }
            set
            {
                if((int)value != Properties.Settings.Default.SelectionMode)
                {
                    Properties.Settings.Default.SelectionMode = (int)value;
                    OnPropertyChanged("SelectionMode");
                    Udpeg();
                }
            }
        }

        /// <summary>
        /// Queries parcels intersected by the polyline through the given points, which are in the
        /// model's internal units. Each point is scaled to master units, projected to UTM32 and
        /// appended to a GML posList as "x y", e.g. two points give "700000.5 6200000 700010
        /// 6200000".
        /// </summary>
        public void SelectByLine(List<DPoint3d> points)
        {
            Reset();
            ModelInfo info = Session.Instance.GetActiveDgnModel().GetModelInfo();
            // Starts with a space and is trimmed afterwards, which removes both the leading space
            // and the space after the last coordinate.
            string posList = " ";
            string url;
            foreach (DPoint3d s in points)
            {
                DPoint3d point = s;
                point.ScaleInPlace(1.0 / info.UorPerMaster);
                DPoint3d utm = Forward(point);
                posList = posList + utm.X.ToString(nfi) + " " + utm.Y.ToString(nfi) + " ";
            }
            posList = posList.Trim();
            url = string.Format("https://services.datafordeler.dk/MATRIKLEN2/MatGaeldendeOgForeloebigWFS/1.0.0/WFS?username={0}&password={1}&service=WFS&request=getfeature&typenames=Jordstykke_Gaeldende&Version=2.0.0&Filter=<fes:Filter xmlns:fes=\"http://www.opengis.net/fes/2.0\" xmlns:gml=\"http://www.opengis.net/gml/3.2\"><fes:Intersects><fes:ValueReference>geometri</fes:ValueReference><gml:LineString srsName=\"urn:ogc:def:crs:EPSG::25832\"><gml:posList srsName=\"urn:ogc:def:crs:EPSG::25832\">{2}</gml:posList></gml:LineString></fes:Intersects></fes:Filter>", AddIn.DFUsername, AddIn.DFPassword, posList);
            // User state true marks a line or polygon query; DataPoint passes false for a point
            // query.
            wc.DownloadStringAsync(new Uri(url), true);
        }

        /// <summary>
        /// Works like SelectByLine but sends a polygon filter. The first point is appended to the
        /// caller's own list so the GML LinearRing closes on itself, as that ring format requires;
        /// an empty list throws at points[0].
        /// </summary>
        public void SelectByPolygon(List<DPoint3d> points)
        {
            Reset();
            points.Add(points[0]);
            ModelInfo info = Session.Instance.GetActiveDgnModel().GetModelInfo();
            string posList = " ";
            string url;
            foreach (DPoint3d s in points)
            {
                DPoint3d point = s;
                point.ScaleInPlace(1.0 / info.UorPerMaster);
                DPoint3d utm = Forward(point);
                posList = posList + utm.X.ToString(nfi) + " " + utm.Y.ToString(nfi) + " ";
            }
            posList = posList.Trim();
            url = string.Format("https://services.datafordeler.dk/MATRIKLEN2/MatGaeldendeOgForeloebigWFS/1.0.0/WFS?username={0}&password={1}&service=WFS&request=getfeature&typenames=Jordstykke_Gaeldende&Version=2.0.0&Filter=<fes:Filter xmlns:fes=\"http://www.opengis.net/fes/2.0\" xmlns:gml=\"http://www.opengis.net/gml/3.2\"><fes:Intersects><fes:ValueReference>geometri</fes:ValueReference><gml:Polygon srsName=\"urn:ogc:def:crs:EPSG::25832\"><gml:exterior><gml:LinearRing><gml:posList srsName=\"urn:ogc:def:crs:EPSG::25832\">{2}</gml:posList></gml:LinearRing></gml:exterior></gml:Polygon></fes:Intersects></fes:Filter>", AddIn.DFUsername, AddIn.DFPassword, posList);
            wc.DownloadStringAsync(new Uri(url), true);
        }

        /// <summary>
        /// Installs the locate tool for the current SelectionMode and hands it this view model. It
        /// needs a valid license and a file with a coordinate system; otherwise it only shows an
        /// error.
        /// </summary>
        void Udpeg()
        {
            if (AddIn.LicenseIsValid)
            {
                if (GCS == null)
                {
                    MessageCenter.Instance.ShowErrorMessage("Filen er ikke stemplet med et koordinatsystem. \nProgrammet kan kun bruges på filer som er stemplet med et koordinatsystem.", "", false);
                    return;
                }
                switch (SelectionMode)
                {
                    case SelectMode.Point:
                        LocateByPoint.InstallNewInstance(this);
                        break;
                    case SelectMode.Line:
                        LocateByLine.InstallNewInstance(this);
                        break;
                    case SelectMode.Polygon:
                        LocateByPolygon.InstallNewInstance(this);
                        break;
                    case SelectMode.Element:
                        LocateByElement.InstallNewInstance(this);
                        break;
                }
            }
            else
            {
                MessageCenter.Instance.ShowErrorMessage("License is not valid for Ejendomsinformation", "", true);
            }
        }

        private ICommand tlCommand;
        public ICommand TLexplorerCommand
        {
            get
            {
                if (tlCommand == null)
                {
                    tlCommand = new RelayCommand(TLexplorer);
                }

                return tlCommand;
            }
        }
        /// <summary>
        /// Starts the program at AddIn.TLexplorer with "-s &lt;project&gt; -m
        /// &lt;Kode&gt;,&lt;MatrNr&gt;", e.g. project P1, Kode 12 and MatrNr 3a give "-s P1 -m
        /// 12,3a". Any start failure, such as no program at that path, is ignored.
        /// </summary>
        private void TLexplorer()
        {
            try
            {
                System.Diagnostics.Process.Start(AddIn.TLexplorer, "-s " + AddIn.project + " -m " + Kode + "," + MatrNr);
            }
            catch (Exception)
            {
            }
        }

        private ICommand saveCommand;
        public ICommand SaveCommand
        {
            get
            {
                if (saveCommand == null)
                {
                    saveCommand = new RelayCommand(Save);
                }

                return saveCommand;
            }
        }
        /// <summary>
        /// Lets the user pick a .gml file and writes the text held in lastResult to it as UTF-8.
        /// Cancelling the dialog writes nothing, and any failure is ignored.
        /// </summary>
        void Save()
        {
            try
            {
                System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
                sfd.FileName = "jordstykker.gml";
                sfd.Filter = "GML File | *.gml";

                if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    using (StreamWriter writer = new StreamWriter(sfd.OpenFile(), Encoding.UTF8))
                    {
                        writer.WriteLine(lastResult);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Hides the button when the program path is not configured.
        /// </summary>
        public Visibility ShowTL
        {
            get
            {
                if (AddIn.TLexplorer == "")
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        string lastResult;
        /// <summary>
        /// The setter also raises ShowSave so the save button appears once a result exists.
        /// </summary>
        public string LastResult
        {
            get
            {
                return lastResult;
            }
            set
            {
                if (lastResult != value)
                {
                    lastResult = value;
                    OnPropertyChanged("LastResult");
                    OnPropertyChanged("ShowSave");
                }
            }
        }
        /// <summary>
        /// Collapsed until LastResult has been set to a non-null value.
        /// </summary>
        public Visibility ShowSave
        {
            get
            {
                if (lastResult == null)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        private ICommand oisCommand;
        public ICommand OisCommand
        {
            get
            {
                if(oisCommand == null)
                {
                    oisCommand = new RelayCommand(OIS);
                }

                return oisCommand;
            }
        }

        /// <summary>
        /// Opens a web page in the default browser for the active parcel, passing the configured
        /// user name and password URL-encoded, plus the parcel's ejerlav code and matrikel number.
        /// </summary>
        void OIS()
        {
            Process.Start("https://webois.lifa.dk/OIS/default.aspx?LocalUID=" + WebUtility.UrlEncode(AddIn.Username) + "&UID=" + WebUtility.UrlEncode(AddIn.Username) + "&PWD=" + WebUtility.UrlEncode(AddIn.Password) + "&NextUrl=/ois/default.asp&Ejerlavkode=" + activeJordstykke.ejerlavkode + "&MatrNr=" + activeJordstykke.matrikelnr);
        }

        /// <summary>
        /// Read by OIS; it starts as an empty Jordstykke, so OIS always has a parcel object to
        /// read.
        /// </summary>
        public Jordstykke ActiveJordstykke
        {
            get
            {
                return activeJordstykke;
            }
            set
            {
                if(activeJordstykke != value)
                {
                    activeJordstykke = value;
                    OnPropertyChanged("ActiveJordstykke");
                }
            }
        }

        private ICommand exportCommand;
        public ICommand ExportCommand
        {
            get
            {
                if (exportCommand == null)
                {
                    exportCommand = new RelayCommand(Export);
                }

                return exportCommand;
            }
        }
        /// <summary>
        /// Opens a new Excel instance and fills the first sheet: headers in row 1, then one row per
        /// owner from row 2, in collection order rather than the sorted view order. Column 1 is
        /// filled with the owner's parcel colour, converted to the OLE colour value Excel expects.
        /// Excel is made visible at the end and the workbook is left unsaved.
        /// </summary>
        private void Export()
        {
            // Export
            Microsoft.Office.Interop.Excel.Application excelApp = new Microsoft.Office.Interop.Excel.Application();
            Workbook wb = excelApp.Workbooks.Add(1);
            Worksheet ws = wb.Sheets[1];

            ws.Cells[1, 1] = "Farve";
            ws.Cells[1, 2] = "BFE nummer";
            ws.Cells[1, 3] = "Matrikelnr";
            ws.Cells[1, 4] = "Ejerlav";
            ws.Cells[1, 5] = "Adresse";
            ws.Cells[1, 6] = "Navn";
            ws.Cells[1, 7] = "CPR Adresse";
            ws.Cells[1, 8] = "Ejerandel tæller";
            ws.Cells[1, 9] = "Ejerandel nævner";
            ws.Cells[1, 10] = "Ejerforhold";

            for (int i = 0; i < Ejere.Count; i++)
            {
                Ejerskab ej = Ejere[i];

                ((Range)ws.Cells[i + 2, 1]).Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(ej.Jordstykke.color.A, ej.Jordstykke.color.R, ej.Jordstykke.color.G, ej.Jordstykke.color.B));

                ws.Cells[i + 2, 2] = ej.properties.bestemtFastEjendomBFENr;
                ws.Cells[i + 2, 3] = ej.Jordstykke.matrikelnr;
                ws.Cells[i + 2, 4] = ej.Jordstykke.Ejerlavnavn;
                ws.Cells[i + 2, 5] = ej.BFEAdresse;
                ws.Cells[i + 2, 6] = ej.Navn;
                ws.Cells[i + 2, 7] = ej.EjerAdresse;
                ws.Cells[i + 2, 8] = ej.properties.faktiskEjerandel_taeller;
                ws.Cells[i + 2, 9] = ej.properties.faktiskEjerandel_naevner;
                ws.Cells[i + 2, 10] = ej.Ejerforhold;
            }

            excelApp.Visible = true;
        }

        /// <summary>
        /// Saved to the settings at once. When true, Reset leaves parcel and label elements in the
        /// model and only stops tracking them.
        /// </summary>
        public bool Keep
        {
            get
            {
                return Properties.Settings.Default.Keep;
            }
            set
            {
                if (Properties.Settings.Default.Keep != value)
                {
                    Properties.Settings.Default.Keep = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged("Keep");
                }
            }
        }

        string matnr;
        public string MatrNr
        {
            get
            {
                return matnr;
            }
            set
            {
                if (matnr != value)
                {
                    matnr = value;
                    OnPropertyChanged("MatrNr");
                }
            }
        }

        string _ejerlav;
        public string Ejerlav
        {
            get
            {
                return _ejerlav;
            }
            set
            {
                if (_ejerlav != value)
                {
                    _ejerlav = value;
                    OnPropertyChanged("Ejerlav");
                }
            }
        }

        private ICommand maoCommand;
        public ICommand MaoCommand
        {
            get
            {
                if (maoCommand == null)
                {
                    maoCommand = new RelayCommand(MAO);
                }

                return maoCommand;
            }
        }

        /// <summary>
        /// Opens the register page for the selected owner's parcel by ejerlav code and matrikel
        /// number; does nothing when no owner is selected.
        /// </summary>
        void MAO()
        {
            if (selectedItem == null)
            {
                return;
            }
            Process.Start("https://mao.gst.dk/register.aspx?ejerlavskode=" + selectedItem.Jordstykke.ejerlavkode + "&matrnr=" + selectedItem.Jordstykke.matrikelnr);
        }

        /// <summary>
        /// Clears state before a new query. A running shared download is cancelled and the client
        /// replaced, because a busy WebClient rejects new requests. The cancelled download still
        /// completes on the old client, which keeps its handler, with Cancelled set. Unless Keep is
        /// set, parcel and label elements still in the model are deleted; the collections are
        /// cleared either way.
        /// </summary>
        public void Reset()
        {
            if (wc.IsBusy)
            {
                wc.CancelAsync();
                wc = new WebClient();
                wc.Encoding = Encoding.UTF8;
                wc.DownloadStringCompleted += wc_DownloadStringCompleted;
            }
            if (!Keep)
            {
                foreach (Jordstykke js in Jordstykker)
                {
                    // An element may already have been deleted, for example by the user, so each
                    // one is checked before deletion.
                    if (!js.geometry.IsDeleted)
                    {
                        js.geometry.DeleteFromModel();
                    }
                }
                foreach (Element label in labels)
                {
                    if (!label.IsDeleted)
                    {
                        label.DeleteFromModel();
                    }
                }
            }
            labels.Clear();
            Jordstykker.Clear();
            Ejere.Clear();
        }

        /// <summary>
        /// Queries the parcel containing the clicked point. The button position is scaled from
        /// internal units to master units, projected to UTM32 and sent as a Contains filter with x
        /// and y as separate numbers; e.g. with UorPerMaster 1000, a point at 5,000,000 internal
        /// units is 5000 master units before projection.
        /// </summary>
        public void DataPoint(DgnButtonEvent ev)
        {
            Reset();
            ModelInfo info = Session.Instance.GetActiveDgnModel().GetModelInfo();
            DPoint3d point = new DPoint3d(ev.Point);
            point.ScaleInPlace(1.0 / info.UorPerMaster);
            DPoint3d utm = Forward(point);
            string x = utm.X.ToString(nfi);
            string y = utm.Y.ToString(nfi);
            string url = string.Format("https://services.datafordeler.dk/MATRIKLEN2/MatGaeldendeOgForeloebigWFS/1.0.0/WFS?username={0}&password={1}&service=WFS&request=getfeature&typenames=Jordstykke_Gaeldende&Version=2.0.0&Filter=<fes:Filter xmlns:fes=\"http://www.opengis.net/fes/2.0\" xmlns:gml=\"http://www.opengis.net/gml/3.2\"><fes:Contains><fes:ValueReference>geometri</fes:ValueReference><gml:Point srsName=\"urn:ogc:def:crs:EPSG::25832\"><gml:pos srsName=\"urn:ogc:def:crs:EPSG::25832\">{2} {3}</gml:pos></gml:Point></fes:Contains></fes:Filter>", AddIn.DFUsername, AddIn.DFPassword, x, y);
            wc.DownloadStringAsync(new Uri(url), false);
        }
    }
}
