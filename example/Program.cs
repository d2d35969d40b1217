// Detects the subjects of the sample scene (scene.ppm: its `# subject` header lines say what it holds) and
// prints each with its details; then runs surveillance over the sample video street.ppm.
using Neurotec.Biometrics;
using Neurotec.Images;
using Neurotec.Media;
using Neurotec.Surveillance;

// Initialization runs before the first Detect, and its handler prints progress as the step reached
// out of the maximum.
var engine = new NSurveillanceEngine();
engine.Initialize((sender, e) => Console.WriteLine($"Initializing: {e.Value}/{e.Maximum}"));
var image = NImage.FromFile(Path.Combine(AppContext.BaseDirectory, "scene.ppm"));
// One call finds every subject in the still image, and each entry of Details carries its box,
// type, confidence and the optional detail blocks read below.
var result = engine.Detect(image);
Console.WriteLine($"scene.ppm ({image.Width}x{image.Height}): {result.Details.Count} subjects");
foreach (var d in result.Details)
{
	var r = d.Rectangle;
	Console.WriteLine($"- {d.SubjectType} at ({r.X},{r.Y}) {r.Width}x{r.Height}, confidence {d.DetectionConfidence}, colour {d.ObjectColor.Color}, type {d.ObjectType.Type}");
	if (d.Face != null) Console.WriteLine($"  face image {d.Face.Image.Width}x{d.Face.Image.Height}");
	// A subject without plate details gives null here, so the empty sequence skips the loop
	// instead of throwing.
	foreach (var p in d.LicensePlateDetails?.Current ?? Enumerable.Empty<NLicensePlate>())
		Console.WriteLine($"  plate {p.Value} ('{p.FormattedValue}', {p.Origin}), OCR confidence {p.OcrConfidence}");
	// Vehicle, clothing and age group details exist only for some subjects, and each pattern match
	// fails on null, so a block is printed only when its object is present.
	if (d.VehicleDetails is NVehicleDetails v)
	{
		foreach (var m in v.Models)
			Console.WriteLine($"  {string.Join(", ", m.MakeModels.Select(p => p.Key + " " + p.Value))} ({m.Confidence}), facing {v.Orientation}");
		Console.WriteLine($"  tags: {string.Join(", ", v.Tags.Select(t => t.Name))}");
	}
	if (d.ClothingDetails is NClothingDetails c)
		Console.WriteLine($"  {c.Gender}; {string.Join(", ", c.Values.Select(p => p.Name))}");
	if (d.AgeGroupDetails is NAgeGroupDetails a)
		Console.WriteLine($"  age group {a.Group} ({a.GroupConfidence})");
}

// Surveillance over the sample video street.ppm (six frames in which two people appear, move, leave, merge
// and split): print each event, enrol the first face seen, then run again and print its matches.
var surveillance = new NSurveillance();
surveillance.Sources.Add(new NSurveillanceSource(NSurveillanceModalityType.Faces | NSurveillanceModalityType.VehiclesAndHumans,
	new NMediaReader(Path.Combine(AppContext.BaseDirectory, "street.ppm"))));
// The first run's handler fills this, and it is enrolled before the second run.
NLTemplate firstFace = null;
EventHandler<NSurveillanceEventArgs> print = (sender, e) =>
{
	foreach (var d in e.EventDetailsArray)
	{
		var r = d.Rectangle;
		// Frame capture and face detection events get their own line shapes, and every other event
		// type shows its trace index, subject type and box.
		string line = e.EventType == NSurveillanceEventType.ImageCaptured ? $"frame {d.FrameIndex} at {d.VideoTimeStamp.TotalMilliseconds} ms"
			: e.EventType == NSurveillanceEventType.FacesDetected ? $"  {d.GetDetectedFaces().Length} face(s) detected"
			: $"  {e.EventType} #{d.TraceIndex} {d.SubjectType} at ({r.X},{r.Y}) {r.Width}x{r.Height}";
		// These suffixes are added for every event type, frame capture lines included.
		if (d.ObjectDirection.Direction != NSurveillanceObjectDirection.None) line += $", moving {d.ObjectDirection.Direction}";
		if (d.MergedSubject != null) line += $", took in #{d.MergedSubject.TraceIndex}";
		if (d.SplitFromSubject != null) line += $", split from #{d.SplitFromSubject.TraceIndex}";
		Console.WriteLine(line);
		// The ??= operator keeps the first non-null template seen, and events that carry no
		// template leave it unchanged.
		firstFace ??= d.Template;
	}
};
EventHandler<NSurveillanceEventArgs> match = (sender, e) =>
{
	// Only events whose subject already has matches against the watch list are printed.
	foreach (var d in e.EventDetailsArray.Where(d => d.CurrentMatches.Count > 0))
		Console.WriteLine($"frame {d.FrameIndex}: face #{d.TraceIndex} matches {string.Join(", ", d.CurrentMatches.Select(m => $"{m.Id} ({m.Score})"))}");
};

// Starts surveillance and blocks until it stops, with the given handler attached for that run
// only.
void RunOnce(EventHandler<NSurveillanceEventArgs> handler)
{
	var done = new ManualResetEventSlim();
	// This signals only on the change to not running, so the wait ends when surveillance stops
	// rather than when it starts.
	EventHandler<EventArgs> changed = (sender, e) => { if (!surveillance.IsRunning) done.Set(); };
	// Both handlers are attached before Start so that no event of the run is missed.
	surveillance.Any += handler;
	surveillance.IsRunningChanged += changed;
	surveillance.Start();
	done.Wait();
	// Detaching keeps the print handler from firing during the second run and stops handlers from
	// piling up on later runs.
	surveillance.Any -= handler;
	surveillance.IsRunningChanged -= changed;
}

Console.WriteLine("street.ppm:");
RunOnce(print);
// This needs the first run to have produced a face template; with none, firstFace is still null
// and the Save call throws.
surveillance.AddTemplate("first face", firstFace.Save());
Console.WriteLine($"Watch list: {string.Join(", ", surveillance.GetTemplateIds())}; second run:");
// The same source runs again, now with the saved template in the watch list, so the match handler
// has something to report.
RunOnce(match);
