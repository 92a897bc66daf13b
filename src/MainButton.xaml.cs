using System.Windows.Controls;
using System.Windows.Media;

namespace Draw2Me
{
    /// <summary>
    /// A tappable entry with a picture, a title and a description; DrawName is the drawing it opens, if any.
    /// </summary>
    public partial class MainButton : UserControl
    {
        public MainButton()
        {
            InitializeComponent();
        }

        public MainButton(string title, string description, ImageSource image, string drawName) : this()
        {
            Title = title;
            Description = description;
            imgIcon.Source = image;
            DrawName = drawName;
        }

        public string DrawName { get; set; }

        public string Title
        {
            get { return txtTitle.Text; }
            set { txtTitle.Text = value; }
        }

        public string Description
        {
            get { return txtDescription.Text; }
            set { txtDescription.Text = value; }
        }
    }
}
