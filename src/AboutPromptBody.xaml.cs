/*
 * Supplies the body of the About prompt that MainPage.AboutTap opens, and lets the user start a
 * support email from it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Tasks;

namespace Draw2Me
{
    public partial class AboutPromptBody : UserControl
    {
        public AboutPromptBody()
        {
            InitializeComponent();
        }

        private void EmailClicked(object sender, RoutedEventArgs e)
        {
            // The compose screen opens with recipient and subject filled in, and the user still
            // edits and sends the message.
            EmailComposeTask emailComposeTask = new EmailComposeTask();
            emailComposeTask.To = "support@mail.example";
            emailComposeTask.Subject = "Draw2Me Support";
            emailComposeTask.Show();
        }

    }
}
