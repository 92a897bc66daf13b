/*
 * Plain record of one saved draw, kept as a List<HistoryItem> in the "History" setting; MainPage
 * turns each one into a button, passing HistoryNum as text and Image as a relative URI.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Draw2Me
{
    public class HistoryItem
    {
        public HistoryItem() { }
        public HistoryItem(string title, string description, string image, int historyNum)
        {
            this.Title = title;
            this.Description = description;
            this.Image = image;
            this.HistoryNum = historyNum;
        }
        public string Title { get; set;}
        public string Description { get; set; }
        public string Image { get; set; }
        public int HistoryNum { get; set; }

    }
}
