/*
 * Checks one still image against the detection engine. The scene is drawn by Ppm from subject
 * lines whose key=value fields (confidence, make, plate, ocr and so on) give the values the tests
 * expect back. The small helpers build an engine, apply settings before Initialize, detect and
 * pick one detail by object type or subject type. Each setting test moves one threshold just past
 * a value in the scene, so exactly one subject or detail disappears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Neurotec.Biometrics;
using Neurotec.Images;
using Neurotec.Surveillance;
using Xunit;

public class DetectionTests
{
	// A person (blue, with a face), a red car with make, model and tags, and its plate.
	static readonly NImage Scene = NImage.FromFile(Ppm.Write(Ppm.Frame(40, 30,
		("p1 person 2 2 10 24 confidence=85 torso=jacket legs=jeans gender=male age=teenager", 0x0000FF),
		("f1 face 4 3 6 6 confidence=80", 0xE0B090),
		("c1 car 14 10 24 14 confidence=95 make=Ford model=Focus tags=taxi,roof rack angle=91", 0xFF0000),
		("pl1 plate 20 20 10 3 plate=AB-1O3 ocr=70 origin=LT", 0xFFFFFF))));

	/// <summary>
	/// Settings are applied before Initialize, since Detect needs an initialized engine (see
	/// DetectBeforeInitializeFails).
	/// </summary>
	static NSurveillanceEngine Engine(Action<NSurveillanceEngine> set = null)
	{
		var engine = new NSurveillanceEngine();
		set?.Invoke(engine);
		engine.Initialize();
		return engine;
	}

	static NSurveillanceDetectionDetails[] Detect(Action<NSurveillanceEngine> set = null) => Engine(set).Detect(Scene).Details.ToArray();
	static NSurveillanceDetectionDetails Of(NSurveillanceDetectionDetails[] all, NSurveillanceObjectType type) => all.Single(d => d.ObjectType.Type == type);
	/// <summary>
	/// SingleOrDefault gives null when a setting removed the plate, which the setting tests check
	/// with Assert.Null.
	/// </summary>
	static NSurveillanceDetectionDetails Plate(NSurveillanceDetectionDetails[] all) => all.SingleOrDefault(d => d.SubjectType == NSurveillanceModalityType.LicensePlateRecognition);
	/// <summary>
	/// The summary is a string of subject type, rectangle and colour for each detail, so two
	/// results can be compared by value.
	/// </summary>
	static string Summary(NSurveillanceDetectionResult r) => string.Join(";", r.Details.Select(d => $"{d.SubjectType} {d.Rectangle} {d.ObjectColor.Color}"));

	[Fact]
	public void DetectsTheSubjectsOfAScene()
	{
		var steps = new List<string>();
		var engine = new NSurveillanceEngine();
		// The progress callback reports three steps as value/maximum.
		engine.Initialize((s, e) => steps.Add($"{e.Value}/{e.Maximum}"));
		Assert.Equal(new[] { "1/3", "2/3", "3/3" }, steps);
		var result = engine.Detect(Scene);
		Assert.Equal(40, result.Image.Width);
		var all = result.Details.ToArray();
		// Four details: the person, the face, the car and the plate.
		Assert.Equal(4, all.Length);

		var person = Of(all, NSurveillanceObjectType.Person);
		Assert.Equal(new Rectangle(2, 2, 10, 24), person.Rectangle);
		Assert.Equal(NSurveillanceObjectColor.Blue, person.ObjectColor.Color); // mostly blue, with the face's pixels
		Assert.Equal(85, person.ObjectType.PersonConfidence);
		Assert.Equal(NGender.Male, person.ClothingDetails.Gender);
		Assert.Equal("jacket", person.ClothingDetails.Torso.Name);
		Assert.Equal(new[] { "jacket", "jeans" }, person.ClothingDetails.Values.Select(v => v.Name));
		Assert.Equal(NAgeGroup.Teenager, person.AgeGroupDetails.Group);

		var face = all.Single(d => d.SubjectType == NSurveillanceModalityType.Faces);
		Assert.Equal(new Rectangle(4, 3, 6, 6), face.FaceRectangle);
		Assert.Equal(6, face.Face.Image.Width);

		var car = Of(all, NSurveillanceObjectType.Car);
		Assert.Equal(NSurveillanceObjectColor.Red, car.ObjectColor.Color);
		Assert.Equal(new Rectangle(14, 10, 24, 14), car.Rectangle);
		var model = car.VehicleDetails.Models.Single();
		Assert.Equal(new KeyValuePair<string, string>("Ford", "Focus"), model.MakeModels.Single());
		// The car's line carries angle=91, which is expected to give a rear orientation.
		Assert.Equal(NVehicleOrientation.Rear, car.VehicleDetails.Orientation);
		Assert.Equal(new[] { "taxi", "roof rack" }, car.VehicleDetails.Tags.Select(t => t.Name));

		var plate = Plate(all).LicensePlateDetails.Current.Single();
		// Value drops the hyphen of the scene's "AB-1O3"; FormattedValue keeps it.
		Assert.Equal(("AB1O3", "AB-1O3", "LT", 70f), (plate.Value, plate.FormattedValue, plate.Origin, plate.OcrConfidence));
		Assert.Equal(new Rectangle(20, 20, 10, 3), plate.Rectangle);
	}

	[Fact]
	public void EachSettingThatActs()
	{
		Assert.Single(Detect(e => e.ModalityType = NSurveillanceModalityType.Faces));
		// The face's confidence is 80, so a threshold of 81 drops it.
		Assert.DoesNotContain(Detect(e => e.FacesConfidenceThreshold = 81), d => d.SubjectType == NSurveillanceModalityType.Faces);
		// The person's confidence is 85, so a threshold of 86 drops it.
		Assert.DoesNotContain(Detect(e => e.VehicleHumanDetectorThreshold = 86), d => d.ObjectType.Type == NSurveillanceObjectType.Person);
		// "AB1O3" has five characters, one fewer than the minimum of six.
		Assert.Null(Plate(Detect(e => e.LicensePlateMinimalCharacterCount = 6)));
		// The plate's OCR confidence is 70, so a threshold of 71 drops it.
		Assert.Null(Plate(Detect(e => e.LicensePlateOcrThreshold = 71)));
		// With the letter O read as zero, "AB1O3" becomes "AB103".
		Assert.Equal("AB103", Plate(Detect(e => e.LicensePlateInterpretOAsZero = true)).LicensePlateDetails.Current[0].Value);
		// Turning off a detail kind keeps the subject and only leaves that detail null.
		Assert.Null(Of(Detect(e => e.DetectClothingDetails = false), NSurveillanceObjectType.Person).ClothingDetails);
		Assert.Null(Of(Detect(e => e.DetectVehicleDetails = false), NSurveillanceObjectType.Car).VehicleDetails);
		Assert.Null(Of(Detect(e => e.EstimateAgeGroup = false), NSurveillanceObjectType.Person).AgeGroupDetails);
	}

	[Fact]
	public void HandMadeDetailsGiveBackWhatTheyAreGiven()
	{
		var all = Detect();
		var face = all.Single(d => d.SubjectType == NSurveillanceModalityType.Faces).Face;
		var vehicle = Of(all, NSurveillanceObjectType.Car).VehicleDetails;
		var plate = Plate(all).LicensePlateDetails;
		var details = new NSurveillanceDetectionDetails { Face = face, VehicleDetails = vehicle, LicensePlateDetails = plate };
		Assert.Equal((face, vehicle, plate), (details.Face, details.VehicleDetails, details.LicensePlateDetails));
		// Clearing one detail leaves the other two as they were.
		details.VehicleDetails = null;
		Assert.Equal((face, null, plate), (details.Face, details.VehicleDetails, details.LicensePlateDetails));
	}

	[Fact]
	public void DetectBeforeInitializeFails()
	{
		var e = Assert.ThrowsAny<Exception>(() => new NSurveillanceEngine().Detect(Scene));
		Assert.Contains("Initialize", e.Message);
	}

	[Fact]
	public void ParametersOverrideForOneCallAndUnknownNamesFail()
	{
		var engine = Engine();
		// The face threshold drops the face (four details become three); turning off clothing
		// removes no detail.
		Assert.Equal(3, engine.DetectWithParameters(Scene, "Faces.ConfidenceThreshold=81;ObjectTracker.DetectClothingDetails=false").Details.Count);
		// A plain Detect afterwards gives all four again, so the parameter string applies to that
		// one call only.
		Assert.Equal(4, engine.Detect(Scene).Details.Count);
		var e = Assert.ThrowsAny<Exception>(() => engine.DetectWithParameters(Scene, "Faces.NoSuchSetting=1"));
		// The error message names the setting that is not known.
		Assert.Contains("Faces.NoSuchSetting", e.Message);
	}

	[Fact]
	public void ModalityOverride()
	{
		// An empty parameter string with a modality override keeps only the plate.
		var result = Engine().DetectWithParameters(Scene, "", NSurveillanceModalityType.LicensePlateRecognition);
		Assert.Equal(NSurveillanceModalityType.LicensePlateRecognition, result.ModalityType);
		Assert.Equal(NSurveillanceModalityType.LicensePlateRecognition, Assert.Single(result.Details).SubjectType);
	}

	[Fact]
	public void AsyncGivesWhatDetectGives()
	{
		var engine = Engine();
		Assert.Equal(Summary(engine.Detect(Scene)), Summary(engine.DetectAsync(Scene).Result));
		Assert.Equal(Summary(engine.DetectWithParameters(Scene, "Faces.ConfidenceThreshold=81")),
			Summary(engine.DetectWithParametersAsync(Scene, "Faces.ConfidenceThreshold=81").Result));
	}

	[Fact]
	public void KnownModelsOfAMake()
	{
		var ford = NVehicleDetails.GetKnownModels("Ford");
		Assert.Contains("Focus", ford);
		Assert.DoesNotContain("Corolla", ford);
		Assert.Contains("Corolla", NVehicleDetails.GetKnownModels());
		// Every model of a make is also in the list of all known models.
		Assert.Subset(NVehicleDetails.GetKnownModels().ToHashSet(), ford.ToHashSet());
	}
}
