using System;
using System.IO;
using System.Linq;
using System.Text;

// Writes the P6 PPM scenes and videos the tests use: each subject is a `# subject LINE` header line,
// and its rectangle (fields 3-6 of LINE) is filled with its colour (0xRRGGBB) on a black frame.
static class Ppm
{
	public static byte[] Frame(int width, int height, params (string Line, int Rgb)[] subjects)
	{
		var head = new StringBuilder("P6\n");
		var px = new byte[width * height * 3];
		foreach (var (line, rgb) in subjects)
		{
			head.Append($"# subject {line}\n");
			var f = line.Split(' ');
			if (f.Length < 6 || !int.TryParse(f[2], out int x0) || !int.TryParse(f[3], out int y0) || !int.TryParse(f[4], out int w) || !int.TryParse(f[5], out int h)) continue;
			for (int y = Math.Max(0, y0); y < Math.Min(height, y0 + h); y++)
				for (int x = Math.Max(0, x0); x < Math.Min(width, x0 + w); x++)
					for (int k = 0; k < 3; k++) px[(y * width + x) * 3 + k] = (byte)(rgb >> (16 - 8 * k));
		}
		head.Append($"{width} {height}\n255\n");
		return Encoding.ASCII.GetBytes(head.ToString()).Concat(px).ToArray();
	}

	// Writes the frames one after another to a new temporary file and returns its path.
	public static string Write(params byte[][] frames)
	{
		string path = Path.Combine(Path.GetTempPath(), $"scene-{Guid.NewGuid():N}.ppm");
		File.WriteAllBytes(path, frames.SelectMany(f => f).ToArray());
		return path;
	}
}
