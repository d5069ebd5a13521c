// Stand-in for MicroStation's Bentley.MstnPlatformNET (add-in base, message center, session with one
// design file and model in memory), its WPF hosts, Bentley.UI.Mvvm and Bentley.Windowing: the members
// that DalveRia calls. Messages are printed to standard output.
using System;
using System.ComponentModel;
using System.Windows.Input;
using Bentley.DgnPlatformNET;

namespace Bentley.MstnPlatformNET
{
    [AttributeUsage(AttributeTargets.Class)]
    public class AddInAttribute : Attribute
    {
        public string MdlTaskID { get; set; }
    }

    public abstract class AddIn
    {
        public class UnloadedEventArgs : EventArgs { }
        protected AddIn(IntPtr mdlDesc) { }
        protected internal abstract int Run(string[] commandLine);
        protected internal virtual void OnUnloaded(UnloadedEventArgs eventArgs) { }
    }

    public class MessageCenter
    {
        public static MessageCenter Instance { get; } = new MessageCenter();
        /// <summary>
        /// openAlertBox is ignored and every message is only printed, whereas MicroStation also
        /// opens an alert dialog when it is true.
        /// </summary>
        public void ShowErrorMessage(string brief, string detailed, bool openAlertBox) => Show("Error", brief, detailed);
        public void ShowInfoMessage(string brief, string detailed, bool openAlertBox) => Show("Info", brief, detailed);
        static void Show(string kind, string brief, string detailed) => Console.WriteLine(kind + ": " + brief + (string.IsNullOrEmpty(detailed) ? "" : " (" + detailed + ")"));
    }

    public class Session
    {
        readonly DgnFile file = new DgnFile();
        readonly DgnModel model;
        // One active design file with one model; gcsKeyName stamps it ("" when not stamped).
        internal Session(string gcsKeyName) { model = new DgnModel(file, gcsKeyName); }
        public static Session Instance { get; internal set; }
        public DgnFile GetActiveDgnFile() => file;
        public DgnModel GetActiveDgnModel() => model;
        public DgnModelRef GetActiveDgnModelRef() => model;
    }
}

namespace Bentley.MstnPlatformNET.InteropServices
{
    public static class Utilities
    {
        public static Bentley.Interop.MicroStationDGN.Application ComApp { get; } = new Bentley.Interop.MicroStationDGN.Application();
    }
}

namespace Bentley.MstnPlatformNET.WPF
{
    // The WPF hosts of tool settings and dockable windows keep their content; nothing is drawn.
    public class ToolSettingsHost : IDisposable
    {
        public string Title { get; set; }
        public object Content { get; set; }
        public void Attach(AddIn addIn) { }
        public void Detach() { }
        public void Dispose() { }
    }

    public class DockableWindow
    {
        public string Title { get; set; }
        public object Content { get; set; }
        public void Attach(AddIn addIn, string windowId, System.Drawing.Size size) { }
        public void Detach() { }
        public void Show() { }
        public void Close() => OnClosed(EventArgs.Empty);
        protected virtual void OnClosed(EventArgs e) { }
    }
}

namespace Bentley.UI.Mvvm
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public class RelayCommand : ICommand
    {
        readonly Action execute;
        public RelayCommand(Action execute) { this.execute = execute; }
        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => execute();
    }
}

namespace Bentley.Windowing
{
    public class ContentCloseEventArgs : EventArgs { }
}
