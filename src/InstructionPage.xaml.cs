/*
 * Shows an instruction image, switched to a trial-specific picture when the app runs as a trial.
 * Lifting a finger on the image shows a confirmation, and confirming returns to the previous page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;

namespace Draw2Me
{
    public partial class InstructionPage : PhoneApplicationPage
    {
        public InstructionPage()
        {
            InitializeComponent();

            if (Helper.IsTrial())
            {
                BitmapImage img = new BitmapImage(new Uri("/Resources/intructt.png", UriKind.Relative));
                image2.Source = img;
            }
            image2.MouseLeftButtonUp += new MouseButtonEventHandler(image2_MouseLeftButtonUp);
        }

        void image2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Instruction ended. Press OK to exit.");
            // Only OK navigates back; dismissing the box another way keeps the user on this page.
            if (result == MessageBoxResult.OK)
            {
                NavigationService.GoBack();
            }
        }

    }
}
