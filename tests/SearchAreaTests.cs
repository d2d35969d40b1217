/*
 * Checks the point list of polygon search areas and the rebuilding of search-area wrappers from
 * native handles. A source's areas are read back after a forced collection, so they must come back
 * as the right managed class with their points. It also checks a match result built by hand.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using Neurotec.Surveillance;
using Xunit;

public class SearchAreaTests
{
	[Fact]
	public void PolygonAreaAddsReadsRemovesAndClearsPoints()
	{
		var area = new NPolygonSearchArea();
		// Add returns the index of the new point.
		Assert.Equal(0, area.Points.Add(new PointF(0, 0)));
		Assert.Equal(1, area.Points.Add(new PointF(10, 0)));
		area.Points.Add(new PointF(10, 10));
		Assert.Equal(new PointF(10, 0), area.Points[1]);
		area.Points.RemoveAt(0);
		Assert.Equal(new[] { new PointF(10, 0), new PointF(10, 10) }, area.Points.ToArray());
		area.Points.Clear();
		Assert.Empty(area.Points);
		// Removing from an empty list is out of range.
		Assert.Throws<ArgumentOutOfRangeException>(() => area.Points.RemoveAt(0));
	}

	/// <summary>
	/// Kept out of the caller so that its locals are gone when the caller forces a collection, and
	/// the wrappers it made can be collected.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	static NSurveillanceSource SourceWithAreas()
	{
		var source = new NSurveillanceSource();
		var polygon = new NPolygonSearchArea();
		polygon.Points.Add(new PointF(1, 2));
		source.SearchArea.Add(polygon);
		source.SearchArea.Add(new NRectangleSearchArea());
		return source;
	}

	[Fact]
	public void AreasReadBackFromASourceKeepTheirClassAndPoints()
	{
		var source = SourceWithAreas();
		GC.Collect(); // the wrappers made by the constructors are gone: the areas come back from their handles
		GC.WaitForPendingFinalizers();
		var areas = source.SearchArea.ToArray();
		Assert.Equal(new PointF(1, 2), Assert.IsType<NPolygonSearchArea>(areas[0]).Points.Single());
		Assert.IsType<NRectangleSearchArea>(areas[1]);
	}

	[Fact]
	public void MatchResultGivesBackItsIdAndScore()
	{
		var result = new NsedMatchResult("alice", 87);
		Assert.Equal("alice", result.Id);
		Assert.Equal(87, result.Score);
		// A result built only from an id and a score has no matching details.
		Assert.Null(result.MatchingDetails);
	}
}
