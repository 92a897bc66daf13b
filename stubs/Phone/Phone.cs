// Stand-in for the Windows Phone 7.1 SDK (Microsoft.Phone.*): pages and their frame, the application bar, the
// application service, the tasks that hand work to the phone (printed here), and the licence, which answers trial.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using Phone;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl
    {
        internal Uri Uri;
        public ApplicationBar ApplicationBar { get; set; }
        public NavigationService NavigationService { get; } = new NavigationService();
        protected virtual void OnBackKeyPress(CancelEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        internal void BackKey(CancelEventArgs e) { OnBackKeyPress(e); }
        internal void NavigatedFrom(Uri uri) { OnNavigatedFrom(new NavigationEventArgs { Uri = uri }); }
    }

    // Keeps the back stack; each navigation happens on a later turn of the UI thread, as on the phone.
    public class PhoneApplicationFrame : FrameworkElement
    {
        readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();
        public PhoneApplicationFrame() { Emulator.Frame = this; }
        public PhoneApplicationPage Content { get; private set; }
        internal bool CanGoBack { get { return backStack.Count > 0; } }
        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() =>
            {
                Type page = Xaml.ClassOf(Application.Current.GetType().Assembly, source.OriginalString);
                if (page == null)
                {
                    var failed = new NavigationFailedEventArgs { Exception = new InvalidOperationException("No page at " + source), Uri = source };
                    NavigationFailed?.Invoke(this, failed);
                    if (!failed.Handled)
                    {
                        throw failed.Exception;
                    }
                    return;
                }
                var next = (PhoneApplicationPage)Activator.CreateInstance(page);
                next.Uri = source;
                if (Content != null)
                {
                    backStack.Push(Content);
                }
                Show(next);
            });
            return true;
        }

        public void GoBack() { Dispatcher.BeginInvoke(() => Show(backStack.Pop())); }

        void Show(PhoneApplicationPage page)
        {
            Content?.NavigatedFrom(page.Uri);
            Content = page;
            Emulator.Print("navigated " + page.Uri);
            Navigated?.Invoke(this, new NavigationEventArgs { Content = page, Uri = page.Uri });
            page.OnLoaded();
        }
    }

    [ContentProperty("Items")]
    public class Pivot : FrameworkElement
    {
        public string Title { get; set; }
        public List<object> Items { get; } = new List<object>();
        public int SelectedIndex { get; set; }
    }

    public class PivotItem : ContentControl { public object Header { get; set; } }
}

namespace Microsoft.Phone.Shell
{
    [ContentProperty("Buttons")]
    public class ApplicationBar
    {
        public bool IsVisible { get; set; } = true;
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;
        internal void OnClick() { Click?.Invoke(this, EventArgs.Empty); }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem { public Uri IconUri { get; set; } }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }
        public static PhoneApplicationService Current { get; private set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        /// <summary>
        /// Activated and Deactivated are never raised by this stub, so the app is never deactivated
        /// or reactivated; the phone raises them when the user leaves the app and returns to it.
        /// </summary>
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;
        internal void OnLaunching() { Launching?.Invoke(this, new LaunchingEventArgs()); }
        internal void OnClosing() { Closing?.Invoke(this, new ClosingEventArgs()); }
    }

    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }
}

namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType { Applications, Music }

    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// Show only prints the task's type and property values; the real task opens the phone's
        /// mail composer filled with them.
        /// </summary>
        public void Show() { Emulator.Hand(this); }
    }

    public class MarketplaceReviewTask
    {
        /// <summary>
        /// Prints the task instead of opening the app's review page in the Marketplace, as the real
        /// task does.
        /// </summary>
        public void Show() { Emulator.Hand(this); }
    }

    public class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }
        public MarketplaceContentType ContentType { get; set; }
        public void Show() { Emulator.Hand(this); }
    }
}

namespace Microsoft.Phone.Marketplace
{
    // The marketplace's licence: this phone never holds a paid one. Only a test's own call sets Paid.
    public class LicenseInformation
    {
        internal static bool Paid;
        public bool IsTrial() { return !Paid; }
    }
}
