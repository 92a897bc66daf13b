/*
 * Runs a multi-touch drawing page that records each touch frame with a timestamp and can replay
 * the recording as an animation. A string `gamemode` drives the flow: "idle" moves through
 * "starting3", "starting2" and "starting1" on a one-second timer into "started". While recording,
 * `stopWatch` timestamps frames and the per-frame rendering handler enforces the time limit.
 * Stopping returns to "idle" and saves the recording. "preview" replays frames from the same
 * rendering handler. Finished recordings join an in-memory history of at most eight entries,
 * mirrored by `HistoryItem` objects in isolated-storage settings and serialized to HistoryDraw.bin
 * on a background worker. When `Helper.RetrieveFileValue` is set, the page loads a stored or
 * downloaded drawing and plays it instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Polenter.Serialization;

namespace Draw2Me
{
    public partial class DrawPage
    {
        /// <summary>
        /// Maps a touch device id to the stroke that finger is drawing. A Down adds an entry, a
        /// Move looks it up, and an Up removes it. A Down for an id that is already present makes
        /// `Add` throw, and the surrounding catch drops that point. Live drawing and every replay
        /// path share this map.
        /// </summary>
        private readonly Dictionary<int, Stroke> activeStrokes = new Dictionary<int, Stroke>();
        /// <summary>
        /// The "History" key holds the `List&lt;HistoryItem&gt;` shown for saved recordings, and
        /// its presence gates reading and writing HistoryDraw.bin. "Username" holds the nickname
        /// chosen in `InputNameCompleted`.
        /// </summary>
        private readonly IsolatedStorageSettings iso = IsolatedStorageSettings.ApplicationSettings;
        /// <summary>
        /// Runs `SaveHistoryWorkerDoWork`, which `SaveDrawToHistory` starts. A `BackgroundWorker`
        /// throws if `RunWorkerAsync` is called while it is still busy, so a second save must not
        /// start before the first one ends.
        /// </summary>
        private readonly BackgroundWorker saveHistoryWorker = new BackgroundWorker();

        /// <summary>
        /// Recording length in seconds: 15 in trial mode, 60 otherwise.
        /// `CompositionTargetRendering` compares it with the whole elapsed seconds.
        /// </summary>
        private readonly int timeLimit;
        /// <summary>
        /// Saved recordings, kept in the same order and count as the `HistoryItem` list so that an
        /// item's `HistoryNum` is its index here. `SaveDrawToHistory` caps it at eight, and it is
        /// replaced whenever HistoryDraw.bin is deserialized.
        /// </summary>
        private List<SimpleRecordedTouchPoint> ListSimpleRecordedTouchPoints = new List<SimpleRecordedTouchPoint>();
        /// <summary>
        /// Applied to each new live stroke and stored with every recorded frame. It changes only
        /// when the colour picker closes in `ColorPickerMoveOut`.
        /// </summary>
        private Color BrushColor;
        private double BrushSize;
        public bool canDraw;
        /// <summary>
        /// Index of the next frame to replay in the parallel `MilliSecList` and `PointList`. The
        /// initial-draw passes set it, and `CompositionTargetRendering` advances it by one each
        /// time a frame is played or an erase marker is passed.
        /// </summary>
        private int frameNum;
        /// <summary>
        /// Holds one of "idle", "starting3", "starting2", "starting1", "started" or "preview". The
        /// back key, the play button, the countdown timer and the rendering handler all branch on
        /// it.
        /// </summary>
        private string gamemode = "idle";
        /// <summary>
        /// Set when a replay ends or a download starts playing. The next touch frame while drawing
        /// is allowed clears both the recording and the canvas, so new drawing does not continue
        /// the replayed one.
        /// </summary>
        private bool isPreviewFinished;
        /// <summary>
        /// Set whenever a recording stops. The next start from "idle" clears it and calls
        /// `SetTimetoZero` on the recording first.
        /// </summary>
        private bool justFinishRecording;
        /// <summary>
        /// The recording currently being drawn or played. A history entry or a downloaded file can
        /// replace it.
        /// </summary>
        private SimpleRecordedTouchPoint simpleRecordedTouchPoint = new SimpleRecordedTouchPoint();
        /// <summary>
        /// A new timer is made on every start from "idle". `CountdownTimerTick` stops it when the
        /// mode reaches "started".
        /// </summary>
        private DispatcherTimer countdownTimer;

        public DrawPage()
        {
            InitializeComponent();
            // Example: a trial build gets 15, so the bar reaches "0 seconds left" and the
            // recording stops at 15 whole seconds.
            timeLimit = Helper.IsTrial() ? 15 : 60;
            BrushSize = 10;

            // The default brush is white with alpha 195 of 255, so overlapping strokes show
            // through slightly.
            BrushColor = Color.FromArgb(195, 255, 255, 255);
            if (simpleRecordedTouchPoint != null)
            {
                simpleRecordedTouchPoint.Clear();
                // Seeds the recording with the current background setting from `Helper.BackImage`.
                simpleRecordedTouchPoint.imageNumOrLink = Helper.BackImage;
            }
            // `stopWatch` is a readonly field declared further down, so it must be assigned here
            // in the constructor.
            stopWatch = new Stopwatch();
            Loaded += DrawPageLoaded;
            // The ink surface takes no hit-testing. All input arrives through the application-wide
            // `Touch.FrameReported` event, which is subscribed in `DrawPageLoaded`.
            inkPresenter.IsHitTestVisible = false;
            colorSizePicker.btnOK.Click += BtnOkClick;
            canDraw = true;
            // A non-null value means the page opens to play an existing drawing. The app bar stays
            // hidden until playback ends or is stopped.
            if (Helper.RetrieveFileValue != null)
            {
                ApplicationBar.IsVisible = false;
            }

            Helper.PDrawPage = this;
            saveHistoryWorker.DoWork += SaveHistoryWorkerDoWork;
            // Reads HistoryDraw.bin off the UI thread. `LoadingworkerRunWorkerCompleted` indexes
            // into the loaded list, so opening a history entry must wait for this work to finish.
            // Any failure, such as a missing file, is swallowed and leaves the list as it was
            // before.
            var loadingworker = new BackgroundWorker();
            loadingworker.DoWork += (d, e) =>
            {
                try
                {
                    if (iso.Contains("History"))
                    {
                        using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            using (
                                var stream = new IsolatedStorageFileStream("HistoryDraw.bin", FileMode.Open, FileAccess.ReadWrite,
                                                                           store))
                            {
                                // The file is written by `SaveHistoryWorkerDoWork` in the same
                                // SizeOptimized binary mode, and both must match for the read to
                                // succeed.
                                SharpSerializerBinarySettings settings = new SharpSerializerBinarySettings(BinarySerializationMode.SizeOptimized);
                                SharpSerializer serializer = new SharpSerializer(settings);
                                ListSimpleRecordedTouchPoints =
                                    (List<SimpleRecordedTouchPoint>)serializer.Deserialize(stream);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            };
            loadingworker.RunWorkerCompleted += LoadingworkerRunWorkerCompleted;
            loadingworker.RunWorkerAsync();
        }

        /// <summary>
        /// Writes the whole history list to HistoryDraw.bin, clears the list, and reads it back
        /// from the file, so afterwards the list holds the deserialized copy. If the write succeeds
        /// and the read throws, the list stays empty. This runs on the worker thread, so UI changes
        /// are sent through the dispatcher.
        /// </summary>
        private void SaveHistoryWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // `SaveDrawToHistory` always stores "History" before starting this worker, so the
            // early return happens only if the key is gone. In that case the "Saving.." bar is not
            // hidden.
            if (!iso.Contains("History"))
            {
                return;
            }
            try
            {
                var settings = new SharpSerializerBinarySettings(BinarySerializationMode.SizeOptimized);
                var serializer = new SharpSerializer(settings);
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (
                        var stream = new IsolatedStorageFileStream("HistoryDraw.bin", FileMode.OpenOrCreate, FileAccess.ReadWrite,
                                                                   store))
                    {
                        serializer.Serialize(ListSimpleRecordedTouchPoints, stream);
                        ListSimpleRecordedTouchPoints.Clear();
                    }
                }
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (
                        var stream = new IsolatedStorageFileStream("HistoryDraw.bin", FileMode.OpenOrCreate, FileAccess.ReadWrite,
                                                                   store))
                    {
                        ListSimpleRecordedTouchPoints =
                            (List<SimpleRecordedTouchPoint>)serializer.Deserialize(stream);
                    }
                }
            }
            catch (Exception)
            {
            }
            // Hiding the bar also ends the save guard in `OnBackKeyPress`, which blocks leaving
            // while the bar shows "Saving..".
            Dispatcher.BeginInvoke(() =>
                                       {
                                           recordingBar.Visibility = Visibility.Collapsed;
                                           progressBar.IsIndeterminate = false;
                                       });
        }

        #region Loading started

        /// <summary>
        /// Runs on the UI thread after history loading. A one-character value is treated as a
        /// history index, and any longer value as the name of a shared drawing to download.
        /// Example: "3" plays `ListSimpleRecordedTouchPoints[3]`, while a name produced by
        /// `InputCompleted` is fetched as that name plus ".bin". With the eight-entry cap, indexes
        /// are 0 to 7.
        /// </summary>
        private void LoadingworkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (Helper.RetrieveFileValue == null)
            {
                return;
            }
            try
            {
                if (Helper.RetrieveFileValue.Length == 1)
                {
                    // Both branches put the record button into its "Stop" state and block drawing,
                    // so the back key and play button treat the page as busy while loading.
                    canDraw = false;
                    var recordButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
                    recordButton.IconUri = new Uri("/icons/appbar.stop.rest.png", UriKind.Relative);
                    recordButton.Text = "Stop";
                    frameNum = 0;
                    recordingBar.Visibility = Visibility.Visible;
                    txtLeftDescription.Text = "Loading the draw..";
                    txtTimeLeft.Text = "";
                    simpleRecordedTouchPoint.Clear();
                    // A non-digit value makes `int.Parse` throw, and an index past the list end
                    // throws too. Both lead to the message and navigation back below.
                    simpleRecordedTouchPoint = ListSimpleRecordedTouchPoints[int.Parse(Helper.RetrieveFileValue)];
                    PreviewStart();
                }
                else
                {
                    canDraw = false;
                    var recordButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
                    recordButton.IconUri = new Uri("/icons/appbar.stop.rest.png", UriKind.Relative);
                    recordButton.Text = "Stop";
                    frameNum = 0;
                    recordingBar.Visibility = Visibility.Visible;
                    txtLeftDescription.Text = "Downloading the draw..";
                    txtTimeLeft.Text = "";
                    WebClient wc = new WebClient();
                    // The drawing's address is built from the value with a ".bin" suffix. The
                    // downloaded stream is handled in `wc_OpenReadCompleted`.
                    wc.OpenReadAsync(new Uri("http://drawings.example/d2m/" + Helper.RetrieveFileValue + ".bin"));
                    wc.OpenReadCompleted += wc_OpenReadCompleted;
                }
            }
            catch (Exception)
            {
                MessageBox.Show("The file unable to read. Please try another.");
                NavigationService.GoBack();
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Subscribes touch input and per-frame rendering each time the page loads, and
        /// `OnNavigatedFrom` removes both. The background animation runs here only for a new
        /// drawing, because the playback paths start it themselves.
        /// </summary>
        private void DrawPageLoaded(object sender, RoutedEventArgs e)
        {
            Touch.FrameReported += TouchFrameReported;
            CompositionTarget.Rendering += CompositionTargetRendering;
            if (Helper.RetrieveFileValue == null)
            {
                BackVisible.Begin();
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Removing a handler that `OnBackKeyPress` has already removed is harmless, since `-=`
            // on an absent delegate does nothing.
            Touch.FrameReported -= TouchFrameReported;
            CompositionTarget.Rendering -= CompositionTargetRendering;
        }

        private void BtnOkClick(object sender, RoutedEventArgs e)
        {
            ColorPickerMoveOut();
        }

        /// <summary>
        /// Runs the out animation and applies the picker's colour and size once it completes. The
        /// handler removes itself so repeated calls do not stack handlers. In "preview" it returns
        /// before collapsing the picker or applying values, so drawing stays blocked. Otherwise it
        /// resumes `stopWatch`, which `StrokeColorClicked` paused, so time spent picking does not
        /// count toward the recording.
        /// </summary>
        private void ColorPickerMoveOut()
        {
            ColorPickerOut.Begin();
            EventHandler completed = null;
            completed = (d, e) =>
                                            {
                                                ColorPickerOut.Completed -= completed;
                                                if (gamemode == "preview")
                                                {
                                                    return;
                                                }
                                                colorSizePicker.Visibility = Visibility.Collapsed;
                                                BrushColor = colorSizePicker.colorPicker.SolidColorBrush.Color;
                                                BrushSize = colorSizePicker.superSlider.Value;
                                                canDraw = true;
                                                if (gamemode == "started")
                                                {
                                                    recordingBar.Visibility = Visibility.Visible;
                                                }
                                                stopWatch.Start();
                                            };
            ColorPickerOut.Completed += completed;
        }

        #endregion

        #region initial draw

        /// <summary>
        /// During recording this is the timebase for each frame's timestamp and for the time limit.
        /// During replay, elapsed time is compared with the stored timestamps.
        /// </summary>
        private readonly Stopwatch stopWatch;

        /// <summary>
        /// Records every touch frame into the current recording and mirrors it as ink strokes.
        /// Frames are recorded in every mode while drawing is allowed. When `stopWatch` has been
        /// reset, such as in "idle", they get timestamp 0. `PreviewStart` draws leading zero-time
        /// frames at once as the starting picture.
        /// </summary>
        private void TouchFrameReported(object sender, TouchFrameEventArgs args)
        {
            try
            {
                if (!canDraw)
                {
                    return;
                }
                // The first touch after a replay wipes the replayed drawing and its recording, so
                // the next recording starts from an empty canvas.
                if (isPreviewFinished)
                {
                    isPreviewFinished = false;
                    simpleRecordedTouchPoint.Clear();
                    inkPresenter.Strokes.Clear();
                }
                TouchPoint primaryTouch = args.GetPrimaryTouchPoint(null);
                if (primaryTouch != null && primaryTouch.Action == TouchAction.Down)
                {
                    // This may only be called while the primary touch is going down. It stops the
                    // touch from also producing mouse events until it lifts.
                    args.SuspendMousePromotionUntilTouchUp();
                }
                // Positions are taken relative to the ink surface, so stroke coordinates and
                // recorded points share the same space.
                TouchPointCollection touches = args.GetTouchPoints(inkPresenter);
                simpleRecordedTouchPoint.Add(touches, stopWatch.Elapsed.TotalMilliseconds,
                                             BrushColor, BrushSize);
                int i = 0;
                // At most four touch points per frame become ink. The recording still receives the
                // whole collection.
                foreach (TouchPoint touch in touches)
                {
                    if (i == 4)
                    {
                        break;
                    }
                    i++;
                    Point contactPoint = touch.Position;
                    int deviceId = touch.TouchDevice.Id;
                    try
                    {
                        switch (touch.Action)
                        {
                            case TouchAction.Down:
                                var currentStroke = new Stroke();
                                currentStroke.DrawingAttributes.Color = BrushColor;
                                currentStroke.DrawingAttributes.Height = BrushSize;
                                currentStroke.DrawingAttributes.Width = BrushSize;

                                currentStroke.StylusPoints.Add(new StylusPoint(contactPoint.X, contactPoint.Y));
                                inkPresenter.Strokes.Add(currentStroke);
                                // A second Down for the same device id throws here, and the inner
                                // catch skips that point.
                                activeStrokes.Add(deviceId, currentStroke);
                                Console.WriteLine("Down");
                                break;
                            case TouchAction.Move:
                                // A Move or Up for a device with no active stroke throws
                                // `KeyNotFoundException`, and the inner catch swallows it. The
                                // outer catch only sees exceptions raised outside the loop.
                                activeStrokes[deviceId].StylusPoints.Add(new StylusPoint(contactPoint.X, contactPoint.Y));
                                Console.WriteLine("Move");
                                break;
                            case TouchAction.Up:
                                activeStrokes[deviceId].StylusPoints.Add(new StylusPoint(contactPoint.X, contactPoint.Y));
                                activeStrokes.Remove(deviceId);
                                Console.WriteLine("Up");
                                break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (KeyNotFoundException)
            {
            }
        }

        #endregion

        /// <summary>
        /// Handles the back key as a series of checks in priority order: close the colour picker,
        /// close the skin picker, ignore the key during the countdown, stop and save a recording,
        /// stop a replay, hold the page while saving, and otherwise leave. Each case that keeps the
        /// user on the page sets `e.Cancel`.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            if (colorSizePicker.Visibility == Visibility.Visible)
            {
                ColorPickerMoveOut();
                e.Cancel = true;
                return;
            }
            if (skinPicker.Visibility == Visibility.Visible)
            {
                skinPicker.Visibility = Visibility.Collapsed;
                canDraw = true;
                e.Cancel = true;
                return;
            }
            // The countdown cannot be cancelled from the back key, and the timer keeps running
            // toward "started".
            if (gamemode == "starting3" || gamemode == "starting2" || gamemode == "starting1")
            {
                e.Cancel = true;
                return;
            }
            // This stop sequence also appears in `PlayClicked` and in the time-limit branch of
            // `CompositionTargetRendering`, so a change to it must be made in all three places.
            if (gamemode == "started")
            {
                progressBar.Value = 0;
                justFinishRecording = true;
                stopWatch.Stop();
                stopWatch.Reset();
                recordingBar.Visibility = Visibility.Collapsed;
                if (!Helper.IsTrial())
                {
                    // Button index 3 is the save button, and trial users never get it enabled
                    // here. Menu item 1 is preview and menu item 0 is background.
                    var saveButton = (ApplicationBarIconButton)ApplicationBar.Buttons[3];
                    saveButton.IsEnabled = true;
                }

                var previewItem = (ApplicationBarMenuItem)ApplicationBar.MenuItems[1];
                previewItem.IsEnabled = true;
                var backgroundItem = (ApplicationBarMenuItem)ApplicationBar.MenuItems[0];
                backgroundItem.IsEnabled = true;
                var recordButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
                recordButton.IconUri = new Uri("/icons/appbar.feature.video.rest.png", UriKind.Relative);
                recordButton.Text = "Record";
                gamemode = "idle";
                SaveDrawToHistory(simpleRecordedTouchPoint);
                e.Cancel = true;
                return;
            }
            // Ends a replay early, with the same reset as the end-of-frames branch in
            // `CompositionTargetRendering`. `isPreviewFinished` makes the next touch clear the
            // replayed drawing.
            if (gamemode == "preview")
            {
                recordingBar.Visibility = Visibility.Collapsed;
                gamemode = "idle";
                canDraw = true;
                var recordButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
                recordButton.IconUri = new Uri("/icons/appbar.feature.video.rest.png", UriKind.Relative);
                stopWatch.Reset();
                stopWatch.Stop();
                recordButton.Text = "record";
                isPreviewFinished = true;
                ApplicationBar.IsVisible = true;
                e.Cancel = true;
                return;
            }
            // If `canDraw` is false in "idle", for example while a name prompt is open, the key
            // falls through without unsubscribing touch and the navigation proceeds.
            if (gamemode == "idle" && canDraw)
            {
                if (txtLeftDescription.Text == "Saving.." && recordingBar.Visibility == Visibility.Visible)
                {
                    e.Cancel = true;
                    return;
                }
                Touch.FrameReported -= TouchFrameReported; // don't forget to unsubscribe.
            }
        }

        /// <summary>
        /// During recording, the canvas is cleared and a marker frame with no touches and timestamp
        /// 9999.9999 is added. Replay clears the canvas when it reaches that timestamp. Outside
        /// recording, the whole recording is discarded and saving is disabled because there is
        /// nothing left to save.
        /// </summary>
        private void EraseClicked(object sender, EventArgs e)
        {
            if (gamemode == "started")
            {
                simpleRecordedTouchPoint.Add(null, 9999.9999, BrushColor, BrushSize);
                inkPresenter.Strokes.Clear();
                return;
            }
            var saveButton = (ApplicationBarIconButton)ApplicationBar.Buttons[3];
            saveButton.IsEnabled = false;
            simpleRecordedTouchPoint.Clear();
            inkPresenter.Strokes.Clear();
        }

        #region saving draw

        /// <summary>
        /// Appends a recording to both history lists, drops the oldest entry once eight are stored,
        /// and starts the background write. Example: with eight stored, entry 0 is removed, the
        /// remaining `HistoryNum` values 1 to 7 become 0 to 6, and the new item gets
        /// `historyItems.Count`, which is 7. This keeps `HistoryNum` equal to the list index that
        /// `LoadingworkerRunWorkerCompleted` parses, and `InputCompleted` finds the newest entry as
        /// `Count - 1`.
        /// </summary>
        public void SaveDrawToHistory(SimpleRecordedTouchPoint srtp)
        {
            recordingBar.Visibility = Visibility.Visible;
            txtLeftDescription.Text = "Saving..";
            txtTimeLeft.Text = "";
            progressBar.IsIndeterminate = false;
            if (iso.Contains("History"))
            {
                var historyItems = (List<HistoryItem>)iso["History"];
                // The cap is tested on the recordings list but trimmed on both lists, which relies
                // on the two lists having the same length.
                if (ListSimpleRecordedTouchPoints.Count >= 8)
                {
                    ListSimpleRecordedTouchPoints.RemoveAt(0);
                    historyItems.RemoveAt(0);
                    historyItems.ForEach(item => item.HistoryNum--);
                }
                ListSimpleRecordedTouchPoints.Add(srtp);
                historyItems.Add(new HistoryItem(DateTime.Now.ToLongDateString(), DateTime.Now.ToLongTimeString(),
                                                 "/Background.png", historyItems.Count));
                // The list was changed in place. Assigning it back stores it under the key again.
                iso["History"] = historyItems;
            }
            else
            {
                var historyItems = new List<HistoryItem>();
                ListSimpleRecordedTouchPoints.Add(srtp);
                historyItems.Add(new HistoryItem(DateTime.Now.ToLongDateString(), DateTime.Now.ToLongTimeString(),
                                                 "/Background.png", 0));
                iso["History"] = historyItems;
            }
            // Serialization runs on the worker thread. The "Saving.." bar shown above stays up
            // until the worker hides it.
            saveHistoryWorker.RunWorkerAsync();
        }

        #endregion

        #region Get the file

        /// <summary>
        /// Toggles recording. From "idle" it starts the three-second countdown, and from "started"
        /// it stops and saves. Clicks during the countdown or a replay match no case and do
        /// nothing.
        /// </summary>
        private void PlayClicked(object sender, EventArgs e)
        {
            switch (gamemode)
            {
                case "idle":
                    if (justFinishRecording)
                    {
                        justFinishRecording = false;
                        simpleRecordedTouchPoint.SetTimetoZero();
                    }
                    gamemode = "starting3";
                    // Stores the background's URI in the recording so playback can restore it.
                    // This cast requires `backImage.Source` to be a `BitmapImage`.
                    simpleRecordedTouchPoint.backgroundImage = ((BitmapImage)backImage.Source).UriSource.ToString();
                    var recordButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
                    recordButton.IconUri = new Uri("/icons/appbar.stop.rest.png", UriKind.Relative);
                    recordButton.Text = "Stop";
                    recordingBar.Visibility = Visibility.Visible;
                    var backgroundItem = (ApplicationBarMenuItem)ApplicationBar.MenuItems[0];
                    backgroundItem.IsEnabled = false;
                    txtTimeLeft.Text = "";
                    txtLeftDescription.Text = "Recording will be start in 3 seconds...";
                    // Ticks once a second. Three ticks take the mode from "starting3" to
                    // "started".
                    countdownTimer = new DispatcherTimer {Interval = new TimeSpan(0, 0, 0, 1)};
                    countdownTimer.Tick += CountdownTimerTick;
                    countdownTimer.Start();
                    break;
                case "started":
                    progressBar.Value = 0;
                    justFinishRecording = true;
                    stopWatch.Stop();
                    stopWatch.Reset();
                    recordingBar.Visibility = Visibility.Collapsed;
                    if (!Helper.IsTrial())
                    {
                        var saveButton = (ApplicationBarIconButton)ApplicationBar.Buttons[3];
                        saveButton.IsEnabled = true;
                    }
                    var previewItem = (ApplicationBarMenuItem)ApplicationBar.MenuItems[1];
                    previewItem.IsEnabled = true;
                    backgroundItem = (ApplicationBarMenuItem)ApplicationBar.MenuItems[0];
                    backgroundItem.IsEnabled = true;
                    recordButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
                    recordButton.IconUri = new Uri("/icons/appbar.feature.video.rest.png", UriKind.Relative);
                    recordButton.Text = "Record";
                    gamemode = "idle";
                    SaveDrawToHistory(simpleRecordedTouchPoint);
                    break;
            }
        }

        /// <summary>
        /// Advances the countdown one step per tick. Example: a click at 0 s shows "3 seconds", the
        /// tick at 1 s moves to "starting2", the tick at 2 s to "starting1", and the tick at 3 s to
        /// "started". At that point `stopWatch` restarts from zero, so recorded timestamps count
        /// from the moment recording really begins.
        /// </summary>
        private void CountdownTimerTick(object sender, EventArgs e)
        {
            if (gamemode == "starting3")
            {
                txtLeftDescription.Text = "Recording will be start in 2 seconds...";
                gamemode = "starting2";
            }
            else if (gamemode == "starting2")
            {
                txtLeftDescription.Text = "Recording will be start in 1 seconds...";
                gamemode = "starting1";
            }
            else if (gamemode == "starting1")
            {
                txtLeftDescription.Text = "Recording Started...";
                gamemode = "started";
                countdownTimer.Stop();
                stopWatch.Reset();
                stopWatch.Start();
            }
        }

        /// <summary>
        /// Runs once per rendered frame. In "started" it updates the bar and stops at the time
        /// limit. In "preview" it plays at most one recorded frame per call, once its timestamp
        /// falls in the window around elapsed time.
        /// </summary>
        private void CompositionTargetRendering(object sender, EventArgs e)
        {
            if (gamemode == "started")
            {
                // The bar's value is elapsed time in seconds.
                progressBar.Value = stopWatch.Elapsed.TotalMilliseconds/1000.0;
                // Example: at 12.7 s elapsed with a 15 s limit, the cast gives 12, so the text
                // shows "3 seconds left".
                txtTimeLeft.Text = (timeLimit - (int)stopWatch.Elapsed.TotalSeconds) + " seconds left";
                if ((int)stopWatch.Elapsed.TotalSeconds >= timeLimit)
                {
                    progressBar.Value = 0;
                    stopWatch.Stop();
                    stopWatch.Reset();
                    justFinishRecording = true;
                    recordingBar.Visibility = Visibility.Collapsed;
                    // Here the save button is enabled without the trial check used in the other
                    // two stop paths.
                    var saveButton = (ApplicationBarIconButton)ApplicationBar.Buttons[3];
                    saveButton.IsEnabled = true;
                    var previewItem = (ApplicationBarMenuItem)ApplicationBar.MenuItems[1];
                    previewItem.IsEnabled = true;
                    var backgroundItem = (ApplicationBarMenuItem)ApplicationBar.MenuItems[0];
                    backgroundItem.IsEnabled = true;
                    var recordButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
                    recordButton.IconUri = new Uri("/icons/appbar.feature.video.rest.png", UriKind.Relative);
                    recordButton.Text = "Record";
                    gamemode = "idle";
                    SaveDrawToHistory(simpleRecordedTouchPoint);
                }
            }
            else if (gamemode == "preview")
            {
                // Replay ends when every frame has been played or the next frame has timestamp 0.
                // Zero-time frames count only at the start, where the initial-draw passes handle
                // them.
                if (simpleRecordedTouchPoint.MilliSecList.Count == frameNum || simpleRecordedTouchPoint.MilliSecList[frameNum] == 0)
                {
                    recordingBar.Visibility = Visibility.Collapsed;
                    gamemode = "idle";
                    canDraw = true;
                    var recordButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
                    recordButton.IconUri = new Uri("/icons/appbar.feature.video.rest.png", UriKind.Relative);
                    stopWatch.Reset();
                    stopWatch.Stop();
                    recordButton.Text = "record";
                    isPreviewFinished = true;
                    ApplicationBar.IsVisible = true;
                }
                else
                {
                    // The erase marker written by `EraseClicked`: the canvas is cleared and
                    // playback moves past it without waiting for the clock.
                    if (simpleRecordedTouchPoint.MilliSecList[frameNum] == 9999.9999)
                    {
                        stopWatch.Stop();
                        inkPresenter.Strokes.Clear();
                        frameNum++;
                        stopWatch.Start();
                    }
                    else if (stopWatch.Elapsed.TotalMilliseconds - 5300 < simpleRecordedTouchPoint.MilliSecList[frameNum] &&
                             simpleRecordedTouchPoint.MilliSecList[frameNum] < stopWatch.Elapsed.TotalMilliseconds + 800)
                    {
                        // The clock pauses while the frame's strokes are built, so the drawing
                        // work does not push later frames out of step.
                        stopWatch.Stop();
                        int i = 0;
                        // Each recorded point carries its own position, device id, action, colour
                        // and size, so replay does not depend on the current brush.
                        foreach (var spoints in simpleRecordedTouchPoint.PointList[frameNum])
                        {
                            if (i == 4)
                            {
                                break;
                            }
                            i++;
                            var contactPoint = spoints.TPoint;
                            var deviceId = spoints.DeviceID;
                            try
                            {
                                switch (spoints.TAction)
                                {
                                    case TouchAction.Down:
                                        var currentStroke = new Stroke
                                                                {
                                                                    DrawingAttributes =
                                                                        {
                                                                            Color = spoints.BrushColor,
                                                                            Height = spoints.BrushSize,
                                                                            Width = spoints.BrushSize
                                                                        }
                                                                };
                                        currentStroke.StylusPoints.Add(new StylusPoint(contactPoint.X, contactPoint.Y));
                                        inkPresenter.Strokes.Add(currentStroke);
                                        activeStrokes.Add(deviceId, currentStroke);
                                        break;
                                    case TouchAction.Move:
                                        activeStrokes[deviceId].StylusPoints.Add(
                                            new StylusPoint(contactPoint.X, contactPoint.Y));
                                        break;
                                    case TouchAction.Up:
                                        activeStrokes[deviceId].StylusPoints.Add(
                                            new StylusPoint(contactPoint.X, contactPoint.Y));
                                        activeStrokes.Remove(deviceId);
                                        break;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        frameNum++;
                        stopWatch.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Saving needs a connection and does nothing without one. A known nickname goes straight
        /// to naming the drawing, and otherwise a nickname is asked for first. Drawing stays
        /// blocked while a prompt is open.
        /// </summary>
        private void SaveClicked(object sender, EventArgs e)
        {
            if (Helper.InternetIsAvailable())
            {
                if (Helper.Username != null)
                {
                    canDraw = false;
                    var prompt = new InputPrompt();
                    prompt.Completed += InputCompleted;
                    prompt.Title = "Give it a name";
                    prompt.Message = "format (thisIsMySecretMessage), eg MySecretMessage";
                    prompt.IsAppBarVisible = false;
                    prompt.Show();
                }
                else
                {
                    canDraw = false;
                    var prompt = new InputPrompt();
                    prompt.Completed += InputNameCompleted;
                    prompt.Title = "Before you save..";
                    prompt.Message = "we need your nickname for drawing identity. (more than 6 characters)";
                    prompt.IsAppBarVisible = false;
                    prompt.Show();
                }
            }
        }

        /// <summary>
        /// Checks a nickname against the list of taken names and, if it is free, stores it, uploads
        /// the updated list, and moves on to naming the drawing. A null result means the prompt was
        /// dismissed, so drawing resumes. Names shorter than six characters bring the prompt back
        /// with this same handler.
        /// </summary>
        private void InputNameCompleted(object sender, PopUpEventArgs<string, PopUpResult> e)
        {
            if (e.Result == null)
            {
                canDraw = true;
                return;
            }

            if (e.Result.Length >= 6)
            {
                var client = new WebClient();
                // Downloads the taken-name list, one name per line. The completion handler is
                // attached after the download starts.
                client.DownloadStringAsync(new Uri("http://drawings.example/d2mfeature/name.txt", UriKind.Absolute));
                client.DownloadStringCompleted += (sender1, e1) =>
                                                      {
                                                          try
                                                          {
                                                              string output = "";
                                                              using (var reader = new StringReader(e1.Result))
                                                              {
                                                                  string sLine;
                                                                  while ((sLine = reader.ReadLine()) != null)
                                                                  {
                                                                      // Rebuilds the list with each line preceded by a
                                                                      // newline. Example: lines "x" and "y" give "\nx\ny",
                                                                      // and the new name is appended the same way before
                                                                      // upload.
                                                                      output = output + "\n" + sLine;
                                                                      // Compares each existing name with the entry after
                                                                      // removing spaces. A match reopens a prompt wired
                                                                      // back to this handler and leaves the list
                                                                      // unchanged.
                                                                      if (sLine == e.Result.Replace(" ", string.Empty))
                                                                      {
                                                                          var takenPrompt = new InputPrompt();
                                                                          takenPrompt.Completed += InputNameCompleted;
                                                                          takenPrompt.Title = "Name already taken";
                                                                          takenPrompt.Message =
                                                                              "sorry, the name already taken. Please try other name. (more than 6 characters)";
                                                                          takenPrompt.IsAppBarVisible = false;
                                                                          takenPrompt.Show();
                                                                          return;
                                                                      }
                                                                  }
                                                                  string username = e.Result;
                                                                  // The stored nickname has spaces removed, which
                                                                  // matches the form compared against the list and
                                                                  // used in uploaded file names.
                                                                  iso["Username"] = username.Replace(" ", string.Empty);
                                                                  Helper.Username = iso["Username"].ToString();
                                                                  output = output + "\n" + username.Replace(" ", string.Empty);
                                                                  var myMemoryStream =
                                                                      new MemoryStream(Encoding.UTF8.GetBytes(output));
                                                                  Helper.UploadBlobFromFile(myMemoryStream, "name.txt", "name");
                                                                  var prompt = new InputPrompt();
                                                                  prompt.Completed += InputCompleted;
                                                                  prompt.Title = "Give it a name";
                                                                  prompt.Message = "format (thisIsMySecretMessage), eg MySecretMessage";
                                                                  prompt.IsAppBarVisible = false;
                                                                  prompt.Show();
                                                              }
                                                          }
                                                          catch (Exception)
                                                          {
                                                              // Reading `e1.Result` after a failed download
                                                              // throws, so a network failure ends here as well as
                                                              // any other error in this handler.
                                                              MessageBox.Show("No internet connection is available. Try again later.");
                                                          }
                                                      };
            }
            else
            {
                var prompt = new InputPrompt();
                prompt.Completed += InputNameCompleted;
                prompt.Title = "Name is too short.";
                prompt.Message = "Please enter a longer name. (more than 6 characters)";
                prompt.IsAppBarVisible = false;
                prompt.Show();
            }
        }

        /// <summary>
        /// On OK with a name of at least five characters, serializes the current recording and
        /// uploads it as nickname, hyphen, and name with spaces removed, plus ".bin". It copies the
        /// same string without the suffix to the clipboard, which is the value
        /// `LoadingworkerRunWorkerCompleted` downloads when it is longer than one character. A
        /// short name reprompts, and cancel hides the prompt and restores drawing.
        /// </summary>
        private void InputCompleted(object sender, PopUpEventArgs<string, PopUpResult> e)
        {
            try
            {
                if (e.PopUpResult == PopUpResult.Ok)
                {
                    if (e.Result.Length >= 5)
                    {
                        var settings = new SharpSerializerBinarySettings(BinarySerializationMode.SizeOptimized);
                        var serializer = new SharpSerializer(settings);
                        Stream stream = new MemoryStream();
                        serializer.Serialize(simpleRecordedTouchPoint, stream);
                        Helper.UploadBlobFromFile(stream, Helper.Username + "-" + e.Result.Replace(" ", string.Empty) + ".bin");
                        Clipboard.SetText(Helper.Username + "-" + e.Result.Replace(" ", string.Empty));
                        // This cast requires the "History" key to exist. If it is missing, the
                        // exception reaches the catch below and shows the connection message.
                        var historyItems = (List<HistoryItem>)iso["History"];
                        foreach (var historyItem in historyItems)
                        {
                            // Only the newest entry, whose `HistoryNum` is `Count - 1`, is marked
                            // saved. Its image changes, the old title is appended to its
                            // description, and the entered name with spaces becomes its title. The
                            // item is changed in place inside the settings list.
                            if (historyItem.HistoryNum == historyItems.Count - 1)
                            {
                                historyItem.Image = "/saved.png";
                                historyItem.Description = historyItem.Description + " " + historyItem.Title;
                                historyItem.Title = e.Result;
                            }
                        }
                        new MessagePrompt
                        {
                            Title = Helper.Username + "-" + e.Result.Replace(" ", string.Empty) + " saved.",
                            Message = "The file name has been copied to clipboard. You can use it to send to your friend!",
                            IsAppBarVisible = false
                        }.Show();
                    }
                    else
                    {
                        var prompt = new InputPrompt();
                        prompt.Completed += InputCompleted;
                        prompt.Title = "Draw name too short";
                        prompt.Message = "Please enter a longer name. (more than 5 characters)";
                        prompt.IsAppBarVisible = false;
                        prompt.Show();
                    }
                }
                else
                {
                    ((InputPrompt) sender).Hide();
                    canDraw = true;
                }
            }
            catch (Exception)
            {
                MessageBox.Show("No internet connection is available. Try again later.");
                canDraw = true;
            }
        }

        #endregion

        #region preview

        #region preview started

        private void PreviewRecordClicked(object sender, EventArgs e)
        {
            PreviewStart();
        }

        /// <summary>
        /// Replays the current recording from its start. Leading frames with timestamp 0 are drawn
        /// at once as the starting picture, and `frameNum` is left at the first timed frame for
        /// `CompositionTargetRendering` to continue from. The clock restarts at zero so timed
        /// frames line up with their stored times.
        /// </summary>
        private void PreviewStart()
        {
            var recordButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
            recordButton.IconUri = new Uri("/icons/appbar.stop.rest.png", UriKind.Relative);
            recordButton.Text = "Stop";
            // The background URI saved by `PlayClicked` is loaded as a relative URI.
            var source = new BitmapImage(new Uri(simpleRecordedTouchPoint.backgroundImage, UriKind.Relative));
            backImage.Source = source;
            BackVisible.Begin();
            frameNum = 0;
            inkPresenter.Strokes.Clear();
            canDraw = false;
            txtLeftDescription.Text = "Playing..";
            txtTimeLeft.Text = "";
            recordingBar.Visibility = Visibility.Visible;
            gamemode = "preview";
            bool getReady = false;
            ApplicationBar.IsVisible = false;

            #region initial draw

            // `PointList` and `MilliSecList` are parallel, so `frameNum` indexes both. The loop
            // stops at the first frame with a non-zero time.
            foreach (var points in simpleRecordedTouchPoint.PointList)
            {
                if (simpleRecordedTouchPoint.MilliSecList[frameNum] != 0)
                {
                    break;
                }
                // Frames before the first one whose first point is a Down are skipped. Once a Down
                // is seen, every later zero-time frame is drawn.
                if (simpleRecordedTouchPoint.PointList[frameNum][0].TAction == TouchAction.Down)
                {
                    getReady = true;
                }
                if (!getReady)
                {
                    frameNum++;
                    continue;
                }
                int i = 0;
                try
                {
                    foreach (var spoints in points)
                    {
                        if (i == 4)
                        {
                            break;
                        }
                        Point contactPoint = spoints.TPoint;
                        int deviceId = spoints.DeviceID;
                        switch (spoints.TAction)
                        {
                            case TouchAction.Down:
                                var currentStroke = new Stroke();
                                currentStroke.DrawingAttributes.Color = spoints.BrushColor;
                                currentStroke.DrawingAttributes.Height = spoints.BrushSize;
                                currentStroke.DrawingAttributes.Width = spoints.BrushSize;
                                currentStroke.StylusPoints.Add(new StylusPoint(contactPoint.X, contactPoint.Y));
                                inkPresenter.Strokes.Add(currentStroke);
                                activeStrokes.Add(deviceId, currentStroke);
                                break;
                            case TouchAction.Move:
                                activeStrokes[deviceId].StylusPoints.Add(new StylusPoint(contactPoint.X, contactPoint.Y));
                                break;
                            case TouchAction.Up:
                                // An Up ends the stroke only if the next frame has fewer points or
                                // its point in the same slot is not a Move. Otherwise the stroke
                                // stays active so that Move continues it. Example: point 0 is Up
                                // in frame k and Move in frame k+1, with equal counts, so the
                                // stroke is kept. At the last frame, `frameNum + 1` is out of
                                // range, and the catch leaves the stroke active.
                                if (simpleRecordedTouchPoint.PointList[frameNum + 1].Count < points.Count ||
                                    simpleRecordedTouchPoint.PointList[frameNum + 1][i].TAction != TouchAction.Move)
                                {
                                    activeStrokes[deviceId].StylusPoints.Add(new StylusPoint(contactPoint.X,
                                                                                             contactPoint.Y));
                                    activeStrokes.Remove(deviceId);
                                }
                                break;
                        }
                        i++;
                    }
                }
                catch (Exception)
                {
                }
                frameNum++;
            }

            #endregion

            stopWatch.Reset();
            stopWatch.Start();
        }


        /// <summary>
        /// Plays a downloaded drawing. The stream is deserialized into the current recording, its
        /// background is restored, and the same zero-time initial-draw pass as `PreviewStart` runs,
        /// so the two passes must be kept in step. A failed download or unreadable file makes
        /// `e.Result` or deserialization throw into the message below.
        /// </summary>
        private void wc_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            try
            {
                BackVisible.Begin();
                gamemode = "preview";
                inkPresenter.Strokes.Clear();
                canDraw = false;
                frameNum = 0;
                var settings = new SharpSerializerBinarySettings(BinarySerializationMode.SizeOptimized);
                // Downloaded files are read with `DrawTypeNameConverter` resolving type names,
                // while the history file is read without one.
                settings.AdvancedSettings.TypeNameConverter = new DrawTypeNameConverter();
                var serializer = new SharpSerializer(settings);
                txtLeftDescription.Text = "Playing..";
                // Set before playback starts, so the first touch after the replay ends clears the
                // downloaded drawing.
                isPreviewFinished = true;
                simpleRecordedTouchPoint.Clear();
                simpleRecordedTouchPoint = (SimpleRecordedTouchPoint) serializer.Deserialize(e.Result);
                ApplicationBar.IsVisible = false;
                var source = new BitmapImage(new Uri(simpleRecordedTouchPoint.backgroundImage, UriKind.Relative));
                backImage.Source = source;

                #region initial draw

                // Same rule as in `PreviewStart`: zero-time frames are drawn at once, beginning at
                // the first frame that starts with a Down.
                bool getReady = false;
                foreach (var points in simpleRecordedTouchPoint.PointList)
                {
                    if (simpleRecordedTouchPoint.MilliSecList[frameNum] != 0)
                    {
                        break;
                    }
                    if (simpleRecordedTouchPoint.PointList[frameNum][0].TAction == TouchAction.Down)
                    {
                        getReady = true;
                    }
                    if (!getReady)
                    {
                        frameNum++;
                        continue;
                    }
                    int i = 0;
                    try
                    {
                        foreach (var spoints in points)
                        {
                            if (i == 4)
                            {
                                break;
                            }
                            var contactPoint = spoints.TPoint;
                            var deviceId = spoints.DeviceID;
                            switch (spoints.TAction)
                            {
                                case TouchAction.Down:
                                    var currentStroke = new Stroke();
                                    currentStroke.DrawingAttributes.Color = spoints.BrushColor;
                                    currentStroke.DrawingAttributes.Height = spoints.BrushSize;
                                    currentStroke.DrawingAttributes.Width = spoints.BrushSize;
                                    currentStroke.StylusPoints.Add(new StylusPoint(contactPoint.X, contactPoint.Y));
                                    inkPresenter.Strokes.Add(currentStroke);
                                    activeStrokes.Add(deviceId, currentStroke);
                                    break;
                                case TouchAction.Move:
                                    activeStrokes[deviceId].StylusPoints.Add(new StylusPoint(contactPoint.X, contactPoint.Y));
                                    break;
                                case TouchAction.Up:
                                    if (simpleRecordedTouchPoint.PointList[frameNum + 1].Count < points.Count ||
                                        simpleRecordedTouchPoint.PointList[frameNum + 1][i].TAction != TouchAction.Move)
                                    {
                                        activeStrokes[deviceId].StylusPoints.Add(new StylusPoint(contactPoint.X,
                                                                                                 contactPoint.Y));
                                        activeStrokes.Remove(deviceId);
                                    }
                                    break;
                            }
                            i++;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    frameNum++;
                }

                #endregion


                // Timed frames are compared with elapsed time from this restart.
                stopWatch.Reset();
                stopWatch.Start();
            }
            catch (Exception)
            {
                MessageBox.Show(
                    "Something wrong with the files. This can be occur when the file is not correctly saved.");
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Opens the colour and size picker unless a picker is already open. It pauses `stopWatch`
        /// and blocks drawing so that time spent choosing does not count toward the recording.
        /// `ColorPickerMoveOut` restarts the clock when the picker closes.
        /// </summary>
        private void StrokeColorClicked(object sender, EventArgs e)
        {
            if (colorSizePicker.Visibility == Visibility.Visible || skinPicker.Visibility == Visibility.Visible)
            {
                // colorpicker is visible or skinpicker is visible
            }
            else
            {
                stopWatch.Stop();
                recordingBar.Visibility = Visibility.Collapsed;
                canDraw = false;
                colorSizePicker.Visibility = Visibility.Visible;
                ColorPickerIn.Begin();
            }
        }

        /// <summary>
        /// Opens the background picker unless the colour picker is already open. During recording
        /// the background menu item is disabled, so the recorded background cannot change
        /// mid-recording.
        /// </summary>
        private void ChangeBackgroundClicked(object sender, EventArgs e)
        {
            if (colorSizePicker.Visibility == Visibility.Visible)
            {
            }
            else
            {
                canDraw = false;
                skinPicker.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Copies the tapped image's source to the background. `PlayClicked` later reads this
        /// source's `UriSource`, so each skin image must use a `BitmapImage`.
        /// </summary>
        private void SkinTapped(object sender, GestureEventArgs e)
        {
            backImage.Source = ((Image)sender).Source;
            skinPicker.Visibility = Visibility.Collapsed;
            canDraw = true;
        }
    }
}
