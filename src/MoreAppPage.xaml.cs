/*
 * Lists other apps; tapping one opens its store detail page through MarketplaceDetailTask.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;
using System.Net.NetworkInformation;
using Microsoft.Samples.WindowsPhoneCloud.StorageClient.Credentials;
using Microsoft.Samples.WindowsPhoneCloud.StorageClient;
using System.Windows.Threading;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace Draw2Me
{
    public partial class MoreAppPage : PhoneApplicationPage
    {
        public MoreAppPage()
        {
            InitializeComponent();
        }

        #region Event Handler for App Stuffs
        private void QuickSMSClicked(object sender, GestureEventArgs e)
        {
            MarketplaceDetailTask marketPlaceDetailTask = new MarketplaceDetailTask();
            // ContentIdentifier picks which app's page the store opens, and ContentType tells the
            // task that the identifier belongs to an application.
            marketPlaceDetailTask.ContentIdentifier = "YOUR_MARKETPLACE_APP_ID";
            marketPlaceDetailTask.ContentType = MarketplaceContentType.Applications;
            marketPlaceDetailTask.Show();
        }
        #endregion
    }
}
