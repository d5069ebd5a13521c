/*
 * Hosts a MicroStation add-in that reads licensing and service credentials from configuration
 * variables into shared static properties when it loads. It also supplies interactive tools that
 * turn clicks or picked elements into point lists or coordinates. The element, polygon, line and
 * point tools hand what they collect to a UIViewModel. The two web-query tools convert the clicked
 * point into another coordinate system and start an asynchronous HTTP download, passing the click
 * point as user state. Run should finish before those tools are used, because they read
 * LicenseIsValid and the credentials that Run and the license client's callbacks fill in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Forms;

using Microsoft.Office.Interop.Excel;
using System.Globalization;

using DalveRia.ViewModels;
using Bentley.MstnPlatformNET;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET.InteropServices;
using Newtonsoft.Json;
using addindk.License;
using System.Runtime.InteropServices;
using static Bentley.MstnPlatformNET.AddIn;
using System.IO;
using System.Windows;
using System.Drawing.Printing;
using System.Runtime.InteropServices.WindowsRuntime;

namespace DalveRia
{
    /// <summary>
    /// Registers the class with the platform as the add-in entry point under the given MDL task id.
    /// </summary>
    [AddInAttribute(MdlTaskID = "DalveRia")]
    public class AddIn : Bentley.MstnPlatformNET.AddIn
    {
        /// <summary>
        /// Set only by the license client's Success and Error callbacks. It keeps its default of
        /// false until one of them fires, and the web tools refuse to query while it is false.
        /// </summary>
        internal static bool LicenseIsValid { get; set; }
        /// <summary>
        /// Full path of the executable when it exists under the 32-bit Program Files folder,
        /// otherwise an empty string. It is null until Run reaches that step.
        /// </summary>
        internal static string TLexplorer { get; set; }
        /// <summary>
        /// First line of the fixed project file, or empty when the file does not exist.
        /// </summary>
        internal static string project { get; set; }
        /// <summary>
        /// Created in Run only when ADDINDK_LICENSE is defined. product and version identify this
        /// assembly in every event it logs.
        /// </summary>
        static Client client;
        static String version;
        static Guid product;
        /// <summary>
        /// Each credential pair stays null unless both of its variables are defined.
        /// </summary>
        internal static string Token { get; set; }
        internal static string Username { get; set; }
        internal static string Password { get; set; }
        internal static string DFUsername { get; set; }
        internal static string DFPassword { get; set; }
        #region Singleton
        /// <summary>
        /// Assigned only inside the license branch of Run, so Instance returns null when
        /// ADDINDK_LICENSE is not defined.
        /// </summary>
        static AddIn s_AddIn;
        #endregion

        #region Methods
        /// <summary>
        /// Private so that only the platform creates the add-in from its MDL descriptor; other code
        /// reaches it through Instance.
        /// </summary>
        private AddIn(IntPtr mdlDesc) : base(mdlDesc) { }
        /// <summary>
        /// Logs a Stop event before the base unload, pairing it with the Start event logged in Run.
        /// </summary>
        protected override void OnUnloaded(UnloadedEventArgs eventArgs)
        {
            client.LogEvent(product, version, "Stop");

            base.OnUnloaded(eventArgs);
        }
        /// <summary>
        /// Called once at load. All setup happens only when ADDINDK_LICENSE is defined, and the
        /// method returns 0 either way.
        /// </summary>
        protected override int Run(string[] commandLine)
        {
            // A process-wide setting, so the later HTTPS requests from the license client and from
            // the web tools negotiate TLS 1.2.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            if (ConfigurationManager.IsVariableDefined("ADDINDK_LICENSE"))
            {
                // new Guid throws FormatException when the variable's text is not a GUID, and that
                // ends Run before any other setup.
                Guid license = new Guid(ConfigurationManager.GetVariable("ADDINDK_LICENSE"));
                var thisAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                // Uses the first GuidAttribute on the executing assembly as the product id. The
                // [0] index throws if the assembly carries none.
                var guidAttr = (thisAssembly.GetCustomAttributes(typeof(GuidAttribute), true)[0] as GuidAttribute);
                product = new Guid(guidAttr.Value);
                version = thisAssembly.GetName().Version.ToString();
                client = new Client(license, product);
                // The handlers are attached before LogEvent, so any Success or Error the client
                // raises afterwards updates LicenseIsValid.
                client.Error += Client_Error;
                client.Success += Client_Success;

                client.LogEvent(product, version, "Start");
                
                s_AddIn = this;
                // Both variables must exist. If only the name or only the password is defined,
                // both properties stay null.
                if (ConfigurationManager.IsVariableDefined("ADDINDK_OIS_USERNAME") && ConfigurationManager.IsVariableDefined("ADDINDK_OIS_PASSWORD"))
                {
                    Username = ConfigurationManager.GetVariable("ADDINDK_OIS_USERNAME");
                    Password = ConfigurationManager.GetVariable("ADDINDK_OIS_PASSWORD");
                }
                if (ConfigurationManager.IsVariableDefined("DF_USERNAME") && ConfigurationManager.IsVariableDefined("DF_PASSWORD"))
                {
                    DFUsername = ConfigurationManager.GetVariable("DF_USERNAME");
                    DFPassword = ConfigurationManager.GetVariable("DF_PASSWORD");
                }
                if (ConfigurationManager.IsVariableDefined("KF_TOKEN"))
                {
                    Token = ConfigurationManager.GetVariable("KF_TOKEN");
                }
                else
                {
                    // A missing token only produces a message; Run continues and Token stays null.
                    MessageCenter.Instance.ShowErrorMessage("Token til kortforsyningen er ikke sat", "Definer KF_TOKEN variable", false);
                }
                // Keeps the path only if the file exists, so callers can read an empty TLexplorer
                // as "not installed".
                string tlexplorerPath = GetProgramFilesX86()+ @"\LIFA\TLexplorer\TLexplorer.exe";
                if (System.IO.File.Exists(tlexplorerPath))
                {
                    TLexplorer = tlexplorerPath;
                }
                else
                {
                    TLexplorer = "";
                }

                project = "";
                if (System.IO.File.Exists(@"c:\transit\projekt.txt"))
                {
                    StreamReader sr = new StreamReader(@"c:\transit\projekt.txt");
                    // Only the first line is read. For an empty file ReadLine returns null, so
                    // project becomes null rather than empty.
                    project = sr.ReadLine();
                    sr.Close();
                }
            }
            return 0;
        }

        /// <summary>
        /// The string argument from the client is ignored; the event alone marks the license valid.
        /// </summary>
        private void Client_Success(string obj)
        {
            MessageCenter.Instance.ShowInfoMessage("License is valid for Ejendomsinformation", "", false);
            LicenseIsValid = true;
        }

        private void Client_Error(string obj)
        {
            MessageCenter.Instance.ShowErrorMessage("License is not valid for Ejendomsinformation", "", false);
            LicenseIsValid = false;
        }

        /// <summary>
        /// Gives 32-bit Program Files because of the process and OS bitness. A 64-bit process
        /// (IntPtr.Size 8), or a 32-bit process on 64-bit Windows (PROCESSOR_ARCHITEW6432 set),
        /// gets ProgramFiles(x86). Only 32-bit Windows falls back to ProgramFiles.
        /// </summary>
        internal static string GetProgramFilesX86()
        {
            string ProcessorArchitecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432");
            if (IntPtr.Size == 8 || (!string.IsNullOrEmpty(ProcessorArchitecture)))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }
            else
            {
                return Environment.GetEnvironmentVariable("ProgramFiles");
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Your add-in is loaded only once. You can access the singleton instance of your add-in via this property.
        /// </summary>
        internal static AddIn Instance
        {
            get { return s_AddIn; }
        }

        #endregion
    }
    /// <summary>
    /// Displays a Jordstykke in a binding by its lokalid. The cast throws for null or for values of
    /// another type.
    /// </summary>
    [ValueConversion(typeof(Jordstykke), typeof(String))]
    public class JordstykkeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((Jordstykke)value).lokalid;
        }

        /// <summary>
        /// Always returns a new, empty Jordstykke, whatever value is passed in.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new Jordstykke();
        }
    }
    /// <summary>
    /// Wraps one Excel automation session holding one workbook, and writes only to that workbook's
    /// first sheet. The constructor starts Excel immediately.
    /// </summary>
    public class CreateExcelDoc
    {
        Microsoft.Office.Interop.Excel.Application app;
        Workbook workbook;
        Worksheet worksheet;

        public bool Visible
        {
            get { return app.Visible; }
            set { app.Visible = value; }
        }

        public CreateExcelDoc()
        {
            createDoc();
        }

        public void createDoc()
        {
            // Calling createDoc again replaces the references with a new Excel instance and
            // workbook; the previous ones are not closed here.
            app = new Microsoft.Office.Interop.Excel.Application();

            workbook = app.Workbooks.Add(1);
            // Excel interop collections are 1-based, so index 1 is the first sheet.
            worksheet = workbook.Sheets[1];
        }
        public void AddText(int row, int col, string name)
        {
            // row and col are 1-based cell indices, and the string becomes the cell's value.
            worksheet.Cells[row, col] = name;
        }
        public void AutoFit(string column)
        {
            // The column reference is used as both corners of a range, then EntireColumn widens it
            // to the whole column before fitting the widths to the contents.
            worksheet.Range[column, column].EntireColumn.AutoFit();
        }
    }
    /// <summary>
    /// Open and close addin
    /// </summary>
    class Keyins
    {
        /// <summary>
        /// Key-in handlers. The unparsed text after each key-in is forwarded unchanged to the dock
        /// window.
        /// </summary>
        public static void Open(string unparsed)
        {
            DalveRia.Views.DockWindow.OpenWindow(unparsed);
        }
        public static void Close(string unparsed)
        {
            DalveRia.Views.DockWindow.CloseWindow(unparsed);
        }
        public static void Locate(string unparsed)
        {
            Locate tool = new Locate(0, 0);
            tool.InstallTool();
        }

        /// <summary>
        /// The Kote and vejnavn key-ins each install a fresh web-query tool, whose constructor
        /// reads the active model's coordinate system.
        /// </summary>
        public static void Kote(string unparsed)
        {
            LocateKote.InstallNewInstance();
        }
        public static void vejnavn(string unparsed)
        {
            LocateVejnavn.InstallNewInstance();
        }
        
    }

    /// <summary>
    /// Picks one existing element and reduces its geometry to a point list. Closed shapes go to
    /// SelectByPolygon and open linear elements go to SelectByLine on the view model.
    /// </summary>
    class LocateByElement : ElementGraphicsTool
    {
        UIViewModel parent;
        public LocateByElement(UIViewModel parent)
        {
            this.parent = parent;
        }
        protected override string GetToolName()
        {
            return "Udpeg element i kortet for at se ejendomsinformation";
        }

        protected override bool WantAccuSnap()
        {
            return false;
        }

        protected override bool WantDynamics()
        {
            return false;
        }
        /// <summary>
        /// Accepts only the five listed linear and planar types. Any other element is rejected with
        /// the fixed reason text.
        /// </summary>
        protected override bool IsElementValidForOperation(Element ele, HitPath path, out string cantAcceptReason)
        {
            cantAcceptReason = "Gyldig elementtype er Line, lLineString, complexString, Shape, ComplexShape";
            if (ele.ElementType == MSElementType.Line ||
                ele.ElementType == MSElementType.LineString ||
                ele.ElementType == MSElementType.ComplexShape ||
                ele.ElementType == MSElementType.Shape ||
                ele.ElementType == MSElementType.ComplexString
                )
            {
                return true;
            }


            return false;
        }
        /// <summary>
        /// Uses only the first agenda entry. The curve vector is stroked with default FacetOptions,
        /// then every primitive is flattened into points in order. A null curve vector skips the
        /// selection entirely.
        /// </summary>
        protected override StatusInt ProcessAgenda(DgnButtonEvent ev)
        {
            Element ele = ElementAgenda.GetEntry(0);

            CurveVector curves = CurvePathQuery.ElementToCurveVector(ele);
            if (curves != null)
            {
                List<DPoint3d> points = new List<DPoint3d>();
                // https://communities.bentley.com/platform_tech/standards/f/microstation-c-standards-community/25990/how-to-convert-polyline-to-dpoint3d-array/965378#965378
                FacetOptions options = new FacetOptions();
                curves = curves.Stroke(options);
                foreach (CurvePrimitive cve in curves)
                {
                    CurvePrimitive.CurvePrimitiveType type = cve.GetCurvePrimitiveType();
                    if (type == CurvePrimitive.CurvePrimitiveType.Arc)
                    {
                        DEllipse3d elip = new DEllipse3d();
                        cve.TryGetArc(ref elip);
                        DPoint3d st = new DPoint3d();
                        DPoint3d end = new DPoint3d();
                        DPoint3d mid = new DPoint3d();
                        // A full ellipse has no distinct start and end, so it is sampled at 0°,
                        // 120° and 240°. A partial arc is sampled at fractions 0, 0.5 and 1 of its
                        // sweep. Either way each arc contributes exactly three points.
                        if (elip.IsFull())
                        {
                            st = elip.PointAtAngle(Angle.FromDegrees(0));
                            mid = elip.PointAtAngle(Angle.FromDegrees(120));
                            end = elip.PointAtAngle(Angle.FromDegrees(240));
                        }
                        else
                        {
                            cve.FractionToPoint(0, out st);
                            cve.FractionToPoint(0.5, out mid);
                            cve.FractionToPoint(1, out end);
                        }
                        points.Add(st);
                        points.Add(mid);
                        points.Add(end);
                    }
                    else if (type == CurvePrimitive.CurvePrimitiveType.Line)
                    {
                        // Both endpoints are added, so two consecutive segments that share a
                        // vertex add that vertex twice.
                        DSegment3d segment = new DSegment3d();
                        cve.TryGetLine(ref segment);
                        points.Add(segment.StartPoint);
                        points.Add(segment.EndPoint);
                    }
                    else if (type == CurvePrimitive.CurvePrimitiveType.LineString)
                    {
                        List<DPoint3d> lstPoints = new List<DPoint3d>();
                        cve.TryGetLineString(lstPoints);
                        foreach (var pnt in lstPoints)
                        {
                            points.Add(pnt);
                        }
                    }
                }
                // The choice follows the element type, not the stroked geometry: Shape and
                // ComplexShape give a polygon, while Line, LineString and ComplexString give a
                // line.
                if (ele.ElementType == MSElementType.Shape || ele.ElementType == MSElementType.ComplexShape)
                {
                    parent.SelectByPolygon(points);
                }
                else if (ele.ElementType == MSElementType.Line ||
                    ele.ElementType == MSElementType.LineString ||
                    ele.ElementType == MSElementType.ComplexString)
                {
                    parent.SelectByLine(points);
                }

            }
            // The result is always Error. The work for the pick is done through the view-model
            // calls above rather than by modifying the element.
            return StatusInt.Error;
        }

        public override StatusInt OnElementModify(Element element)
        {
            return StatusInt.Error;
        }
        protected override void OnPostInstall()
        {
            // Snapping and locate are switched off before the base install, so clicks are taken as
            // plain picks for this tool.
            AccuSnap.SnapEnabled = false;
            AccuSnap.LocateEnabled = false;
            base.OnPostInstall();
            NotificationManager.OutputPrompt("Vælg element");
        }
        protected override bool OnInstall()
        {
            // Pick makes the tool take its element from the user's click rather than from a
            // selection set or fence.
            SetElementSource(ElementSource.Pick);
            return true;
        }
        protected override bool OnResetButton(DgnButtonEvent ev)
        {
            this.ExitTool();
            return true;
        }
        protected override void OnRestartTool()
        {
            // Restarting installs a new instance bound to the same view model.
            InstallNewInstance(parent);
        }
        public static void InstallNewInstance(UIViewModel parent)
        {
            LocateByElement tool = new LocateByElement(parent);
            tool.InstallTool();
        }

    }
    /// <summary>
    /// Collects clicked points as polygon vertices. On reset, two or more points are sent to
    /// SelectByPolygon, then the tool exits.
    /// </summary>
    class LocateByPolygon : DgnPrimitiveTool
    {
        UIViewModel parent;
        List<DPoint3d> points;
        public LocateByPolygon(int toolId, int prompt, UIViewModel parent) : base(toolId, prompt)
        {
            this.parent = parent;
            points = new List<DPoint3d>();
        }
        protected override string GetToolName()
        {
            return "Tegn polygon i kortet for at se ejendomsinformation";
        }

        protected override void OnPostInstall()
        {
            base.OnPostInstall();
        }
        protected override bool OnDataButton(DgnButtonEvent ev)
        {
            // Dynamics start only with the first click; later clicks just append vertices.
            if (points.Count == 0)
            {
                BeginDynamics();
            }
            points.Add(ev.Point);
            return true;
        }
        protected override bool OnResetButton(DgnButtonEvent ev)
        {
            // With zero or one click, reset exits without selecting anything. With two points the
            // view model receives a degenerate polygon.
            if (points.Count > 1)
            {
                parent.SelectByPolygon(points);
            }
            ExitTool();
            return true;
        }
        protected override void OnRestartTool()
        {
            // Clears the collected points before a fresh instance with its own empty list is
            // installed.
            points = new List<DPoint3d>();
            InstallNewInstance(parent);
        }
        public static void InstallNewInstance(UIViewModel parent)
        {
            LocateByPolygon tool = new LocateByPolygon(0, 0, parent);
            tool.InstallTool();
        }
    }
    /// <summary>
    /// Same click-and-reset flow as LocateByPolygon, but the points are handed over as a line for
    /// SelectByLine.
    /// </summary>
    class LocateByLine : DgnPrimitiveTool
    {
        UIViewModel parent;
        List<DPoint3d> points;
        public LocateByLine(int toolId, int prompt, UIViewModel parent) : base(toolId, prompt)
        {
            this.parent = parent;
            points = new List<DPoint3d>();
        }
        protected override string GetToolName()
        {
            return "Tegn linje i kortet for at se ejendomsinformation";
        }

        protected override void OnPostInstall()
        {
            base.OnPostInstall();
        }
        protected override bool OnDataButton(DgnButtonEvent ev)
        {
            if (points.Count == 0)
            {
                BeginDynamics();
            }
            points.Add(ev.Point);
            return true;
        }
        protected override bool OnResetButton(DgnButtonEvent ev)
        {
            // At least two clicks are needed to form a line; fewer just exit.
            if (points.Count > 1)
            {
                parent.SelectByLine(points);
            }
            ExitTool();
            return true;
        }
        protected override void OnRestartTool()
        {
            points = new List<DPoint3d>();
            InstallNewInstance(parent);
        }
        public static void InstallNewInstance(UIViewModel parent)
        {
            LocateByLine tool = new LocateByLine(0, 0, parent);
            tool.InstallTool();
        }
    }
    /// <summary>
    /// Forwards every data-button event straight to the view model's DataPoint. The tool stays
    /// active until reset.
    /// </summary>
    class LocateByPoint : DgnPrimitiveTool
    {
        UIViewModel parent;
        public LocateByPoint(int toolId, int prompt, UIViewModel parent) : base(toolId, prompt)
        {
            this.parent = parent;
        }
        protected override string GetToolName()
        {
            return "Klik i kortet for at se ejendomsinformation";
        }

        protected override void OnPostInstall()
        {
            base.OnPostInstall();
        }
        protected override bool OnDataButton(DgnButtonEvent ev)
        {
            parent.DataPoint(ev);
            return true;
        }
        protected override bool OnResetButton(DgnButtonEvent ev)
        {
            ExitTool();
            return true;
        }
        protected override void OnRestartTool()
        {
            InstallNewInstance(parent);
        }
        public static void InstallNewInstance(UIViewModel parent)
        {
            LocateByPoint tool = new LocateByPoint(0, 0, parent);
            tool.InstallTool();
        }
    }
    partial class LocateVejnavn : DgnPrimitiveTool
    {
        /// <summary>
        /// Coordinate system of the active model, used as the source. wgs84 is the target system
        /// for the reverse street lookup.
        /// </summary>
        private Bentley.GeoCoordinatesNET.DgnGCS GCS;
        private Bentley.GeoCoordinatesNET.BaseGCS wgs84;
        /// <summary>
        /// A WebClient runs one async operation at a time, so it is replaced whenever a request is
        /// still running.
        /// </summary>
        private System.Net.WebClient wc = new System.Net.WebClient();
        /// <summary>
        /// Forces "." as the decimal separator whatever the culture, so 12.5 is never written as
        /// 12,5 in the query string.
        /// </summary>
        private NumberFormatInfo nfi = new NumberFormatInfo();
        public LocateVejnavn(int toolId, int prompt) : base(toolId, prompt)
        {
            GCS = Bentley.GeoCoordinatesNET.DgnGCS.FromModel(Session.Instance.GetActiveDgnModelRef(),true);
            nfi.NumberDecimalSeparator = ".";
            nfi.NumberGroupSeparator = ",";

            wc.Encoding = System.Text.Encoding.UTF8;
            wc.DownloadStringCompleted += wc_DownloadStringCompleted;
            wgs84 = new Bentley.GeoCoordinatesNET.BaseGCS("EPSG:4326");
            // The instance is still created without a coordinate system, but OnInstall then
            // returns false, so the tool never activates.
            if (GCS == null)
            {
                MessageCenter.Instance.ShowErrorMessage("Filen er ikke stemplet med et koordinatsystem. \nProgrammet kan kun bruges på filer som er stemplet med et koordinatsystem.", "", false);
            }
        }
        protected override string GetToolName()
        {
            return "Vejnavn";
        }

        protected override void OnPostInstall()
        {
            base.OnPostInstall();
            NotificationManager.OutputPrompt("Klik i kortet hvor vejnavnet skal placeres");
        }
        protected override bool OnInstall()
        {
            return GCS != null;
        }
        protected override bool OnDataButton(DgnButtonEvent ev)
        {

            // Without a valid license the click only shows a message, and the tool stays
            // installed.
            if (AddIn.LicenseIsValid)
            {
                var activemodelinfo = Session.Instance.GetActiveDgnModel().GetModelInfo();
                // Converts UORs to meters and carries only X and Y. With UorPerMeter 1000, for
                // example, X = 500000 UOR becomes 500 m.
                DPoint3d point = new DPoint3d(ev.Point.X / activemodelinfo.UorPerMeter, ev.Point.Y / activemodelinfo.UorPerMeter);
                Bentley.GeometryNET.GeoPoint latlong = new Bentley.GeometryNET.GeoPoint();
                Bentley.GeometryNET.GeoPoint wgs84latlong = new Bentley.GeometryNET.GeoPoint();
                DPoint3d wgs84point = new DPoint3d();
                // Conversion chain: model cartesian, then the model's lat/long, then WGS84
                // lat/long, then WGS84 cartesian values for x and y.
                GCS.LatLongFromCartesian(ref latlong, ref point);

                GCS.LatLongFromLatLong(ref wgs84latlong, ref latlong, wgs84);
                wgs84.CartesianFromLatLong(ref wgs84point, ref wgs84latlong);

                string x = wgs84point.X.ToString(nfi);
                string y = wgs84point.Y.ToString(nfi);

                string url = $"https://api.dataforsyningen.dk/vejstykker/reverse?x={x}&y={y}&format=geojson";
                // A request still in flight keeps running on the old client, and its completion
                // handler stays attached.
                if (wc.IsBusy)
                {
                    wc = new System.Net.WebClient();
                    wc.Encoding = System.Text.Encoding.UTF8;
                    wc.DownloadStringCompleted += wc_DownloadStringCompleted;
                }
                // Returns immediately. The original click point, in UORs, travels as user state
                // and arrives with the completion event.
                wc.DownloadStringAsync(new Uri(url), ev.Point);
            }
            else
            {
                MessageCenter.Instance.ShowErrorMessage("License is not valid for kote værktøjet", "", true);
            }



            return true;
        }


        protected override bool OnResetButton(DgnButtonEvent ev)
        {
            ExitTool();
            return true;
        }
        protected override void ExitTool()
        {
            base.ExitTool();
        }
        protected override void OnRestartTool()
        {
            InstallNewInstance();
        }
        public static void InstallNewInstance()
        {
            LocateVejnavn tool = new LocateVejnavn(0, 0);
            tool.InstallTool();
        }


    }
    partial class LocateKote : DgnPrimitiveTool
    {

        /// <summary>
        /// The UTM zone 32 system (EPSG:25832) is the target for the elevation query, and GCS is
        /// the active model's source system.
        /// </summary>
        private Bentley.Interop.MicroStationDGN.GeographicCoordinateSystem utm32;
        private Bentley.Interop.MicroStationDGN.GeographicCoordinateSystem GCS;
        private System.Net.WebClient wc = new System.Net.WebClient();
        private NumberFormatInfo nfi = new NumberFormatInfo();
        /// <summary>
        /// Uses the COM application object for the coordinate conversions, unlike the .NET
        /// geo-coordinate API used by LocateVejnavn.
        /// </summary>
        Bentley.Interop.MicroStationDGN.Application app = Utilities.ComApp;
        public LocateKote(int toolId, int prompt) : base(toolId, prompt)
        {
            GCS = app.ActiveModelReference.GetGCS(true);
            nfi.NumberDecimalSeparator = ".";
            nfi.NumberGroupSeparator = ",";

            utm32 = app.CreateGCSFromKeyName("EPSG:25832");
            wc.Encoding = System.Text.Encoding.UTF8;
            wc.DownloadStringCompleted += wc_DownloadStringCompleted;
            // Creates the shared cell definition "kote" only if the file does not have one yet. It
            // is two crossing lines, each 0.002 master units long and centered on the origin. With
            // UorPerMaster 1000, for example, each arm runs from -1 to 1 UOR.
            if (Session.Instance.GetActiveDgnFile().GetNamedSharedCellDefinitions().Where(m => m.CellName == "kote").Count() == 0)
            {
                DgnModel dm = Session.Instance.GetActiveDgnModel();
                double uor = dm.GetModelInfo().UorPerMaster;
                SharedCellDefinitionElement scde = new SharedCellDefinitionElement(dm, "kote");
                // IsAnnotation makes the cell follow annotation scale, so the marker's placed size
                // depends on that scale rather than on the tiny definition size.
                scde.IsAnnotation = true;
                LineElement line1 = new LineElement(dm, null, new DSegment3d(new DPoint3d(-0.001 * uor, 0), new DPoint3d(0.001 * uor, 0)));
                LineElement line2 = new LineElement(dm, null, new DSegment3d(new DPoint3d(0, -0.001 * uor), new DPoint3d(0, 0.001 * uor)));
                scde.AddChildElement(line1);
                scde.AddChildElement(line2);
                // AddChildComplete closes the child list and must follow the last AddChildElement
                // and precede AddToModel.
                scde.AddChildComplete();
                scde.AddToModel();
            }
            // As in LocateVejnavn, a missing coordinate system only produces a message here, and
            // OnInstall blocks activation.
            if (GCS == null)
            {
                MessageCenter.Instance.ShowErrorMessage("Filen er ikke stemplet med et koordinatsystem. \nProgrammet kan kun bruges på filer som er stemplet med et koordinatsystem.", "", false);
            }
        }
        protected override string GetToolName()
        {
            return "Kote";
        }

        protected override void OnPostInstall()
        {
            base.OnPostInstall();
            NotificationManager.OutputPrompt("Klik i kortet for sætte en kote");
        }
        protected override bool OnInstall()
        {
            return GCS != null;
        }
        protected override bool OnDataButton(DgnButtonEvent ev)
        {

            if (AddIn.LicenseIsValid)
            {
                var activemodelinfo = Session.Instance.GetActiveDgnModel().GetModelInfo();
                // Divides by UorPerMeter to get meters and passes only X and Y, since the
                // conversion is two-dimensional.
                Bentley.Interop.MicroStationDGN.Point2d point = app.Point2dFromXY(ev.Point.X / activemodelinfo.UorPerMeter, ev.Point.Y / activemodelinfo.UorPerMeter);
                Bentley.Interop.MicroStationDGN.GeoPoint2D latlong = GCS.LatLongFromCartesian2d(ref point);

                // Model cartesian is converted to lat/long, reprojected into the UTM 32 datum, and
                // then to UTM easting and northing.
                Bentley.Interop.MicroStationDGN.GeoPoint2D utmlatlong = GCS.LatLongFromLatLong2d(ref latlong, utm32);
                Bentley.Interop.MicroStationDGN.Point2d utm = utm32.CartesianFromLatLong2d(ref utmlatlong);

                string x = utm.X.ToString(nfi);
                string y = utm.Y.ToString(nfi);
                // The credentials come from AddIn. If they were never defined they interpolate as
                // empty strings. The point is sent as POINT(x y) with a space between easting and
                // northing.
                string url = $"https://services.datafordeler.dk/DHMTerraen/DHMKoter/1.0.0/GEOREST/HentKoter?username={AddIn.DFUsername}&password={AddIn.DFPassword}&geop=POINT({x} {y})";
                if (wc.IsBusy)
                {
                    wc = new System.Net.WebClient();
                    wc.Encoding = System.Text.Encoding.UTF8;
                    wc.DownloadStringCompleted += wc_DownloadStringCompleted;
                }
                // Like LocateVejnavn, the click point in UORs is passed as user state with the
                // asynchronous request.
                wc.DownloadStringAsync(new Uri(url), ev.Point);
            }
            else
            {
                MessageCenter.Instance.ShowErrorMessage("License is not valid for kote værktøjet", "", true);
            }



            return true;
        }


        protected override bool OnResetButton(DgnButtonEvent ev)
        {
            ExitTool();
            return true;
        }
        protected override void ExitTool()
        {
            base.ExitTool();
        }
        protected override void OnRestartTool()
        {
            InstallNewInstance();
        }
        public static void InstallNewInstance()
        {
            LocateKote tool = new LocateKote(0, 0);
            tool.InstallTool();
        }


    }

}
