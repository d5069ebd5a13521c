// Stand-in for MicroStation's host program: loads an add-in as MicroStation does (the class with
// AddInAttribute, created through its IntPtr constructor, Run, the key-in table CommandTable.xml),
// then takes typed lines: key-ins, "data X Y" (a data button at X, Y in master units), "reset" and
// "exit" (unloads the add-in); key-ins chained with ";" on one line run one after another. Web replies
// reach the add-in on the host's thread, as on MicroStation's UI thread: after each line the host runs
// them until no download is left.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Bentley.DgnPlatformNET;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;

namespace MicroStation
{
    public class Host : SynchronizationContext
    {
        readonly Assembly assembly;
        readonly AddIn addIn;
        readonly Dictionary<string, string> keyins = new Dictionary<string, string>();
        readonly BlockingCollection<Action> posted = new BlockingCollection<Action>();
        int downloads;

        // gcsKeyName stamps the active design file's model with a coordinate system ("" leaves it unstamped).
        public Host(Assembly assembly, string gcsKeyName)
        {
            this.assembly = assembly;
            ReplacementServices.Start();
            Session.Instance = new Session(gcsKeyName);
            DgnTool.Active = null;
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            Type type = types.First(t => t.IsDefined(typeof(AddInAttribute), false));
            // MicroStation passes the add-in its module handle here, but this stub always passes
            // IntPtr.Zero.
            addIn = (AddIn)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { IntPtr.Zero }, null);
            XNamespace ns = "http://www.bentley.com/schemas/1.0/MicroStation/AddIn/KeyinTree.xsd";
            foreach (XElement handler in XDocument.Load(assembly.GetManifestResourceStream("CommandTable.xml")).Descendants(ns + "KeyinHandler"))
                keyins[((string)handler.Attribute("Keyin")).ToUpperInvariant()] = (string)handler.Attribute("Function");
            Do(() => addIn.Run(new string[0]));
        }

        public override void Post(SendOrPostCallback d, object state) => posted.Add(() => d(state));
        public override void OperationStarted() => Interlocked.Increment(ref downloads);
        public override void OperationCompleted() => Interlocked.Decrement(ref downloads);

        public void Type(string line) => Do(() => Array.ForEach(line.Split(';'), Key));

        void Key(string line)
        {
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            DgnTool tool = DgnTool.Active;
            switch (words[0].ToLowerInvariant())
            {
                case "data":
                    double uor = Session.Instance.GetActiveDgnModel().GetModelInfo().UorPerMaster;
                    var point = new DPoint3d(double.Parse(words[1], CultureInfo.InvariantCulture) * uor, double.Parse(words[2], CultureInfo.InvariantCulture) * uor);
                    Run(() => tool?.OnDataButton(new DgnButtonEvent(point)));
                    break;
                case "reset":
                    Run(() => tool?.OnResetButton(new DgnButtonEvent(new DPoint3d())));
                    break;
                case "exit":
                    Run(() => addIn.OnUnloaded(new AddIn.UnloadedEventArgs()));
                    break;
                default:
                    string text = string.Join(" ", words).ToUpperInvariant();
                    string keyin = keyins.Keys.Where(k => text == k || text.StartsWith(k + " ")).OrderBy(k => k.Length).LastOrDefault();
                    if (keyin == null)
                    {
                        Console.WriteLine("Unknown key-in: " + line);
                        return;
                    }
                    string function = keyins[keyin];
                    MethodInfo method = assembly.GetType(function.Substring(0, function.LastIndexOf('.')))
                        .GetMethod(function.Substring(function.LastIndexOf('.') + 1), BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    Run(() => method.Invoke(null, new object[] { string.Join(" ", words.Skip(keyin.Split(' ').Length)) }));
                    break;
            }
        }

        // Runs an action of the add-in's, then the replies to the downloads it started, on this thread.
        void Do(Action action)
        {
            SynchronizationContext old = Current;
            SetSynchronizationContext(this);
            try
            {
                Run(action);
                while (Volatile.Read(ref downloads) > 0 || posted.Count > 0)
                    if (posted.TryTake(out Action reply, 100)) Run(reply);
            }
            finally { SetSynchronizationContext(old); }
        }

        static void Run(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Console.WriteLine(e.GetType().Name + ": " + e.Message);
            }
        }

        static void Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            var host = new Host(Assembly.LoadFrom(args[0]), Environment.GetEnvironmentVariable("DALVERIA_GCS") ?? "EPSG:25832");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                host.Type(line);
                if (line.Trim().ToLowerInvariant() == "exit") break;
            }
        }
    }
}
