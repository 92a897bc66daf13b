// Stand-in for Silverlight for Windows Phone (System.Windows.*) and the phone's IsolatedStorageSettings: only the
// types and members that the app and its XAML use. Elements keep their values; there is no layout and no drawing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Newtonsoft.Json;
using Phone;

namespace System.Windows
{
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public class RoutedEventArgs : EventArgs { }
    public enum Visibility { Visible, Collapsed }
    public enum TextAlignment { Center, Left, Right, Justify }
    public enum MessageBoxResult { None, OK, Cancel }

    public struct Point
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class UIElement
    {
        public Visibility Visibility { get; set; }
        public bool IsHitTestVisible { get; set; } = true;
        public Dispatcher Dispatcher { get { return Emulator.Dispatcher; } }
        public event EventHandler<GestureEventArgs> Tap;
        public event MouseButtonEventHandler MouseLeftButtonUp;

        /// <summary>
        /// A tap reaches the element whatever its Visibility or IsHitTestVisible, unlike on the
        /// phone, where a collapsed element, or one that is not hit-test visible, gets no tap.
        /// </summary>
        internal virtual void OnTap()
        {
            Tap?.Invoke(this, new GestureEventArgs());
            MouseLeftButtonUp?.Invoke(this, new MouseButtonEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        internal readonly Dictionary<string, object> NameScope = new Dictionary<string, object>();
        public object DataContext { get; set; }
        public List<object> Resources { get; } = new List<object>();
        public event RoutedEventHandler Loaded;

        public object FindName(string name)
        {
            object found;
            NameScope.TryGetValue(name, out found);
            return found;
        }

        internal void OnLoaded() { Loaded?.Invoke(this, new RoutedEventArgs()); }
    }

    public class Application
    {
        public Application() { Current = this; }
        public static Application Current { get; private set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public UIElement RootVisual { get; set; }
        public List<object> ApplicationLifetimeObjects { get; } = new List<object>();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator) { Xaml.Load(component, resourceLocator); }

        internal bool OnUnhandledException(Exception e)
        {
            var args = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = e };
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }

    public class SilverlightHost { public Settings Settings { get; } = new Settings(); }
    public class Settings { public bool EnableFrameRateCounter { get; set; } }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public static class MessageBox
    {
        /// <summary>
        /// Prints the text and returns OK at once, whereas the phone shows a modal box and returns
        /// only when the user closes it.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText)
        {
            Emulator.Print("MessageBox: " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }

    public static class Clipboard
    {
        /// <summary>
        /// Prints the text instead of putting it on the phone's clipboard.
        /// </summary>
        public static void SetText(string text) { Emulator.Print("Clipboard: " + text); }
    }
}

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace System.Windows.Controls
{
    [ContentProperty("Children")]
    public class Panel : FrameworkElement { public List<UIElement> Children { get; } = new List<UIElement>(); }
    public class Grid : Panel { }
    public class StackPanel : Panel { }

    [ContentProperty("Content")]
    public class ContentControl : FrameworkElement { public object Content { get; set; } }
    public class UserControl : ContentControl { }

    public class Button : ContentControl
    {
        public bool IsEnabled { get; set; } = true;
        public event RoutedEventHandler Click;

        internal override void OnTap()
        {
            base.OnTap();
            if (IsEnabled)
            {
                Click?.Invoke(this, new RoutedEventArgs());
            }
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        public double FontSize { get; set; }
        public TextAlignment TextAlignment { get; set; }
    }

    public class Image : FrameworkElement { public ImageSource Source { get; set; } }

    public class ProgressBar : FrameworkElement
    {
        public bool IsIndeterminate { get; set; }
        public double Value { get; set; }
    }

    public class InkPresenter : FrameworkElement { public StrokeCollection Strokes { get; set; } = new StrokeCollection(); }
}

namespace System.Windows.Ink
{
    public class StrokeCollection : Collection<Stroke> { }

    public class Stroke
    {
        public DrawingAttributes DrawingAttributes { get; set; } = new DrawingAttributes();
        public StylusPointCollection StylusPoints { get; set; } = new StylusPointCollection();
    }

    public class DrawingAttributes
    {
        public Color Color { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs { }
    public class MouseButtonEventArgs : RoutedEventArgs { }
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public enum TouchAction { Down = 1, Move, Up }
    public class TouchDevice { public int Id { get; set; } }

    public class TouchPoint
    {
        public TouchAction Action { get; set; }
        public Point Position { get; set; }
        public TouchDevice TouchDevice { get; set; }
    }

    public class TouchPointCollection : Collection<TouchPoint> { }

    public class TouchFrameEventArgs : EventArgs
    {
        readonly TouchPointCollection points;
        internal TouchFrameEventArgs(TouchPointCollection points) { this.points = points; }
        /// <summary>
        /// relativeTo is ignored here and in GetTouchPoints: the points keep the positions given to
        /// Report, whereas the real methods express each position relative to the given element, or
        /// to the application's content for null.
        /// </summary>
        public TouchPoint GetPrimaryTouchPoint(UIElement relativeTo) { return points[0]; }
        public TouchPointCollection GetTouchPoints(UIElement relativeTo) { return points; }
        /// <summary>
        /// Empty, since this stub never turns touches into mouse events: Report raises only
        /// FrameReported. On the phone, touches are promoted to mouse events unless this is called.
        /// </summary>
        public void SuspendMousePromotionUntilTouchUp() { }
    }

    public static class Touch
    {
        public static event EventHandler<TouchFrameEventArgs> FrameReported;
        /// <summary>
        /// Each reported frame holds exactly one touch point, whereas the phone's frames carry a
        /// point for every finger on the screen, so several fingers never share a frame here.
        /// </summary>
        internal static void Report(TouchPoint point) { FrameReported?.Invoke(null, new TouchFrameEventArgs(new TouchPointCollection { point })); }
        internal static void Reset() { FrameReported = null; }
    }

    public struct StylusPoint
    {
        public StylusPoint(double x, double y) : this() { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class StylusPointCollection : Collection<StylusPoint> { }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
        public override string ToString() { return "#" + A.ToString("X2") + R.ToString("X2") + G.ToString("X2") + B.ToString("X2"); }
    }

    public class SolidColorBrush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class ImageSource { }

    public static class CompositionTarget
    {
        public static event EventHandler Rendering;
        internal static void OnRendering() { Rendering?.Invoke(null, EventArgs.Empty); }
        internal static void Reset() { Rendering = null; }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
        /// <summary>
        /// Gives the image's URI, so a shown image prints where it came from; the real BitmapImage
        /// has no such override and gives its type name.
        /// </summary>
        public override string ToString() { return UriSource.ToString(); }
    }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard
    {
        public event EventHandler Completed;

        // Nothing is animated: the storyboard completes on a later turn of the UI thread, never inside Begin.
        public void Begin() { Emulator.Dispatcher.BeginInvoke(() => Completed?.Invoke(this, EventArgs.Empty)); }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationService
    {
        public bool Navigate(Uri source) { return Emulator.Frame.Navigate(source); }
        public void GoBack() { Emulator.Frame.GoBack(); }
    }

    public class NavigationEventArgs : EventArgs
    {
        public object Content { get; set; }
        public Uri Uri { get; set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
        public Uri Uri { get; set; }
        public bool Handled { get; set; }
    }
}

namespace System.Windows.Threading
{
    // The phone's one UI thread: queued work first, then due timers and a Rendering frame about 60 times a second.
    public class Dispatcher
    {
        readonly Queue<Action> queue = new Queue<Action>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        internal volatile bool Ended;
        internal Exception Crash;
        bool busy;

        public void BeginInvoke(Action a)
        {
            lock (queue)
            {
                queue.Enqueue(a);
                Monitor.PulseAll(queue);
            }
        }

        internal void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            Stopwatch clock = Stopwatch.StartNew();
            long nextFrame = 0;
            while (!Ended)
            {
                Action next = null;
                lock (queue)
                {
                    if (queue.Count > 0)
                    {
                        next = queue.Dequeue();
                        busy = true;
                    }
                    else if (clock.ElapsedMilliseconds < nextFrame)
                    {
                        Monitor.Wait(queue, (int)(nextFrame - clock.ElapsedMilliseconds));
                        continue;
                    }
                }
                if (next == null)
                {
                    nextFrame = clock.ElapsedMilliseconds + 16;
                    next = Frame;
                }
                try
                {
                    next();
                }
                catch (Exception e)
                {
                    if (!Application.Current.OnUnhandledException(e))
                    {
                        Emulator.Print("unhandled exception: " + e);
                        Crash = e;
                        Ended = true;
                    }
                }
                lock (queue)
                {
                    busy = false;
                    Monitor.PulseAll(queue);
                }
            }
        }

        void Frame()
        {
            foreach (DispatcherTimer timer in Timers.ToArray())
            {
                timer.OnFrame();
            }
            CompositionTarget.OnRendering();
        }

        // Returns once the UI thread has run all that was queued, and what that queued in turn.
        internal void WaitIdle()
        {
            lock (queue)
            {
                while (!Ended && (busy || queue.Count > 0))
                {
                    Monitor.Wait(queue, 100);
                }
            }
        }
    }

    class DispatcherSynchronizationContext : SynchronizationContext
    {
        readonly Dispatcher dispatcher;
        public DispatcherSynchronizationContext(Dispatcher dispatcher) { this.dispatcher = dispatcher; }
        public override void Post(SendOrPostCallback d, object state) { dispatcher.BeginInvoke(() => d(state)); }
        public override SynchronizationContext CreateCopy() { return this; }
    }

    public class DispatcherTimer
    {
        DateTime due;
        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start()
        {
            due = DateTime.UtcNow + Interval;
            if (!Emulator.Dispatcher.Timers.Contains(this))
            {
                Emulator.Dispatcher.Timers.Add(this);
            }
        }

        public void Stop() { Emulator.Dispatcher.Timers.Remove(this); }

        internal void OnFrame()
        {
            if (DateTime.UtcNow >= due)
            {
                due += Interval;
                Tick?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

namespace System.IO.IsolatedStorage
{
    // The app's settings keep their values with their types; the phone saves them when the app closes and reads them at start.
    public sealed class IsolatedStorageSettings
    {
        const string FileName = "__ApplicationSettings";
        static readonly JsonSerializerSettings Json = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
        static IsolatedStorageSettings current;
        Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (current == null)
                {
                    current = new IsolatedStorageSettings();
                    using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (store.FileExists(FileName))
                        {
                            using (var reader = new StreamReader(store.OpenFile(FileName, FileMode.Open)))
                            {
                                current.values = JsonConvert.DeserializeObject<Dictionary<string, object>>(reader.ReadToEnd(), Json);
                            }
                        }
                    }
                }
                return current;
            }
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool Contains(string key) { return values.ContainsKey(key); }

        public void Save()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(store.CreateFile(FileName)))
            {
                writer.Write(JsonConvert.SerializeObject(values, Json));
            }
        }

        internal static void Reset() { current = null; }
    }
}
