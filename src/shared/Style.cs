/*
 * Shared UI styling: button alpha for disabled and enabled states, plus named colour swatches held
 * as hex strings.
 */
namespace galbevan.mobile3.shared
{
	public static class Style
	{
		public const float ButtonDisabledAlpha = 0.5f;
		public const float ButtonEnabledAlpha = 1f;

		static HexColor LightGreen = new HexColor { _500 = "#8BC34A" };
		static HexColor Red = new HexColor { _500 = "#F44336", _a700 = "#D50000" };
		static HexColor Cyan = new HexColor { _500 = "#00BCD4" };

		public static class Color
		{
			/// <summary>
			/// Cyan sets only _500, so its _a700 keeps the HexColor default.
			/// </summary>
			public static HexColor Primary = Cyan;
			public static HexColor Secondary = LightGreen;
			public static HexColor Danger = Red;
		}

		public class HexColor
		{
			/// <summary>
			/// Defaults that apply to any shade an initializer leaves unset.
			/// </summary>
			public string _500 = "#3F51B5";
			public string _a700 = "#304FFE";

			public HexColor() {
			}
		}
	}
}
