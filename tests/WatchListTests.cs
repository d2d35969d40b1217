/*
 * Tests the watch list of NSurveillance. Templates are saved from faces found in synthetic
 * two-frame videos and enrolled. Later runs are then checked for match ids, scores, threshold
 * filtering, the result-count cap and template removal. The Faces helper swaps the sources on the
 * surveillance object it is given and runs it, so one instance can both enrol and match.
 */
using System.Linq;
using Neurotec.Surveillance;
using Xunit;
using static Neurotec.Surveillance.NSurveillanceEventType;

public class WatchListTests
{
	/// <summary>
	/// Packed 0xRRGGBB colours, used as the face fill in Faces.
	/// </summary>
	const int Alice = 0xE0B090, Bob = 0x303030;

	// The face's details in each frame of a two-frame video of one face of that colour.
	static NSurveillanceEventDetails[] Faces(NSurveillance s, int rgb)
	{
		// Clearing first stops earlier videos from being run again when the same object is reused.
		s.Sources.Clear();
		s.Sources.Add(Surveil.Video(Ppm.Frame(32, 32, ("f face 8 8 12 12", rgb)), Ppm.Frame(32, 32, ("f face 9 8 12 12", rgb))));
		var events = Surveil.Run(s);
		// Appeared comes first, so index 0 is the first frame and index 1 the tracked second
		// frame.
		return events.Of(SubjectAppeared).Concat(events.Of(SubjectTrack)).ToArray();
	}

	static byte[] Template(int rgb) => Faces(new NSurveillance(), rgb)[0].Template.Save().ToArray();

	[Fact]
	public void EnrolsAFaceFromOneRunAndMatchesItInTheNext()
	{
		var s = new NSurveillance();
		s.AddTemplate("alice", Faces(s, Alice)[0].Template.Save().ToArray());
		Assert.Equal(new[] { "alice" }, s.GetTemplateIds());
		var seen = Faces(s, Alice);
		Assert.All(seen, d => Assert.Equal(("alice", 100), (d.CurrentMatches.Single().Id, d.CurrentMatches.Single().Score)));
		Assert.Equal("alice", seen[1].BestMatches.Single().Id);
		Assert.Equal(new[] { "alice", "alice" }, seen[1].TrackingDetailsHistory.Select(t => t.MatchResults.Single().Id));
	}

	[Fact]
	public void AnotherFaceScoresBelowTheThreshold()
	{
		var s = new NSurveillance();
		s.AddTemplate("alice", Template(Alice));
		Assert.All(Faces(s, Bob), d => Assert.Empty(d.CurrentMatches));
		// At zero, the sub-threshold score is reported, so its range can be checked.
		s.MatchingThreshold = 0;
		Assert.InRange(Faces(s, Bob)[0].CurrentMatches.Single().Score, 0, 79);
	}

	[Fact]
	public void MaximalResultCountCutsTheList()
	{
		var s = new NSurveillance { MatchingMaximalResultCount = 2, MatchingWithDetails = true };
		byte[] alice = Template(Alice);
		// With the cap at 2, these three identical enrolments yield only a1 and a2.
		foreach (string id in new[] { "a1", "a2", "a3" }) s.AddTemplate(id, alice);
		var matches = Faces(s, Alice)[0].CurrentMatches.ToArray();
		Assert.Equal(new[] { "a1", "a2" }, matches.Select(m => m.Id));
		Assert.Equal(100, matches[0].MatchingDetails.Score);
	}

	[Fact]
	public void NothingListedAfterRemoveAllTemplates()
	{
		var s = new NSurveillance();
		s.AddTemplate("alice", new byte[64]);
		s.AddTemplate("bob", new byte[64]);
		s.RemoveTemplate("alice");
		Assert.Equal(new[] { "bob" }, s.GetTemplateIds());
		s.RemoveAllTemplates();
		Assert.Empty(s.GetTemplateIds());
	}
}
