/*
 * Checks StringTable and Util with xUnit facts, each run in a fresh temporary working folder set
 * by the constructor, so config.dat and language.xml written by one test never reach another.
 * Start builds a separate table the way a first use of Instance would, so a test can see what a
 * later start reads back. Saved reads the culture entry kept in config.dat. Tests that use
 * Instance share one object across tests.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Language;
using Xunit;

namespace Tests
{
	/// <summary>
	/// StringTable reads config.dat and language.xml from the working folder, so each test
	/// starts in a fresh, empty one.
	/// </summary>
	public class LanguageTests
	{
		/// <summary>
		/// A one-culture document holding only id 1, used to show that a language.xml in the folder
		/// replaces the built-in strings.
		/// </summary>
		const string OwnStrings = "<stringtables><stringtable culture=\"en\" description=\"English\"><string id=\"1\" value=\"Own\"/></stringtable></stringtables>";

		public LanguageTests()
		{
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			Environment.CurrentDirectory = folder;
		}

		/// <summary>
		/// A start as the first use of StringTable.Instance makes it, in the working folder.
		/// </summary>
		static StringTable Start()
		{
			// Passing true lets Activator reach a non-public constructor; every call gives a new
			// table that reads the folder's files again.
			return (StringTable)Activator.CreateInstance(typeof(StringTable), true);
		}

		static object Saved()
		{
			return new AMS.Profile.Xml("config.dat").GetValue("language", "culture", null);
		}

		[Fact]
		public void StartTakesSavedElseSystemElseEnglishAndSavesIt()
		{
			CultureInfo original = Thread.CurrentThread.CurrentCulture;
			try
			{
				// The invariant culture offers no system language to match, so the start falls
				// back to en and writes it to config.dat.
				Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
				Assert.Equal("en", Start().SelectedCulture.Text);
				Assert.Equal("en", Saved());

				// With config.dat gone, the zh-TW system culture selects cht.
				File.Delete("config.dat");
				Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-TW");
				Assert.Equal("cht", Start().SelectedCulture.Text);

				// config.dat now holds cht, so the saved choice wins over the system culture.
				Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
				Assert.Equal("cht", Start().SelectedCulture.Text);
			}
			finally
			{
				// Restored so that later tests on this thread see the culture they started with.
				Thread.CurrentThread.CurrentCulture = original;
			}
		}

		[Fact]
		public void DisplayTextLooksUpIdsOnly()
		{
			StringTable table = Start();
			table.SelectedCulture = table.GetCulture("en");
			table.Load();

			// A leading # marks an id: #1 gives the built-in en string, an unknown id gives empty
			// text, text without # comes back unchanged, and null throws.
			Assert.Equal("OK", table.GetDisplayText("#1"));
			Assert.Equal("", table.GetDisplayText("#99"));
			Assert.Equal("plain", table.GetDisplayText("plain"));
			Assert.Throws<NullReferenceException>(() => table.GetDisplayText(null));
		}

		[Fact]
		public void CulturesAreThoseOfTheDocument()
		{
			Culture[] cultures = Start().GetCultures();

			// Order follows the document: en, chs, cht.
			Assert.Equal(new[] { "en", "chs", "cht" }, Array.ConvertAll(cultures, c => c.Text));
			Assert.Equal("中文(繁體)", cultures[2].Description);
		}

		[Fact]
		public void GetCultureFindsListedThenBuiltInElseNull()
		{
			StringTable table = Start();
			// Lookup ignores case and returns the same object that GetCultures listed.
			Assert.Same(table.GetCultures()[1], table.GetCulture("CHS"));

			File.WriteAllText("language.xml", OwnStrings);
			table = Start();
			// cht is absent from OwnStrings yet still found, so lookup falls back to the built-in
			// cultures; an unknown name gives null.
			Assert.Equal("中文(繁體)", table.GetCulture("cht").Description);
			Assert.Null(table.GetCulture("xx"));
		}

		[Fact]
		public void SwitchReloadsRaisesEventAndIsKeptForNextStart()
		{
			StringTable table = StringTable.Instance;
			int loaded = 0;
			EventHandler handler = delegate { loaded++; };
			table.CultureLoaded += handler;
			try
			{
				table.SelectedCulture = table.GetCulture("chs");
				table.Load();
				// Load raises CultureLoaded once, and a fresh start reads chs back from
				// config.dat.
				Assert.Equal(1, loaded);
				Assert.Equal("确定", table.GetDisplayText("#1"));
				Assert.Equal("chs", Start().SelectedCulture.Text);

				// A culture missing from the table makes Load fall back to en and save that.
				table.SelectedCulture = new Culture("xx", "Unknown");
				table.Load();
				Assert.Equal("en", table.SelectedCulture.Text);
				Assert.Equal("en", Saved());
			}
			finally
			{
				// Instance outlives this test, so the handler is removed.
				table.CultureLoaded -= handler;
			}
		}

		[Fact]
		public void OwnLanguageXmlReplacesEmbeddedUnlessMalformed()
		{
			File.WriteAllText("language.xml", OwnStrings);
			StringTable table = Start();
			Assert.Equal("Own", table.GetDisplayText("#1"));

			// A malformed language.xml makes Load return to the built-in strings instead of
			// throwing.
			File.WriteAllText("language.xml", "<stringtables>");
			table.Load();
			Assert.Equal("OK", table.GetDisplayText("#1"));
		}

		[Fact]
		public void StartCopesWithCultureCaseDuplicateIdsAndComments()
		{
			// A saved culture in upper case still selects cht.
			new AMS.Profile.Xml("config.dat").SetValue("language", "culture", "CHT");
			Assert.Equal("確定", Start().GetDisplayText("#1"));

			// The comment node is skipped, and a repeated id keeps the later value.
			File.WriteAllText("language.xml", "<stringtables><!-- own --><stringtable culture=\"en\" description=\"English\"><string id=\"1\" value=\"Old\"/><string id=\"1\" value=\"New\"/></stringtable></stringtables>");
			StringTable table = Start();
			Assert.Equal("New", table.GetDisplayText("#1"));
			Assert.Equal("中文(繁體)", table.GetCulture("cht").Description);
		}

		[Fact]
		public void ScriptsConvertBothWays()
		{
			Assert.Equal("簡體中文", Util.ToCHT("简体中文"));
			Assert.Equal("简体中文", Util.ToCHS("簡體中文"));
		}

		[Fact]
		public void GetTextConvertsOnlyUnderCht()
		{
			StringTable table = StringTable.Instance;
			table.SelectedCulture = table.GetCulture("cht");
			// GetText follows Instance's selected culture: under cht it converts to traditional
			// script, and under chs it leaves the text unchanged.
			Assert.Equal("簡體中文", Util.GetText("简体中文"));

			table.SelectedCulture = table.GetCulture("chs");
			Assert.Equal("简体中文", Util.GetText("简体中文"));
		}
	}
}
