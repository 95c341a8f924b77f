using System.Drawing;

/// <summary>
/// The two marks RequirementsForm shows beside each check. Placeholders: a plain green and a plain
/// red 16x16 image, made once and shared.
/// </summary>
internal static class ImageResources
{
	private static readonly Image green = CreateMark(Color.Green);
	private static readonly Image red = CreateMark(Color.Red);

	public static Image Green
	{
		get { return green; }
	}

	public static Image Red
	{
		get { return red; }
	}

	private static Image CreateMark(Color color)
	{
		Bitmap mark = new Bitmap(16, 16);
		using (Graphics graphics = Graphics.FromImage(mark))
		{
			graphics.Clear(color);
		}
		return mark;
	}
}
