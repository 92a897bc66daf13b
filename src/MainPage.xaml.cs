/*
 * Runs the start page: it binds the shared view model, registers itself in Helper.PMainPage and,
 * on each load, rebuilds the history list from isolated storage settings. Tiles either open other
 * pages or show prompts, and every route into DrawPage first sets Helper.RetrieveFileValue.
 * Retrieving a draw by name goes from the prompt to a network check and an asynchronous blob
 * listing. Its callback runs off the UI thread and marshals through the Dispatcher to either
 * navigate or report the draw as missing.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Microsoft.Samples.WindowsPhoneCloud.StorageClient;
using Microsoft.Samples.WindowsPhoneCloud.StorageClient.Credentials;
using System.Windows.Threading;
using Polenter.Serialization;
using System.Windows.Ink;

namespace Draw2Me
{
    public partial class MainPage : PhoneApplicationPage
    {

        /// <summary>
        /// Application-wide settings dictionary; the username and the history are read from it
        /// here.
        /// </summary>
        readonly IsolatedStorageSettings iso = IsolatedStorageSettings.ApplicationSettings;
        // Constructor
        public MainPage()
        {

            InitializeComponent();


            DataContext = App.ViewModel;

            Helper.PMainPage = this;
            //Run when mainpage is loaded
            Loaded += new RoutedEventHandler(MainPage_Loaded);
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Back on any pivot item but the first returns to the first item and cancels leaving
            // the page; on the first item the default back behavior applies.
            if (pivot.SelectedIndex != 0)
            {
                pivot.SelectedIndex = 0;
                e.Cancel = true;
            }
        }

        void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.ViewModel.IsDataLoaded)
                App.ViewModel.LoadData();

            // Because of the else-if, trial users only get the shorter description and never have
            // Username restored from settings.
            if (Helper.IsTrial())
            {
                btnRecordDraw.txtDescription.Text = "Here you can start record your drawing. (Maximum 15 seconds)";
            }
            else if(iso.Contains("Username"))
            {
                Helper.Username = iso["Username"].ToString();
            }

            if (iso.Contains("History"))
            {
                List<HistoryItem> toShow = (List<HistoryItem>)iso["History"];
                // An empty list returns early, leaving HistoryStack and txtHistory untouched.
                if (toShow.Count == 0)
                {
                    return;
                }
                // Cleared first because Loaded fires again whenever the page returns, which would
                // otherwise duplicate the buttons.
                HistoryStack.Children.Clear();
                txtHistory.Text = "";
                // Enumerable.Reverse yields a reversed sequence, so stored [A, B, C] shows C, B, A
                // while the saved list keeps its order; List.Reverse would reorder the stored list
                // in place.
                foreach (HistoryItem item in Enumerable.Reverse(toShow))
                {
                    BitmapImage image = new BitmapImage(new Uri(item.Image, UriKind.Relative));
                    MainButton button = new MainButton(item.Title, item.Description, image, item.HistoryNum.ToString());
                    button.Tap += new EventHandler<GestureEventArgs>(button_Tap);
                    HistoryStack.Children.Add(button);
                }
            }


        }

        #region Event handler for main button
        private void button_Tap(object sender, GestureEventArgs e)
        {
            Helper.RetrieveFileValue = (sender as MainButton).DrawName;
            NavigationService.Navigate(new Uri("/DrawPage.xaml", UriKind.Relative));
        }

        private void RecordDrawClicked(object sender, GestureEventArgs e)
        {
            // Null marks a fresh recording, in contrast to the tap handlers, which pass a draw
            // name.
            Helper.RetrieveFileValue = null;
            NavigationService.Navigate(new Uri("/DrawPage.xaml", UriKind.Relative));
        }

        private void RetrieveDraw(object sender, GestureEventArgs e)
        {
            InputPrompt inputPrompt = new InputPrompt();
            inputPrompt.Completed += new EventHandler<PopUpEventArgs<string, PopUpResult>>(RetrieveInputCompleted);
            inputPrompt.Title = "Enter the draw name";
            inputPrompt.Message = "you can get it by getting it from your friend.";
            inputPrompt.IsAppBarVisible = false;
            inputPrompt.Show();
        }

        private void RetrieveInputCompleted(object sender, PopUpEventArgs<string, PopUpResult> e)
        {
            // The && short-circuits, so cancelling the prompt skips the network check and its
            // message.
            if (e.PopUpResult == PopUpResult.Ok && Helper.InternetIsAvailable())
            {
                // The listing only starts here; its callback is queued onto the UI thread through
                // the Dispatcher, so it cannot hide the loading bar before these lines show it.
                isBlobContainFile(e.Result);
                loadingBar.Visibility = Visibility.Visible;
                txtLoading.Text = "Please wait while retrieving the draw.";
            }
        }
        #region cloud blob account
        public void isBlobContainFile(string drawName)
        {
            // The name is stored before listing so that RetrieveSuccess can navigate without
            // passing it along.
            Helper.RetrieveFileValue = drawName;
            CloudBlobClient blobClient = new CloudBlobClient("http://storage.example/d2m", new StorageCredentialsAccountAndKey("YOUR_ACCOUNT_NAME", "YOUR_ACCOUNT_KEY"));
            // An empty prefix lists every blob in the container, and RetrieveCompleted then
            // matches by name.
            blobClient.ListBlobsWithPrefix("", false, RetrieveCompleted);

        }

        private void RetrieveCompleted(CloudOperationResponse<IEnumerable<ICloudBlob>> obj)
        {
            // A null response is treated as a failed connection; the outer return keeps
            // RetrieveFailed from also running.
            if (obj.Response == null)
            {
                this.Dispatcher.BeginInvoke(delegate
                {
                    loadingBar.Visibility = Visibility.Collapsed;
                    MessageBox.Show("No internet connection is available. Try again later.");
                    return;
                });
                return;
            }
            else
            {
                // Linear scan that stops at the first matching blob; for example, entering "cat"
                // matches "cat.bin".
                foreach (ICloudBlob item in obj.Response)
                {
                    // Found only when a blob has the entered name, as the draw page downloads it.
                    if (item.Name == Helper.RetrieveFileValue + ".bin")
                    {
                        RetrieveSuccess();
                        return;
                    }
                }
            }
            // Reached when the listing succeeded but no blob carried the entered name.
            RetrieveFailed();
        }
        #endregion

        public void RetrieveSuccess()
        {
            //retrieveSuccess is not in my main thread, so i need to call dispatcher to call it.
            this.Dispatcher.BeginInvoke(delegate
            {
                loadingBar.Visibility = Visibility.Collapsed;
                NavigationService.Navigate(new Uri("/DrawPage.xaml", UriKind.Relative));
                return;
            });
        }

        public void RetrieveFailed()
        {
            this.Dispatcher.BeginInvoke(delegate
            {
                MessagePrompt messagePrompt = new MessagePrompt();
                loadingBar.Visibility = Visibility.Collapsed;
                messagePrompt.Title = "Draw not found.";
                messagePrompt.Message = "Make sure the file is available or is successfully uploaded";
                messagePrompt.IsAppBarVisible = false;
                messagePrompt.Show();
                return;
            });
        }

        //Tap event handler for the custom control

        private void DiscoverTap(object sender, GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri("/DiscoverPage.xaml", UriKind.Relative));
        }

        private void RateTap(object sender, GestureEventArgs e)
        {
            // Opens the store's review page for this app.
            MarketplaceReviewTask marketplaceTask = new MarketplaceReviewTask();
            marketplaceTask.Show();
        }

        private void AboutTap(object sender, GestureEventArgs e)
        {
            // The About prompt gets AboutPromptBody as its content, which carries the support
            // email link.
            AboutPromptBody bodyPage = new AboutPromptBody();
            AboutPrompt aboutPrompt = new AboutPrompt();
            aboutPrompt.Body = bodyPage;
            aboutPrompt.Title = "About VelvaVan";
            aboutPrompt.Show();
        }

        private void InstructionTap(object sender, GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri("/InstructionPage.xaml", UriKind.Relative));
        }

        #endregion


        private void moreAppClicked(object sender, GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri("/MoreAppPage.xaml", UriKind.Relative));
        }


    }
}
