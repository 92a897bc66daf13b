// Stand-in for Coding4Fun.Phone.Controls: the prompts (shown through the phone, answered by the user's
// ok or cancel), the colour picker and the slider that the app uses.
using System;
using System.Windows;
using System.Windows.Media;
using Phone;

namespace Coding4Fun.Phone.Controls
{
    public enum PopUpResult { Cancelled, Ok }

    public class PopUpEventArgs<T, TPopUpResult> : EventArgs
    {
        public T Result { get; set; }
        public TPopUpResult PopUpResult { get; set; }
    }

    public class MessagePrompt
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public bool IsAppBarVisible { get; set; }
        /// <summary>
        /// Show only records the prompt with the emulator and prints its title and message; the
        /// real control shows a popup over the page.
        /// </summary>
        public void Show() { Emulator.Show(this); }

        public void Hide()
        {
            if (Emulator.Prompt == this)
            {
                Emulator.Prompt = null;
            }
        }

        internal virtual void Answer(string text) { }
    }

    public class InputPrompt : MessagePrompt
    {
        public event EventHandler<PopUpEventArgs<string, PopUpResult>> Completed;

        internal override void Answer(string text)
        {
            Completed?.Invoke(this, new PopUpEventArgs<string, PopUpResult> { Result = text, PopUpResult = text == null ? PopUpResult.Cancelled : PopUpResult.Ok });
        }
    }

    public class AboutPrompt : MessagePrompt { public object Body { get; set; } }

    public class ColorPicker : FrameworkElement
    {
        public Color Color { get; set; }
        public SolidColorBrush SolidColorBrush { get { return new SolidColorBrush(Color); } }
    }

    public class SuperSlider : FrameworkElement { public double Value { get; set; } }
}
