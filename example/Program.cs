// Detects the subjects of the sample scene (scene.ppm: its `# subject` header lines say what it holds)
// and prints each with its details.
using Neurotec.Images;
using Neurotec.Surveillance;

var engine = new NSurveillanceEngine();
engine.Initialize((sender, e) => Console.WriteLine($"Initializing: {e.Value}/{e.Maximum}"));
var image = NImage.FromFile(Path.Combine(AppContext.BaseDirectory, "scene.ppm"));
var result = engine.Detect(image);
Console.WriteLine($"scene.ppm ({image.Width}x{image.Height}): {result.Details.Count} subjects");
foreach (var d in result.Details)
{
	var r = d.Rectangle;
	Console.WriteLine($"- {d.SubjectType} at ({r.X},{r.Y}) {r.Width}x{r.Height}, confidence {d.DetectionConfidence}, colour {d.ObjectColor.Color}, type {d.ObjectType.Type}");
	if (d.Face != null) Console.WriteLine($"  face image {d.Face.Image.Width}x{d.Face.Image.Height}");
	foreach (var p in d.LicensePlateDetails?.Current ?? Enumerable.Empty<NLicensePlate>())
		Console.WriteLine($"  plate {p.Value} ('{p.FormattedValue}', {p.Origin}), OCR confidence {p.OcrConfidence}");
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
