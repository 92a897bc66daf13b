/*
 * Checks three rules about recordings. SetTimetoZero must keep only the frames after the last null
 * frame, which the test name calls an erase. A trial recording must stop by itself and then be
 * saveable. The history must keep only the eight newest items, numbered in order. The tests build
 * recordings directly or run scripted sessions through Run.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Draw2Me;
using Polenter.Serialization;
using Xunit;

public class RecordingRuleTests : PhoneTest
{
    static readonly Color White = Color.FromArgb(255, 255, 255, 255);

    /// <summary>
    /// Builds a one-point frame at (1,2) on device 1, so the tests can tell frames apart only by
    /// their action.
    /// </summary>
    static TouchPointCollection Touch(TouchAction action)
    {
        return new TouchPointCollection { new TouchPoint { Action = action, Position = new Point { X = 1, Y = 2 }, TouchDevice = new TouchDevice { Id = 1 } } };
    }

    [Fact]
    public void SetTimetoZeroKeepsWhatFollowsTheLastEraseAtTimeZero()
    {
        var recording = new SimpleRecordedTouchPoint();
        recording.Add(Touch(TouchAction.Down), 100, White, 10);
        recording.Add(null, 9999.9999, White, 10);
        recording.Add(Touch(TouchAction.Down), 200, White, 10);
        recording.Add(null, 9999.9999, White, 10);
        recording.Add(Touch(TouchAction.Down), 300, White, 10);
        recording.Add(Touch(TouchAction.Up), 400, White, 10);

        // Six entries go in, with null frames at index 1 and 3. Only Down at 300 and Up at 400
        // follow the last null frame. Both of their times are expected to become 0.
        recording.SetTimetoZero();

        Assert.Equal(new double[] { 0, 0 }, recording.MilliSecList);
        Assert.Equal(new[] { TouchAction.Down, TouchAction.Up }, recording.PointList.Select(frame => frame[0].TAction));
    }

    [Fact]
    public void ATrialRecordingStopsAtFifteenSecondsAndMayThenBeSaved()
    {
        // A stroke is drawn, and the gamemode is checked 14000 ms later while still started, then
        // 1500 ms after that, past fifteen seconds, when it should be idle.
        string output = Run(StartRecording + """
            touch down 1 10 10
            touch up 1 30 30
            wait 14000
            show gamemode
            wait 1500
            show gamemode
            show ApplicationBar.Buttons[3].IsEnabled
            show ListSimpleRecordedTouchPoints.Count
            """);
        // The newlines require these three lines to appear consecutively in the output.
        Assert.Contains("gamemode = started\ngamemode = idle\nApplicationBar.Buttons[3].IsEnabled = True", output);
        Assert.Contains("ListSimpleRecordedTouchPoints.Count = 1", output);
    }

    [Fact]
    public void TheHistoryKeepsTheEightNewestNumberedInOrder()
    {
        var settings = IsolatedStorageSettings.ApplicationSettings;
        // Eight items numbered 0 to 7 are already stored, so the new recording makes nine and
        // forces trimming.
        settings["History"] = Enumerable.Range(0, 8).Select(i => new HistoryItem("old", "old", "/Background.png", i)).ToList();
        settings.Save();
        var old = new SimpleRecordedTouchPoint { backgroundImage = "/Skins/skin3.png" };
        for (int i = 0; i < 50; i++)
        {
            old.Add(Touch(TouchAction.Down), 100, White, 10);
        }
        using (var store = IsolatedStorageFile.GetUserStoreForApplication())
        using (var stream = store.CreateFile("HistoryDraw.bin"))
        {
            // Eight copies of a 50-frame recording with the skin3 background are written to
            // HistoryDraw.bin in size-optimized binary form.
            new SharpSerializer(new SharpSerializerBinarySettings(BinarySerializationMode.SizeOptimized))
                .Serialize(Enumerable.Repeat(old, 8).ToList(), stream);
        }

        string output = Run(Record + """
            back
            show HistoryStack.Children.Count
            tap HistoryStack.Children[0]
            wait 1500
            show backImage.Source
            show ListSimpleRecordedTouchPoints.Count
            """);

        Assert.Contains("HistoryStack.Children.Count = 8", output);
        // The first history child is expected to be the new recording, whose background is skin1
        // rather than the skin3 of the older copies.
        Assert.Contains("backImage.Source = /Skins/skin1.png", output);
        Assert.Contains("ListSimpleRecordedTouchPoints.Count = 8", output);
        IsolatedStorageSettings.Reset();
        var history = (List<HistoryItem>)IsolatedStorageSettings.ApplicationSettings["History"];
        // Although nine items existed, the saved history must hold eight, numbered 0 to 7 in
        // order.
        Assert.Equal(Enumerable.Range(0, 8), history.Select(item => item.HistoryNum));
    }
}
