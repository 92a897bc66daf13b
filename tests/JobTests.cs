/*
 * Each test runs a script of commands (show, set, tap, touch, back, wait, ok) through Run and
 * asserts on the text it returns: one "name = value" line per show, plus lines for navigation,
 * dialogs, tasks and closing. Tests that need the network use the storage folder, whose containers
 * hold the draws and lists the app fetches; some tests change files there and put them back in
 * finally.
 */
using System.IO;
using Microsoft.Phone.Marketplace;
using Xunit;

public class JobTests : PhoneTest
{
    /// <summary>
    /// Its Data folder holds one subfolder per storage container, so tests can check uploads and
    /// alter the lists the app reads.
    /// </summary>
    readonly Storage storage;

    public JobTests(Storage storage) { this.storage = storage; }

    [Fact]
    public void StartShowsTheMainPageInTrialAndBackReturnsToTheFirstPivotItem()
    {
        string output = Run("""
            show btnRecordDraw.txtDescription.Text
            set pivot.SelectedIndex 2
            back
            show pivot.SelectedIndex
            back
            """);
        // The first back only moves the pivot from item 2 to item 0, which the show after it
        // confirms; the second back, from item 0, closes the app.
        Assert.StartsWith("navigated /MainPage.xaml", output);
        Assert.Contains("= Here you can start record your drawing. (Maximum 15 seconds)", output);
        Assert.Contains("pivot.SelectedIndex = 0", output);
        Assert.EndsWith("closed\n", output);
    }

    [Fact]
    public void TouchesBecomeStrokesOnePerFinger()
    {
        string output = Run("""
            tap btnRecordDraw
            touch down 1 10 10
            touch down 2 50 50
            touch move 1 20 20
            touch up 2 60 60
            touch up 1 30 30
            show inkPresenter.Strokes.Count
            show inkPresenter.Strokes[0].StylusPoints.Count
            show inkPresenter.Strokes[1].DrawingAttributes.Color
            show inkPresenter.Strokes[1].DrawingAttributes.Width
            """);
        // Finger 1 goes down first, so it makes Strokes[0]: down, move and up give it 3 points.
        // Finger 2 makes Strokes[1], which keeps the default colour and width because nothing was
        // picked.
        Assert.Contains("inkPresenter.Strokes.Count = 2", output);
        Assert.Contains("StylusPoints.Count = 3", output);
        Assert.Contains("Color = #C3FFFFFF", output);
        Assert.Contains("Width = 10", output);
    }

    [Fact]
    public void ColourAndSizeChosenInThePickerDrawTheNextStrokes()
    {
        // The second app bar button opens the picker, and back then closes it instead of leaving
        // the page, so the second show must read Collapsed.
        string output = Run("""
            tap btnRecordDraw
            tap ApplicationBar.Buttons[1]
            show colorSizePicker.Visibility
            set colorSizePicker.colorPicker.Color #FF00FF00
            set colorSizePicker.superSlider.Value 25
            back
            show colorSizePicker.Visibility
            touch down 1 10 10
            touch up 1 30 30
            show inkPresenter.Strokes[0].DrawingAttributes.Color
            show inkPresenter.Strokes[0].DrawingAttributes.Height
            """);
        Assert.Contains("colorSizePicker.Visibility = Visible", output);
        Assert.Contains("colorSizePicker.Visibility = Collapsed", output);
        Assert.Contains("Color = #FF00FF00", output);
        Assert.Contains("Height = 25", output);
    }

    [Fact]
    public void PickingASkinChangesTheBackground()
    {
        string output = Run("""
            tap btnRecordDraw
            tap ApplicationBar.MenuItems[0]
            show skinPicker.Visibility
            tap skinPicker.Children[2]
            show skinPicker.Visibility
            show backImage.Source
            tap ApplicationBar.MenuItems[0]
            back
            show skinPicker.Visibility
            touch down 1 10 10
            show inkPresenter.Strokes.Count
            """);
        Assert.Contains("skinPicker.Visibility = Visible", output);
        Assert.Contains("backImage.Source = /Skins/skin3.png", output);
        // Only the output after the backImage line is searched, so the picker reopened by the
        // second menu tap must be closed by back, and a touch afterwards must still draw.
        Assert.DoesNotContain("skinPicker.Visibility = Visible", output.Substring(output.IndexOf("backImage")));
        Assert.Contains("inkPresenter.Strokes.Count = 1", output);
    }

    [Fact]
    public void EraseClearsTheInkAndTheRecording()
    {
        string output = Run("""
            tap btnRecordDraw
            touch down 1 10 10
            touch up 1 30 30
            tap ApplicationBar.Buttons[2]
            show inkPresenter.Strokes.Count
            show simpleRecordedTouchPoint.PointList.Count
            """);
        Assert.Contains("inkPresenter.Strokes.Count = 0", output);
        Assert.Contains("PointList.Count = 0", output);
    }

    [Fact]
    public void RecordCountsDownRecordsUntilBackAndSavesToTheHistory()
    {
        // The 3300 ms wait covers the 3 second countdown. The finger is held about 1100 ms, so 13
        // or 14 of the 15 seconds remain, and the second recorded time falls between 1100 and 1999
        // ms. Back stops the recording, and the wait lets the save reach the history list.
        string output = Run("""
            tap btnRecordDraw
            tap ApplicationBar.Buttons[0]
            show txtLeftDescription.Text
            wait 3300
            show txtLeftDescription.Text
            touch down 1 10 10
            wait 1100
            touch up 1 30 30
            show txtTimeLeft.Text
            back
            wait 300
            show simpleRecordedTouchPoint.MilliSecList[1]
            show ListSimpleRecordedTouchPoints.Count
            show ApplicationBar.Buttons[3].IsEnabled
            """);
        Assert.Contains("= Recording will be start in 3 seconds...", output);
        Assert.Contains("= Recording Started...", output);
        Assert.Matches(@"txtTimeLeft.Text = 1[34] seconds left", output);
        Assert.Matches(@"MilliSecList\[1\] = 1[1-9]\d\d", output);
        Assert.Contains("ListSimpleRecordedTouchPoints.Count = 1", output);
        Assert.Contains("IsEnabled = False", output);
    }

    [Fact]
    public void PreviewReplaysTheRecordingInTimeAndBackStopsIt()
    {
        string output = Run(StartRecording + """
            touch down 1 10 10
            touch up 1 30 30
            wait 2000
            touch down 1 50 50
            touch up 1 60 60
            tap ApplicationBar.Buttons[0]
            wait 300
            tap ApplicationBar.MenuItems[1]
            wait 300
            show inkPresenter.Strokes.Count
            wait 2000
            show inkPresenter.Strokes.Count
            show ApplicationBar.IsVisible
            tap ApplicationBar.MenuItems[1]
            back
            show ApplicationBar.IsVisible
            show gamemode
            """);
        // The two strokes are drawn about 2000 ms apart. So 300 ms into the preview only the first
        // is replayed, and 2000 ms later both are; the two show lines must come one after the
        // other.
        Assert.Contains("inkPresenter.Strokes.Count = 1\ninkPresenter.Strokes.Count = 2", output);
        // Neither show may report the bar hidden: not during the preview, and not after back stops
        // it, which also returns gamemode to idle.
        Assert.DoesNotContain("IsVisible = False", output);
        Assert.Contains("gamemode = idle", output);
    }

    [Fact]
    public void HistoryListsTheRecordingAfterARestartAndReplaysIt()
    {
        // The second Run starts the app again, so the history entry it shows can only come from
        // what the first run saved.
        Run(Record);
        string output = Run("""
            show HistoryStack.Children.Count
            show HistoryStack.Children[0].DrawName
            tap HistoryStack.Children[0]
            wait 1500
            show inkPresenter.Strokes.Count
            """);
        Assert.Contains("HistoryStack.Children.Count = 1", output);
        Assert.Contains("DrawName = 0", output);
        Assert.Contains("inkPresenter.Strokes.Count = 1", output);
    }

    [Fact]
    public void ShareAsksANewNicknameThenUploadsTheDrawUnderItsName()
    {
        // Share is used here with Paid set first. "velvavan" is refused as taken, so the nickname
        // prompt repeats, and "cat" is refused as too short. The id joins the nickname and the
        // draw name with its space dropped: sketcher + "my cat" gives sketcher-mycat, the name of
        // the blob in the d2m container.
        LicenseInformation.Paid = true;
        string output = Run(Record + """
            tap ApplicationBar.Buttons[3]
            ok velvavan
            wait 1500
            ok sketcher
            wait 1500
            ok cat
            ok my cat
            wait 1500
            ok
            back
            show HistoryStack.Children[0].Title
            """);
        Assert.Contains("InputPrompt: Name already taken", output);
        Assert.Contains("InputPrompt: Draw name too short", output);
        Assert.Contains("Clipboard: sketcher-mycat", output);
        Assert.Contains("Children[0].Title = my cat", output);
        Assert.True(File.Exists(Path.Combine(storage.Data, "d2m", "sketcher-mycat.bin")));
        Assert.Contains("sketcher", File.ReadAllText(Path.Combine(storage.Data, "d2mfeature", "name.txt")));

        string d2m = Path.Combine(storage.Data, "d2m");
        // With the d2m folder moved away, the server has no container to write the upload into, so
        // sharing fails. The app must show its no-connection message and allow drawing again;
        // finally moves the folder back whatever happens.
        Directory.Move(d2m, d2m + "-away");
        try
        {
            output = Run(Record + "tap ApplicationBar.Buttons[3]\nok my dog\nwait 1500\nok\nshow canDraw");
        }
        finally
        {
            Directory.Move(d2m + "-away", d2m);
        }
        Assert.Contains("MessageBox: No internet connection is available. Try again later.\n", output);
        Assert.Contains("canDraw = True", output);
    }

    [Fact]
    public void RetrieveOpensADrawByItsNameOrSaysItIsNotFound()
    {
        // A bare draw name is not found; the full nickname-name id opens the draw on DrawPage with
        // its 3 points.
        string output = Run("""
            tap btnRetrieve
            ok sunrise
            wait 1500
            ok
            tap btnRetrieve
            ok velvavan-sunrise
            wait 1500
            show inkPresenter.Strokes[0].StylusPoints.Count
            """);
        Assert.Contains("MessagePrompt: Draw not found.", output);
        Assert.Contains("navigated /DrawPage.xaml", output);
        Assert.Contains("StylusPoints.Count = 3", output);
    }

    [Fact]
    public void DiscoverListsTheFeaturedDrawsAndPlaysOne()
    {
        // The featured list is read from the d2mfeature container. The second entry's title must
        // be Sunrise, and playing the first entry must replay 2 strokes.
        string output = Run("""
            tap btnDiscover
            wait 1500
            show stackPanel.Children[1].Title
            tap stackPanel.Children[0]
            wait 2000
            show inkPresenter.Strokes.Count
            """);
        Assert.Contains("stackPanel.Children[1].Title = Sunrise", output);
        Assert.Contains("inkPresenter.Strokes.Count = 2", output);
    }

    [Fact]
    public void DiscoverShowsTheNoConnectionTextForABadList()
    {
        string featured = Path.Combine(storage.Data, "d2mfeature", "Featured.txt");
        string list = File.ReadAllText(featured);
        // A line with an empty middle field must make the whole list show the no-connection text.
        // The seeded list is written back in finally.
        File.WriteAllText(featured, "Sunrise,,Morning\n");
        try
        {
            string output = Run("tap btnDiscover\nwait 1500\nshow stackPanel.Children[0].Text");
            Assert.Contains("No internet connection is available.", output);
        }
        finally
        {
            File.WriteAllText(featured, list);
        }
    }

    [Fact]
    public void InstructionsShowTheTrialPictureAndEndOnTheSecondImage()
    {
        string output = Run("""
            tap btnInstruction
            show image2.Source
            tap image2
            """);
        // Tapping the second image ends the instructions with a message box, and OK returns to the
        // main page.
        Assert.Contains("image2.Source = /Resources/intructt.png", output);
        Assert.Contains("MessageBox: Instruction ended. Press OK to exit.\nnavigated /MainPage.xaml", output);
    }

    [Fact]
    public void AboutRateMoreAppsAndFeatureHandThePhoneTheirTasks()
    {
        // The back leaves the about page before Discover is opened, and btnShare there asks for a
        // feature email. Each task the phone is handed shows up as one output line, which the
        // asserts match.
        string output = Run("""
            tap btnAbout
            tap Body.btnEmail
            ok
            tap btnRate
            tap btnMoreApp
            tap btnQuickSMS
            back
            tap btnDiscover
            tap btnShare
            """);
        Assert.Contains("AboutPrompt: About VelvaVan", output);
        Assert.Contains("EmailComposeTask: To=support@mail.example Subject=Draw2Me Support", output);
        Assert.Contains("MarketplaceReviewTask:", output);
        Assert.Contains("MarketplaceDetailTask: ContentIdentifier=YOUR_MARKETPLACE_APP_ID ContentType=Applications", output);
        Assert.Contains("EmailComposeTask: To=support@mail.example Subject=Feature my draw in Draw2Me! Body=Draw name", output);
    }
}
