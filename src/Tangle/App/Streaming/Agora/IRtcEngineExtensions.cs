/*
 * Extension helpers that build a one-key JSON object string, pass it to the Agora engine's
 * SetParameters and return the engine's result code.
 */
using System.Globalization;
using Agora.Rtc;

namespace Tangle.App.Streaming.Agora
{
	public static class IRtcEngineExtensions
	{

		/// <summary>
		/// Invariant culture keeps number formatting fixed, so 1.5 is always written as 1.5 and
		/// never 1,5.
		/// </summary>
		private static string FormatParameters(string format, params object[] args)
		{
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}

		public static int SetParameters(this IRtcEngine engine, string parameters)
		{
			return engine.SetParameters(parameters);
		}

		public static int SetParameter(this IRtcEngine engine, string parameter, int value)
		{
			// The doubled braces are literal, so SetParameter(e, "a.b", 3) produces {"a.b": 3}.
			var parameters = FormatParameters("{{\"{0}\": {1}}}", parameter, value);
			return engine.SetParameters(parameters);
		}

		public static int SetParameter(this IRtcEngine engine, string parameter, double value)
		{
			var parameters = FormatParameters("{{\"{0}\": {1}}}", parameter, value);
			return engine.SetParameters(parameters);
		}

		public static int SetParameter(this IRtcEngine engine, string parameter, bool value)
		{
			// do not use bool.TrueString and bool.FalseString here:
			// the string representation needs to be lowercase
			var paramValue = value ? "true" : "false";
			// This produces, for example, {"a.b": true}, using the lowercase JSON boolean literal.
			var parameters = FormatParameters("{{\"{0}\": {1}}}", parameter, paramValue);
			return engine.SetParameters(parameters);
		}
	}

}
