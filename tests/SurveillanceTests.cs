/*
 * Runs whole surveillances over short PPM videos and checks the events, their order and details,
 * and the state of the source afterwards. Surveil.Run attaches handlers before Start, collects
 * every event under a lock and waits until IsRunningChanged reports that the run is over. Videos
 * are written with Ppm into temporary files and read through NMediaReader, with all modalities on.
 * Frames are 64 by 48 and subject lines give a rectangle plus optional fields such as confidence,
 * merge and split.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Neurotec.Media;
using Neurotec.Surveillance;
using Xunit;
using static Neurotec.Surveillance.NSurveillanceEventType;

// Runs a surveillance until IsRunning turns false and gives every event it raised, in order.
static class Surveil
{
	public const NSurveillanceModalityType All = NSurveillanceModalityType.Faces | NSurveillanceModalityType.VehiclesAndHumans | NSurveillanceModalityType.LicensePlateRecognition;

	public static List<NSurveillanceEventArgs> Run(NSurveillance s)
	{
		var events = new List<NSurveillanceEventArgs>();
		var done = new ManualResetEventSlim();
		// Events are collected under a lock, since handlers may be raised off the test's thread.
		EventHandler<NSurveillanceEventArgs> any = (o, e) => { lock (events) events.Add(e); };
		// A run counts as over only when the change leaves IsRunning false.
		EventHandler<EventArgs> changed = (o, e) => { if (!s.IsRunning) done.Set(); };
		s.Any += any;
		s.IsRunningChanged += changed;
		s.Start();
		// The run must end within ten seconds.
		Assert.True(done.Wait(10000));
		s.Any -= any;
		s.IsRunningChanged -= changed;
		return events;
	}

	public static List<NSurveillanceEventArgs> Run(NSurveillanceSource source)
	{
		var s = new NSurveillance();
		s.Sources.Add(source);
		return Run(s);
	}

	public static NSurveillanceSource Video(params byte[][] frames) => new NSurveillanceSource(All, new NMediaReader(Ppm.Write(frames)));
	/// <summary>
	/// Flattens the details of all events of one type.
	/// </summary>
	public static IEnumerable<NSurveillanceEventDetails> Of(this List<NSurveillanceEventArgs> events, NSurveillanceEventType type) => events.Where(e => e.EventType == type).SelectMany(e => e.EventDetailsArray);
}

public class SurveillanceTests
{
	static byte[] Frame(params string[] subjects) => Ppm.Frame(64, 48, subjects.Select(l => (l, 0x3060C0)).ToArray());

	[Fact]
	public void RunsAVideoWithTrackingEvents()
	{
		var s = new NSurveillance();
		// Person a moves right from x=4 to x=10 between the first two frames; car b shows in
		// frames 1 and 2.
		var source = Surveil.Video(Frame("a person 4 4 8 16"), Frame("a person 10 4 8 16 confidence=95", "b car 30 20 16 10"), Frame("b car 30 20 16 10"));
		s.Sources.Add(source);
		Assert.Same(s, source.Owner);
		var events = Surveil.Run(s);
		// Traces are numbered from 1 as subjects appear, and ImageCaptured carries trace 0. A
		// subject missing from a frame disappears at that frame's index, and the car, still
		// present in the last frame, disappears at index 3, one past the last frame.
		Assert.Equal(new[] { "ImageCaptured 0 0", "SubjectAppeared 1 0", "ImageCaptured 0 1", "SubjectAppeared 2 1", "SubjectTrack 1 1",
			"ImageCaptured 0 2", "SubjectTrack 2 2", "SubjectDisappeared 1 2", "SubjectDisappeared 2 3" },
			events.SelectMany(e => e.EventDetailsArray.Select(d => $"{e.EventType} {d.TraceIndex} {d.FrameIndex}")));
		Assert.Equal(64, events[0].EventDetailsArray[0].OriginalImage.Width);
		var moved = events.Of(SubjectTrack).First();
		// x grows from 4 to 10, so the direction is East.
		Assert.Equal(NSurveillanceObjectDirection.East, moved.ObjectDirection.Direction);
		Assert.Equal(new[] { new Rectangle(4, 4, 8, 16), new Rectangle(10, 4, 8, 16) }, moved.TrackingDetailsHistory.Select(t => t.Rectangle));
		// The second frame is at 40 ms, so three frames give the 120 ms length checked below.
		Assert.Equal(TimeSpan.FromMilliseconds(40), moved.VideoTimeStamp);
		// Frame 1 is where the person's line carries confidence=95.
		Assert.Equal(1UL, moved.BestDetails.FrameIndex);
		Assert.Same(s, moved.Owner);
		Assert.Equal(TimeSpan.FromMilliseconds(120), source.Length);
		// After a full run the position is at the end of the video.
		Assert.Equal(source.Length, source.Position);
	}

	[Fact]
	public void RemovedHandlerGetsNothing()
	{
		var s = new NSurveillance();
		s.Sources.Add(Surveil.Video(Frame(), Frame()));
		int kept = 0, removed = 0;
		EventHandler<NSurveillanceEventArgs> keep = (o, e) => Interlocked.Increment(ref kept), remove = (o, e) => Interlocked.Increment(ref removed);
		s.ImageCaptured += keep;
		s.ImageCaptured += remove;
		s.ImageCaptured -= remove;
		Surveil.Run(s);
		// Two frames give two ImageCaptured events, all to the handler that stayed.
		Assert.Equal((2, 0), (kept, removed));
	}

	[Fact]
	public void StopEndsARunBeforeItsVideoEnds()
	{
		var s = new NSurveillance();
		// 300 frames with a 5 ms sleep in each handler give a run of at least 1.5 s, long enough
		// to stop it partway.
		s.Sources.Add(Surveil.Video(Enumerable.Repeat(Ppm.Frame(8, 8), 300).ToArray()));
		int captured = 0;
		var first = new ManualResetEventSlim();
		s.ImageCaptured += (o, e) => { Interlocked.Increment(ref captured); first.Set(); Thread.Sleep(5); };
		s.Start();
		Assert.True(first.Wait(10000));
		s.Stop();
		// IsRunning is false as soon as Stop returns.
		Assert.False(s.IsRunning);
		// At least one frame was captured and not all of them, so the run ended early.
		Assert.InRange(captured, 1, 299);
	}

	[Fact]
	public void SourceWarnsOfAnUnreadableLineAndGivesTheVideosFormat()
	{
		var source = Surveil.Video(Frame("a ghost 1 2 3 4"), Frame());
		Surveil.Run(source);
		// The warning quotes the subject line that could not be read.
		Assert.Contains("a ghost 1 2 3 4", source.Warning);
		var format = Assert.Single(source.GetFormats());
		Assert.Equal((64, 48), (format.Width, format.Height));
	}

	[Fact]
	public void SearchAreaAndRegionOfInterestDropSubjectsOutside()
	{
		byte[] frame = Frame("in person 2 2 6 6", "out person 40 30 6 6");
		var byArea = Surveil.Video(frame);
		byArea.SearchArea.Add(new NRectangleSearchArea { Rectangle = new RectangleF(0, 0, 20, 20) });
		Assert.IsType<NRectangleSearchArea>(byArea.SearchArea[0]);
		Assert.Equal(new[] { new Rectangle(2, 2, 6, 6) }, Surveil.Run(byArea).Of(SubjectAppeared).Select(d => d.Rectangle));
		byte[] mask = byArea.GetSearchAreaMask(64, 48).ToArray();
		// The mask is row-major with width 64: (5,5) lies inside the 20 by 20 area and gives 255;
		// (45,35) lies outside and gives 0.
		Assert.Equal(new byte[] { 255, 0 }, new[] { mask[5 * 64 + 5], mask[35 * 64 + 45] });

		var byRoi = Surveil.Video(frame);
		// The region spans x 30-60 and y 20-45, so it holds the person at (40,30) and not the one
		// at (2,2).
		byRoi.RegionOfInterest = new RectangleF(30, 20, 30, 25);
		Assert.Equal(new[] { new Rectangle(40, 30, 6, 6) }, Surveil.Run(byRoi).Of(SubjectAppeared).Select(d => d.Rectangle));
	}

	[Fact]
	public void MergeAndSplitNameTheOtherSubject()
	{
		var events = Surveil.Run(Surveil.Video(Frame("a person 2 2 6 12", "b person 20 2 6 12"), Frame("a person 10 2 16 12 merge=b"),
			Frame("a person 2 2 6 12", "c person 20 2 6 12 split=a")));
		var merged = events.Of(SubjectMerged).Single();
		// Person a (trace 1) merges with b (trace 2).
		Assert.Equal((1, 2), (merged.TraceIndex, merged.MergedSubject.TraceIndex));
		var split = events.Of(SubjectSplit).Single();
		// Subject c gets trace 3 and is reported split from a (trace 1).
		Assert.Equal((3, 1), (split.TraceIndex, split.SplitFromSubject.TraceIndex));
		// A subject split from another is not also reported as appeared.
		Assert.DoesNotContain(events.Of(SubjectAppeared), d => d.TraceIndex == 3);
	}

	[Fact]
	public void TruncatedFrameStopsTheSourceWithError()
	{
		byte[] frame = Frame("a person 2 2 6 6");
		// The second frame holds only half its bytes, so reading it fails.
		var source = Surveil.Video(frame, frame.Take(frame.Length / 2).ToArray());
		var events = Surveil.Run(source);
		Assert.IsType<IOException>(source.Error);
		var last = events.Of(ImageCaptured).Last();
		Assert.Equal(1UL, last.FrameIndex);
		Assert.IsType<IOException>(last.Error);
		// The failed read still ends the run with the person's SubjectDisappeared as the last
		// event.
		Assert.Equal(SubjectDisappeared, events.Last().EventType);
	}

	/// <summary>
	/// setenv changes the process environment that native code reads.
	/// </summary>
	[DllImport("libc")]
	static extern int setenv(string name, string value, int overwrite);

	[Fact]
	public void CameraSourcePlaysTheFileNamedByTheEnvironment()
	{
		setenv("NSURVEILLANCE_CAMERA", Ppm.Write(Frame("a car 2 2 20 10"), Frame("a car 4 2 20 10")), 1);
		var s = new NSurveillance();
		// The environment makes a single camera device available.
		var source = new NSurveillanceSource(Surveil.All, s.DeviceManager.Devices.Single());
		Assert.Equal(NSurveillanceSourceType.Camera, source.Type);
		s.Sources.Add(source);
		var events = Surveil.Run(s);
		Assert.Equal(2, events.Of(ImageCaptured).Count());
		// Two frames give one track step for the car moving from x=2 to x=4.
		Assert.Single(events.Of(SubjectTrack));
	}
}
