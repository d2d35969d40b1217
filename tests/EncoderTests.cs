/*
 * Checks model optimization progress and the GPU JPEG encoder. Scenes are drawn by Ppm into
 * temporary files and loaded as NImage. Output sizes are read from the JPEG's SOF0 segment rather
 * than decoded.
 */
using System.Collections.Generic;
using Neurotec.Images;
using Neurotec.Surveillance;
using Neurotec.Surveillance.Encoding;
using Xunit;

public class EncoderTests
{
	// A scene of two coloured rectangles on black.
	private static NImage Image(int width, int height)
	{
		return NImage.FromFile(Ppm.Write(Ppm.Frame(width, height, ("a car 3 4 20 10", 0xC03020), ("b face 25 12 9 15", 0x40A0E0))));
	}

	// The size in the JPEG's SOF0 header: (width, height).
	private static (int, int) JpegSize(byte[] jpeg)
	{
		// A JPEG starts with the SOI marker FF D8.
		Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg[..2]);
		int i = 2;
		while (jpeg[i + 1] != 0xC0) i += 2 + (jpeg[i + 2] << 8 | jpeg[i + 3]);
		// SOF0 holds height at offsets 5-6 and width at offsets 7-8, so the two are swapped to
		// give (width, height).
		return (jpeg[i + 7] << 8 | jpeg[i + 8], jpeg[i + 5] << 8 | jpeg[i + 6]);
	}

	[Fact]
	public void OptimizingReportsOneStepPerModality()
	{
		var steps = new List<(object, int, int)>();
		NSurveillanceProgressCallback progress = (sender, e) => steps.Add((sender, e.Value, e.Maximum));
		NSurveillance.OptimizeModelsAsync(NSurveillanceModalityType.Faces | NSurveillanceModalityType.LicensePlateRecognition, false, NGpuIndex.All, progress).WaitForCompletion();
		// Two modalities give two steps; the static call reports a null sender.
		Assert.Equal(new (object, int, int)[] { (null, 1, 2), (null, 2, 2) }, steps);
		steps.Clear();
		using var surveillance = new NSurveillance();
		surveillance.OptimizeModelsAsync(NSurveillanceModalityType.Faces | NSurveillanceModalityType.VehiclesAndHumans | NSurveillanceModalityType.LicensePlateRecognition, progress).WaitForCompletion();
		// The instance call reports the surveillance itself as the sender, with one step for each
		// of its three modalities.
		Assert.Equal(new (object, int, int)[] { (surveillance, 1, 3), (surveillance, 2, 3), (surveillance, 3, 3) }, steps);
	}

	[Fact]
	public void EncodeGivesJpegOfTheImagesSize()
	{
		using var encoder = new NGpuJpegEncoder();
		Assert.Equal((40, 30), JpegSize(encoder.Encode(Image(40, 30)).ToArray()));
	}

	[Fact]
	public void ScaleAndEncodeGivesTheAskedSize()
	{
		using var encoder = new NGpuJpegEncoder(0);
		// The asked size 17 by 61 differs from the source's 40 by 30 in both directions and in
		// aspect.
		Assert.Equal((17, 61), JpegSize(encoder.ScaleAndEncode(Image(40, 30), 17, 61, NScaleMethod.NearestNeighbor).ToArray()));
	}

	[Fact]
	public void LowerCompressionQualityGivesFewerBytes()
	{
		using var encoder = new NGpuJpegEncoder();
		var image = Image(64, 64);
		encoder.CompressionQuality = 95;
		int high = encoder.Encode(image).ToArray().Length;
		encoder.CompressionQuality = 20;
		// The same 64 by 64 image encoded at quality 20 must be smaller than at quality 95.
		Assert.True(encoder.Encode(image).ToArray().Length < high);
	}
}
