// Plain stand-in for the Nevron graphics types the viewer's charts set: lengths, points and fill styles.
// They only keep their values; nothing is drawn.
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Nevron.GraphicsCore
{
	/// <summary>
	/// Lengths, points and fill styles that only keep what their constructors and setters receive.
	/// NLength stores its unit as the enum's name text, and a length built from a bare float counts
	/// in points.
	/// </summary>
	public enum NRelativeUnit { ParentPercentage }

	public enum NGraphicsUnit { Pixel, Point }

	public enum GradientStyle { Horizontal, Vertical }

	public enum GradientVariant { Variant1, Variant2 }

	public enum ShadowType { None, SinglePass }

	public struct NLength
	{
		public NLength(float value) : this(value, NGraphicsUnit.Point) { }
		public NLength(float value, NGraphicsUnit unit) { Value = value; Unit = unit.ToString(); }
		public NLength(float value, NRelativeUnit unit) { Value = value; Unit = unit.ToString(); }
		public float Value { get; private set; }
		public string Unit { get; private set; }
	}

	public struct NPointL
	{
		public NPointL(float x, float y) : this(new NLength(x), new NLength(y)) { }
		public NPointL(NLength x, NLength y) { X = x; Y = y; }
		public NLength X { get; private set; }
		public NLength Y { get; private set; }
	}

	public abstract class NFillStyle
	{
		public int TransparencyPercent { get; private set; }
		public void SetTransparencyPercent(int percent) { TransparencyPercent = percent; }
	}

	public class NColorFillStyle : NFillStyle
	{
		public NColorFillStyle(Color color) { Color = color; }
		public Color Color { get; private set; }
	}

	public class NGradientFillStyle : NFillStyle
	{
		public NGradientFillStyle(GradientStyle style, GradientVariant variant, Color begin, Color end)
		{
			Style = style; Variant = variant; BeginColor = begin; EndColor = end;
		}
		public GradientStyle Style { get; private set; }
		public GradientVariant Variant { get; private set; }
		public Color BeginColor { get; private set; }
		public Color EndColor { get; private set; }
	}

	public class NHatchFillStyle : NFillStyle
	{
		public NHatchFillStyle(HatchStyle style, Color foreground, Color background)
		{
			Style = style; ForegroundColor = foreground; BackgroundColor = background;
		}
		public HatchStyle Style { get; private set; }
		public Color ForegroundColor { get; private set; }
		public Color BackgroundColor { get; private set; }
	}

	public class NStrokeStyle
	{
		public Color Color { get; set; }
		public NLength Width { get; set; }
	}

	public class NShadowStyle
	{
		public ShadowType Type { get; set; }
		public NPointL Offset { get; set; }
		public NLength FadeLength { get; set; }
		public Color Color { get; set; }
	}
}

namespace Nevron.Utility
{
	public class NLicense
	{
		public NLicense(string key) { Key = key; }
		public string Key { get; private set; }
	}

	/// <summary>Keeps the licence it is given; the stand-in draws the same with or without one.</summary>
	public class NLicenseManager
	{
		public static readonly NLicenseManager Instance = new NLicenseManager();
		public NLicense License { get; private set; }
		public bool LockLicense { get; set; }
		public void SetLicense(NLicense license) { License = license; }
	}
}
