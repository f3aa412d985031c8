/*
 * Prints the table's system language, selected culture and listed cultures; then, if the first
 * argument names a known culture, selects and loads it. Each further argument is shown with its
 * display text and that text's GetText, ToCHS and ToCHT forms.
 */
using System;
using Language;

namespace Example
{
	/// <summary>
	/// Starts the string table in the current folder and shows what it offers:
	/// Example.exe [culture] [text ...]
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			StringTable table = StringTable.Instance;
			Console.WriteLine("SystemLanguage: " + table.SystemLanguage);
			Console.WriteLine("Selected: " + table.SelectedCulture.Text);
			foreach(Culture c in table.GetCultures())
			{
				if(c != null)
					Console.WriteLine("Culture: " + c.Text + " " + c.Description);
			}

			if(args.Length > 0)
			{
				// Subscribed before Load, so the reload that follows reports the culture it ended
				// on.
				table.CultureLoaded += delegate { Console.WriteLine("Loaded: " + table.SelectedCulture.Text); };
				Culture culture = table.GetCulture(args[0]);
				if(culture == null)
				{
					Console.WriteLine("Unknown culture: " + args[0]);
				}
				else
				{
					table.SelectedCulture = culture;
					table.Load();
				}
			}

			// Starts at 1 because args[0] is the culture name.
			for(int i = 1; i < args.Length; i++)
			{
				string text = table.GetDisplayText(args[i]);
				Console.WriteLine(args[i] + ": " + text + " | GetText: " + Util.GetText(text)
					+ " | ToCHS: " + Util.ToCHS(text) + " | ToCHT: " + Util.ToCHT(text));
			}
		}
	}
}
