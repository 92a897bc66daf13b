/*
 * Holds static state that the pages share, plus small helpers for blob upload, network checks and
 * licensing. MainPage stores itself in PMainPage and sets RetrieveFileValue before opening
 * DrawPage. BlobResponse reads PDrawPage, so that field must be set before an upload reports
 * failure. Each upload builds its own CloudBlobClient and hands the asynchronous result to
 * BlobResponse.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Samples.WindowsPhoneCloud.StorageClient.Credentials;
using Microsoft.Samples.WindowsPhoneCloud.StorageClient;
using System.IO;
using System.Net.NetworkInformation;
using Microsoft.Phone.Marketplace;

namespace Draw2Me
{
    public class Helper
    {
        public static bool isDeleting = false;


        public static string RetrieveFileValue;
        public static MainPage PMainPage;
        public static DrawPage PDrawPage;
        public static string BackImage = "1";
        public static string Username;
        #region Blob upload retrieve

        public static void UploadBlobFromFile(Stream filestream, string name)
        {
            CloudBlobClient blobClient = new CloudBlobClient("http://storage.example/d2m", new StorageCredentialsAccountAndKey("YOUR_ACCOUNT_NAME", "YOUR_ACCOUNT_KEY"));
            blobClient.Upload(name, filestream, BlobResponse);
        }
        /// <summary>
        /// Works like the overload above but targets the feature container, the one DiscoverPage
        /// reads Featured.txt and its images from.
        /// </summary>
        public static void UploadBlobFromFile(Stream filestream, string name, string names)
        {
            CloudBlobClient blobClient = new CloudBlobClient("http://storage.example/d2mfeature", new StorageCredentialsAccountAndKey("YOUR_ACCOUNT_NAME", "YOUR_ACCOUNT_KEY"));
            blobClient.Upload(name, filestream, BlobResponse);
        }

        /// <summary>
        /// Called off the UI thread; a failed upload is reported on the draw page, which it leaves drawable.
        /// </summary>
        static void BlobResponse(CloudOperationResponse<bool> obj)
        {
            // Only a failed upload is handled; a successful one needs no UI update.
            if (!obj.Response)
            {
                PDrawPage.Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show("No internet connection is available. Try again later.");
                    PDrawPage.canDraw = true;
                });
            }
        }
        #endregion

        #region Internet checking
        public static bool InternetIsAvailable()
        {
            // This reports whether any network connection exists, not whether the storage host can
            // be reached.
            bool status = NetworkInterface.GetIsNetworkAvailable();

            if (!status)
            {
                // The message is shown here, so callers simply skip their work when false comes
                // back.
                MessageBox.Show("No internet connection is available.  Try again later.");
                return false;
            }
            return true;

        }
        #endregion

        public static bool IsTrial()
        {
            LicenseInformation licenseInformation = new LicenseInformation();
            return licenseInformation.IsTrial();
        }

    }
}
