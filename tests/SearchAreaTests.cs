using System;
using System.Drawing;
using Neurotec.Surveillance;
using Xunit;

public class SearchAreaTests
{
	[Fact]
	public void RectangleAreaKeepsItsRectangleAndType()
	{
		var area = new NRectangleSearchArea { Rectangle = new RectangleF(1, 2, 30, 40), Type = NSearchAreaType.Exclude };
		Assert.Equal(new RectangleF(1, 2, 30, 40), area.Rectangle);
		Assert.Equal(NSearchAreaType.Exclude, area.Type);
	}

	[Fact]
	public void PolygonAreaAddsReadsRemovesAndClearsPoints()
	{
		var area = new NPolygonSearchArea();
		Assert.Equal(0, area.Points.Add(new PointF(0, 0)));
		Assert.Equal(1, area.Points.Add(new PointF(10, 0)));
		area.Points.Add(new PointF(10, 10));
		Assert.Equal(new PointF(10, 0), area.Points[1]);
		area.Points.RemoveAt(0);
		Assert.Equal(new[] { new PointF(10, 0), new PointF(10, 10) }, area.Points.ToArray());
		area.Points.Clear();
		Assert.Empty(area.Points);
		Assert.Throws<ArgumentOutOfRangeException>(() => area.Points.RemoveAt(0));
	}

	[Fact]
	public void TypeOtherThanIncludeOrExcludeFails()
	{
		var area = new NPolygonSearchArea();
		var e = Assert.Throws<ArgumentException>(() => area.Type = (NSearchAreaType)3);
		Assert.Equal("Search area type 3 is neither Include nor Exclude", e.Message);
		Assert.Equal(NSearchAreaType.Include, area.Type);
	}

	[Fact]
	public void MatchResultGivesBackItsIdAndScore()
	{
		var result = new NsedMatchResult("alice", 87);
		Assert.Equal("alice", result.Id);
		Assert.Equal(87, result.Score);
		Assert.Null(result.MatchingDetails);
	}
}
