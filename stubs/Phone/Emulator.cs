// Stand-in for the phone itself and its start program: starts the app as the phone does, then turns each typed
// line into a user action (tap, touch, back, set, ok, cancel, wait, show). The tests drive the same loop.
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Phone
{
    public static class Emulator
    {
        internal static Dispatcher Dispatcher;
        internal static PhoneApplicationFrame Frame;
        internal static MessagePrompt Prompt;
        static TextWriter output;

        static int Main(string[] args)
        {
            return Run(Assembly.LoadFrom(args[0]), Console.In, Console.Out);
        }

        public static int Run(Assembly app, TextReader input, TextWriter output)
        {
            Emulator.output = output;
            Dispatcher = new Dispatcher();
            Prompt = null;
            IsolatedStorageSettings.Reset();
            Touch.Reset();
            CompositionTarget.Reset();
            var ui = new Thread(Dispatcher.Run);
            ui.Start();
            string start = (string)Xaml.Read(app, "WMAppManifest.xml").Descendants().First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage");
            Do(() =>
            {
                Activator.CreateInstance(app.GetTypes().First(t => t.IsSubclassOf(typeof(Application))));
                PhoneApplicationService.Current.OnLaunching();
                Frame.Navigate(new Uri("/" + start, UriKind.Relative));
            });
            string line;
            while (!Dispatcher.Ended && (line = input.ReadLine()) != null)
            {
                try
                {
                    Act(line.Trim());
                }
                catch (Exception e)
                {
                    Print("error: " + e.Message);
                }
            }
            Do(Close);
            ui.Join();
            return Dispatcher.Crash == null ? 0 : 1;
        }

        static void Act(string line)
        {
            string[] words = line.Split(' ');
            string rest = line.Substring(words[0].Length).Trim();
            switch (words[0])
            {
                case "tap":
                    On(rest, Tap);
                    break;
                case "touch":
                    var point = new TouchPoint
                    {
                        Action = (TouchAction)Enum.Parse(typeof(TouchAction), words[1], true),
                        TouchDevice = new TouchDevice { Id = int.Parse(words[2]) },
                        Position = new Point { X = double.Parse(words[3]), Y = double.Parse(words[4]) }
                    };
                    Do(() => Touch.Report(point));
                    break;
                case "back":
                    Do(Back);
                    break;
                case "set":
                    int dot = words[1].LastIndexOf('.');
                    On(dot < 0 ? "" : words[1].Substring(0, dot), target =>
                    {
                        PropertyInfo property = target.GetType().GetProperty(words[1].Substring(dot + 1));
                        property.SetValue(target, Xaml.Convert(rest.Substring(words[1].Length).Trim(), property.PropertyType));
                    }, true);
                    break;
                case "ok":
                case "cancel":
                    Do(() =>
                    {
                        if (Prompt == null)
                        {
                            Print("error: no prompt is open");
                        }
                        else
                        {
                            Answer(words[0] == "ok" ? rest : null);
                        }
                    });
                    break;
                case "wait":
                    Thread.Sleep(int.Parse(words[1]));
                    Dispatcher.WaitIdle();
                    break;
                case "show":
                    On(rest, value => Print(rest + " = " + (value ?? "null")));
                    break;
                case "":
                    break;
                default:
                    Print("error: actions are tap, touch, back, set, ok, cancel, wait and show");
                    break;
            }
        }

        // Runs the action on the UI thread once PATH is found; a PATH that leads nowhere is reported, not raised.
        static void On(string path, Action<object> action, bool guardAction = false)
        {
            Do(() =>
            {
                object target;
                try
                {
                    target = Prompt ?? (object)Frame.Content;
                    foreach (Match step in Regex.Matches(path, @"\w+|\[(\d+)\]"))
                    {
                        target = step.Groups[1].Success ? ((IList)target)[int.Parse(step.Groups[1].Value)] : Member(target, step.Value);
                    }
                    if (guardAction)
                    {
                        action(target);
                        return;
                    }
                }
                catch (Exception e)
                {
                    Print("error: " + path + ": " + e.Message);
                    return;
                }
                action(target);
            });
        }

        static object Member(object target, string name)
        {
            Type type = target.GetType();
            PropertyInfo property = type.GetProperty(name);
            if (property != null)
            {
                return property.GetValue(target);
            }
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field == null)
            {
                throw new ArgumentException("no " + name + " in " + type.Name);
            }
            return field.GetValue(target);
        }

        static void Tap(object target)
        {
            var item = target as ApplicationBarMenuItem;
            if (item != null)
            {
                if (item.IsEnabled)
                {
                    item.OnClick();
                }
                else
                {
                    Print(item.Text + " is disabled");
                }
                return;
            }
            ((UIElement)target).OnTap();
        }

        // Hardware Back: closes an open prompt, else asks the page; not cancelled, goes back or closes the app.
        static void Back()
        {
            if (Prompt != null)
            {
                Answer(null);
                return;
            }
            var e = new CancelEventArgs();
            Frame.Content.BackKey(e);
            if (e.Cancel)
            {
                return;
            }
            if (Frame.CanGoBack)
            {
                Frame.GoBack();
            }
            else
            {
                Close();
            }
        }

        static void Answer(string text)
        {
            MessagePrompt prompt = Prompt;
            Prompt = null;
            prompt.Answer(text);
        }

        static void Close()
        {
            PhoneApplicationService.Current.OnClosing();
            IsolatedStorageSettings.ApplicationSettings.Save();
            Print("closed");
            Dispatcher.Ended = true;
        }

        static void Do(Action action)
        {
            Dispatcher.BeginInvoke(action);
            Dispatcher.WaitIdle();
        }

        internal static void Show(MessagePrompt prompt)
        {
            Prompt = prompt;
            Print(prompt.GetType().Name + ": " + prompt.Title + (prompt.Message == null ? "" : " - " + prompt.Message));
        }

        // What a task hands the phone, with its fields.
        internal static void Hand(object task)
        {
            Print(task.GetType().Name + ":" + string.Concat(task.GetType().GetProperties().Select(p => " " + p.Name + "=" + p.GetValue(task))));
        }

        internal static void Print(string text)
        {
            lock (output)
            {
                output.WriteLine(text);
                output.Flush();
            }
        }
    }
}
