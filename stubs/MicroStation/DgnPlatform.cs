// Stand-in for MicroStation's Bentley.DgnPlatformNET: configuration, messages, tools and their events,
// design files and models held in memory (the model prints what is added to it or deleted from it),
// colours, text and item types, with the members that DalveRia calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;

namespace Bentley.DgnPlatformNET
{
    public enum StatusInt { Success = 0, Error = 32768 }
    public enum MSElementType { Line = 3, LineString = 4, Shape = 6, ComplexString = 12, ComplexShape = 14, Text = 17, SharedCell = 35, SharedCellDefinition = 68 }
    public enum ElementSource { Pick }

    public static class ConfigurationManager
    {
        // MicroStation configuration variables, read from the process environment.
        public static bool IsVariableDefined(string name) => Environment.GetEnvironmentVariable(name) != null;
        public static string GetVariable(string name) => Environment.GetEnvironmentVariable(name);
    }

    public static class NotificationManager
    {
        /// <summary>
        /// Printed to standard output, whereas MicroStation shows the prompt in its status bar.
        /// </summary>
        public static void OutputPrompt(string prompt) => Console.WriteLine("Prompt: " + prompt);
    }

    public static class AccuSnap
    {
        public static bool SnapEnabled { get; set; } = true;
        public static bool LocateEnabled { get; set; } = true;
    }

    public class DgnButtonEvent
    {
        public DgnButtonEvent(DPoint3d point) { Point = point; }
        public DPoint3d Point { get; }
    }

    public class HitPath { }

    public class DgnModelRef { }

    public class ModelInfo
    {
        /// <summary>
        /// Both are fixed at 1000 here, so a master unit and a meter have the same size in every
        /// model, whereas MicroStation takes them from the model's working units.
        /// </summary>
        public double UorPerMaster => 1000;
        public double UorPerMeter => 1000;
    }

    public class DgnModel : DgnModelRef
    {
        readonly ModelInfo info = new ModelInfo();
        internal readonly List<Element> Elements = new List<Element>();
        internal readonly List<RgbColorDef> ColorTable = new List<RgbColorDef>();
        internal readonly DgnFile File;
        // EPSG key name of the model's coordinate system; empty when the file is not stamped.
        internal readonly string GcsKeyName;
        internal DgnModel(DgnFile file, string gcsKeyName) { File = file; GcsKeyName = gcsKeyName; }
        public ModelInfo GetModelInfo() => info;

        internal void Change(Element element, string change)
        {
            lock (Elements)
            {
                // A shared cell definition is kept in the file, not drawn in the model.
                if (change == "+" && element is SharedCellDefinitionElement definition) File.SharedCells.Add(definition);
                else if (change == "+") Elements.Add(element);
                else if (change == "-") Elements.Remove(element);
                Console.WriteLine(change + " " + element);
            }
        }
    }

    public class DgnFile
    {
        internal readonly List<SharedCellDefinitionElement> SharedCells = new List<SharedCellDefinitionElement>();
        internal readonly Dictionary<string, ItemTypeLibrary> ItemTypeLibraries = new Dictionary<string, ItemTypeLibrary>();
        public IEnumerable<SharedCellDefinitionElement> GetNamedSharedCellDefinitions() => SharedCells.ToArray();
    }

    public abstract class DgnTool
    {
        // The tool that the host sends data and reset buttons to.
        internal static DgnTool Active;
        protected virtual string GetToolName() => GetType().Name;
        protected virtual bool OnInstall() => true;
        protected virtual void OnPostInstall() { }
        protected virtual void OnCleanup() { }
        protected abstract void OnRestartTool();
        protected internal virtual bool OnDataButton(DgnButtonEvent ev) => false;
        protected internal virtual bool OnResetButton(DgnButtonEvent ev) => false;

        public StatusInt InstallTool()
        {
            if (!OnInstall()) return StatusInt.Error;
            Active?.OnCleanup();
            Active = this;
            OnPostInstall();
            return StatusInt.Success;
        }

        protected virtual void ExitTool()
        {
            if (Active != this) return;
            Active = null;
            OnCleanup();
        }
    }

    public abstract class DgnPrimitiveTool : DgnTool
    {
        protected DgnPrimitiveTool(int toolId, int prompt) { }
        // Dynamics only draw on screen.
        protected void BeginDynamics() { }
    }

    public class ElementAgenda : List<Element>
    {
        public Element GetEntry(uint index) => this[(int)index];
    }

    public abstract class ElementGraphicsTool : DgnTool
    {
        protected ElementAgenda ElementAgenda { get; } = new ElementAgenda();
        /// <summary>
        /// The source is ignored and OnDataButton always locates one element under the point,
        /// whereas MicroStation can also take elements from a selection set or a fence.
        /// </summary>
        protected void SetElementSource(ElementSource source) { }
        protected virtual bool WantAccuSnap() => true;
        protected virtual bool WantDynamics() => false;
        protected virtual bool IsElementValidForOperation(Element element, HitPath path, out string cantAcceptReason) { cantAcceptReason = ""; return true; }
        /// <summary>
        /// This default returns Success without calling OnElementModify, whereas MicroStation's
        /// default runs OnElementModify on each agenda entry, so a tool that does not override
        /// ProcessAgenda changes nothing here.
        /// </summary>
        protected virtual StatusInt ProcessAgenda(DgnButtonEvent ev) => StatusInt.Success;
        public abstract StatusInt OnElementModify(Element element);

        // Locates the newest element whose range holds the point (one master unit tolerance) and processes it.
        protected internal override bool OnDataButton(DgnButtonEvent ev)
        {
            DgnModel model = Bentley.MstnPlatformNET.Session.Instance.GetActiveDgnModel();
            double t = model.GetModelInfo().UorPerMaster;
            string reason = "";
            Element hit;
            lock (model.Elements)
                hit = model.Elements.LastOrDefault(e => e.Points.Length > 0
                    && ev.Point.X >= e.Points.Min(p => p.X) - t && ev.Point.X <= e.Points.Max(p => p.X) + t
                    && ev.Point.Y >= e.Points.Min(p => p.Y) - t && ev.Point.Y <= e.Points.Max(p => p.Y) + t);
            if (hit == null || !IsElementValidForOperation(hit, new HitPath(), out reason))
            {
                Console.WriteLine("Element not accepted " + reason);
                return false;
            }
            ElementAgenda.Clear();
            ElementAgenda.Add(hit);
            ProcessAgenda(ev);
            return true;
        }
    }

    public static class CurvePathQuery
    {
        /// <summary>
        /// Any element with two or more points, a shape included, becomes one open line or line
        /// string here, whereas MicroStation gives a closed loop for a shape and keeps arcs and
        /// curves.
        /// </summary>
        public static CurveVector ElementToCurveVector(Element element)
        {
            if (element.Points.Length < 2) return null;
            var type = element.ElementType == MSElementType.Line ? CurvePrimitive.CurvePrimitiveType.Line : CurvePrimitive.CurvePrimitiveType.LineString;
            return new CurveVector { new CurvePrimitive(type, element.Points) };
        }
    }

    public struct RgbColorDef
    {
        public byte Red, Green, Blue;
        public RgbColorDef(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
    }

    public static class RasterAttachmentQuery
    {
        // The model's colour table grows by each colour asked for; the index is its place in the table.
        public static StatusInt ColorIndexFromRgbInModel(out uint colorIndex, DgnModel model, RgbColorDef color)
        {
            lock (model.ColorTable)
            {
                if (!model.ColorTable.Contains(color)) model.ColorTable.Add(color);
                colorIndex = (uint)model.ColorTable.IndexOf(color);
            }
            return StatusInt.Success;
        }
    }

    public class ElementPropertiesSetter
    {
        uint? color;
        public void SetColor(uint colorIndex) { color = colorIndex; }
        public bool Apply(Element element)
        {
            if (color.HasValue) element.Color = color;
            return true;
        }
    }

    public class DgnTextStyle
    {
        public static DgnTextStyle GetSettings(DgnFile file) => new DgnTextStyle();
    }

    public class TextBlock
    {
        internal string Text = "";
        internal DPoint3d Origin;
        internal readonly DgnModel Model;
        public TextBlock(DgnTextStyle textStyle, DgnModelRef modelRef) { Model = (DgnModel)modelRef; }
        public void AppendText(string text) { Text += text; }
        public void SetUserOrigin(DPoint3d origin) { Origin = origin; }
    }

    public class CustomProperty
    {
        public enum TypeKind { String, Integer }
        internal readonly string Name;
        internal CustomProperty(string name) { Name = name; }
        public TypeKind Type { get; set; }
    }

    public class ItemType
    {
        internal readonly string Name;
        internal readonly List<CustomProperty> Properties = new List<CustomProperty>();
        internal ItemType(string name) { Name = name; }
        public CustomProperty AddProperty(string name)
        {
            var property = new CustomProperty(name);
            Properties.Add(property);
            return property;
        }
    }

    public class ItemTypeLibrary : IDisposable
    {
        readonly string name;
        readonly DgnFile file;
        readonly List<ItemType> types = new List<ItemType>();
        ItemTypeLibrary(string name, DgnFile file) { this.name = name; this.file = file; }
        public static ItemTypeLibrary FindByName(string name, DgnFile file) => file.ItemTypeLibraries.TryGetValue(name, out var library) ? library : null;
        public static ItemTypeLibrary Create(string name, DgnFile file) => new ItemTypeLibrary(name, file);
        public ItemType AddItemType(string name)
        {
            var type = new ItemType(name);
            types.Add(type);
            return type;
        }
        public ItemType GetItemTypeByName(string name) => types.FirstOrDefault(t => t.Name == name);
        public bool Write()
        {
            file.ItemTypeLibraries[name] = this;
            return true;
        }
        public void Dispose() { }
    }

    public class CustomItemHost
    {
        readonly Element element;
        public CustomItemHost(Element element, bool scheduleChanges) { this.element = element; }
        public IDgnECInstance ApplyCustomItem(ItemType itemType, bool scheduleChanges) => new ItemInstance(element, itemType);
    }
}

namespace Bentley.ECObjects.Instance
{
    public interface IECPropertyValue
    {
        string StringValue { get; set; }
        int IntValue { get; set; }
    }
}

namespace Bentley.DgnPlatformNET.DgnEC
{
    using Bentley.ECObjects.Instance;

    public interface IDgnECInstance
    {
        IECPropertyValue FindPropertyValue(string accessString);
        void WriteChanges();
    }

    class PropertyValue : IECPropertyValue
    {
        public string StringValue { get; set; }
        public int IntValue { get; set; }
        public override string ToString() => StringValue ?? IntValue.ToString();
    }

    // An item type's instance on an element; its property names are EC names (a space is "__x0020__").
    class ItemInstance : IDgnECInstance
    {
        readonly Element element;
        readonly ItemType itemType;
        readonly Dictionary<string, IECPropertyValue> values = new Dictionary<string, IECPropertyValue>();
        internal ItemInstance(Element element, ItemType itemType)
        {
            this.element = element;
            this.itemType = itemType;
            foreach (CustomProperty p in itemType.Properties) values[p.Name.Replace(" ", "__x0020__")] = new PropertyValue();
        }
        public IECPropertyValue FindPropertyValue(string accessString) => values.TryGetValue(accessString, out var value) ? value : null;
        public void WriteChanges()
        {
            element.Item = itemType.Name + " " + string.Join(", ", values.Select(v => v.Key + "=" + v.Value));
            element.Model.Change(element, "~");
        }
    }
}

namespace Bentley.DgnPlatformNET.Elements
{
    using Bentley.MstnPlatformNET;

    public class Element
    {
        internal readonly DgnModel Model;
        internal DPoint3d[] Points;
        internal string Label = "";
        internal uint? Color;
        internal string Item;
        internal Element(DgnModel model, MSElementType type, params DPoint3d[] points) { Model = model; ElementType = type; Points = points; }
        public MSElementType ElementType { get; }
        public bool IsDeleted { get; private set; }

        public StatusInt AddToModel()
        {
            Model.Change(this, "+");
            return StatusInt.Success;
        }

        public StatusInt DeleteFromModel()
        {
            IsDeleted = true;
            Model.Change(this, "-");
            return StatusInt.Success;
        }

        public override string ToString()
        {
            double uor = Model.GetModelInfo().UorPerMaster;
            return ElementType + Label + (Color.HasValue ? " colour " + Color : "") + " at "
                + string.Join(" ", Points.Select(p => FormattableString.Invariant($"({p.X / uor:0.########}, {p.Y / uor:0.########})")))
                + (Item == null ? "" : " item " + Item);
        }
    }

    public class LineElement : Element
    {
        /// <summary>
        /// The template is ignored, so the line takes no symbology from it, whereas MicroStation
        /// copies symbology such as colour and level from a template element; the same holds for
        /// the shapes, text and shared cells below.
        /// </summary>
        public LineElement(DgnModel model, Element template, DSegment3d segment) : base(model, MSElementType.Line, segment.StartPoint, segment.EndPoint) { }
    }

    public class ShapeElement : Element
    {
        public ShapeElement(DgnModel model, Element template, DPoint3d[] points) : base(model, MSElementType.Shape, points) { }
    }

    public class TextHandlerBase : Element
    {
        internal TextHandlerBase(TextBlock textBlock) : base(textBlock.Model, MSElementType.Text, textBlock.Origin) { Label = " \"" + textBlock.Text + "\""; }
    }

    public class TextElement : TextHandlerBase
    {
        TextElement(TextBlock textBlock) : base(textBlock) { }
        public static TextHandlerBase CreateElement(Element templateElement, TextBlock textBlock) => new TextElement(textBlock);
    }

    public class SharedCellDefinitionElement : Element
    {
        readonly List<Element> children = new List<Element>();
        public SharedCellDefinitionElement(DgnModel model, string cellName) : base(model, MSElementType.SharedCellDefinition) { CellName = cellName; Label = " " + cellName; }
        public string CellName { get; }
        public bool IsAnnotation { get; set; }
        public void AddChildElement(Element child) { children.Add(child); }
        public void AddChildComplete() { Points = children.SelectMany(c => c.Points).ToArray(); }
    }

    public class SharedCellElement : Element
    {
        /// <summary>
        /// Rotation and scale are ignored and only the origin is kept, whereas MicroStation places
        /// the cell rotated and scaled by them.
        /// </summary>
        public SharedCellElement(DgnModel model, Element template, string cellName, DPoint3d origin, DMatrix3d rotation, DPoint3d scale) : base(model, MSElementType.SharedCell, origin)
        {
            if (!model.File.SharedCells.Any(d => d.CellName == cellName)) throw new ArgumentException("No shared cell definition " + cellName);
            Label = " " + cellName;
        }
    }
}
