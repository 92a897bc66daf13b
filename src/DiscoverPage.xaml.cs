/*
 * Shows a list of featured draws read from a text file in the feature blob container. On load it
 * checks the network, downloads the file asynchronously, and turns each line into a tappable
 * button whose image comes from the same container. A tap stores the button's draw name in
 * Helper.RetrieveFileValue and opens DrawPage, the same hand-off MainPage uses for its history
 * buttons.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;
using System.Windows.Navigation;
using System.IO;
using Microsoft.Phone.Tasks;
using Microsoft.Samples.WindowsPhoneCloud.StorageClient;
using System.Windows.Threading;
using Microsoft.Samples.WindowsPhoneCloud.StorageClient.Credentials;
using Microsoft.Phone.Marketplace;
using Polenter.Serialization;
using Coding4Fun.Phone.Controls;

namespace Draw2Me
{
    public partial class DiscoverPage : PhoneApplicationPage
    {
        public DiscoverPage()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(DiscoverPage_Loaded);
        }

        private void DiscoverPage_Loaded(object sender, RoutedEventArgs e)
        {
            // InternetIsAvailable shows its own message when offline, so the page then stays empty
            // without a second notice.
            if (Helper.InternetIsAvailable())
            {
                loadingBar.Visibility = Visibility.Visible;
                WebClient wc = new WebClient();
                wc.DownloadStringAsync(new Uri("http://storage.example/d2mfeature/Featured.txt"));
                wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_DownloadStringCompleted);
            }
        }

        void wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                // Loaded can fire again when the user comes back to this page, so the list is
                // cleared before it is refilled.
                stackPanel.Children.Clear();
                StringReader reader = new StringReader(e.Result);
                string oneLine;
                while ((oneLine = reader.ReadLine()) != null)
                {
                    // Fields are separated by a double comma; for example "Cat,,Quick
                    // sketch,,cat.png,,cat1" gives four fields, and the third becomes the image
                    // path under the feature container.
                    string[] fields = oneLine.Split(new[] { ",," }, StringSplitOptions.None);
                    BitmapImage image = new BitmapImage(new Uri("http://storage.example/d2mfeature/" + fields[2]));
                    MainButton button = new MainButton(fields[0], fields[1], image, fields[3]);
                    button.Tap += new EventHandler<GestureEventArgs>(mainButton_Tap);
                    stackPanel.Children.Add(button);

                }
                loadingBar.Visibility = Visibility.Collapsed;
            }
            catch (Exception)
            {
                // Any exception lands here, whether e.Result rethrows a failed download or a line
                // has fewer than four fields, and the whole list is replaced by a retry message.
                TextBlock text = new TextBlock();
                text.Text = "\n\n\nNo internet connection is available.  \nTry again later.";
                text.FontSize = 24;
                text.TextAlignment = TextAlignment.Center;
                stackPanel.Children.Clear();
                stackPanel.Children.Add(text);
                loadingBar.Visibility = Visibility.Collapsed;
            }
        }

        private void mainButton_Tap(object sender, GestureEventArgs e)
        {
            Helper.RetrieveFileValue = (sender as MainButton).DrawName;
            NavigationService.Navigate(new Uri("/DrawPage.xaml", UriKind.Relative));
        }

        private void ShareTap(object sender, GestureEventArgs e)
        {
            EmailComposeTask emailComposeTask = new EmailComposeTask();

            emailComposeTask.To = "support@mail.example";
            emailComposeTask.Subject = "Feature my draw in Draw2Me!";
            // The body is a blank template that the user fills in with the saved draw name and its
            // details.
            emailComposeTask.Body = "Draw name(the one you saved): \nDraw Title: \nDraw description: \nAdditional Notes:";

            emailComposeTask.Show();
        }
    }
}
