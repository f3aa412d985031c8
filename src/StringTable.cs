/*
 * Loads localized display strings from an XML string table and remembers the chosen language
 * between runs. The single StringTable instance reads language.xml from the working directory, or
 * the embedded Strings resource when that file is missing or fails to parse. It keeps the chosen
 * culture in config.dat through the profile. Load rebuilds the id-to-text map for that culture and
 * then raises CultureLoaded so listeners can refresh captions, and GetDisplayText resolves "#id"
 * keys against that map. Util converts between simplified and traditional Chinese through
 * LCMapString on GBK bytes, and GetText applies this only when the selected culture is "cht".
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace Language
{
	/// <summary>
	/// StringTable 的摘要说明。
	/// 字符串表类.
	/// </summary>
	public class StringTable
	{
		private readonly string SECTION       = "language";
		private readonly string CULTURE       = "culture";
		private readonly string DESCRIPTION   = "description";

		private AMS.Profile.Profile profile   = new AMS.Profile.Xml("config.dat");
		
		/// <summary>
		/// Cache filled by GetCultures(); it stays null until a load builds the array, so a failed
		/// load is retried on the next call.
		/// </summary>
		Culture[] cultures;
		Culture culture = new Culture("chs", "中文 (简体)");
		Hashtable stringTable = new Hashtable();

		private StringTable()
		{
			// This local shadows the field, but the call also fills the field cache.
			Culture[] cultures = GetCultures();
			
			// "en" is the default when no culture matches the system language; if several match,
			// the loop keeps the last one.
			string culture = "en";
			string description = "English";
			for(int i=0 ; i<cultures.Length ; i++)
			{
				Culture c = cultures[i];
				if(c != null && c.Text.ToLower() == SystemLanguage.ToLower())
				{
					culture = c.Text;
					description = c.Description;
				}
			}
			// A culture saved in config.dat wins over the detected default.
			string sCulture = (string)profile.GetValue(SECTION, CULTURE, culture);
			string sDescription = (string)profile.GetValue(SECTION, DESCRIPTION, description);
			SelectedCulture = new Culture(sCulture, sDescription);
			
			// No handler can be attached yet, so this first Load raises no event.
			Load();
		}

		/// <summary>
		/// Synchronized add and remove lock on this instance, the same lock that Load and
		/// GetCultures take.
		/// </summary>
		EventHandler actions;
		/// <summary>
		/// 当Culture被Load后，执行事件，初始各控件的标题
		/// </summary>
		public event EventHandler CultureLoaded
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				actions += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				actions -= value;
			}
		}
		
		/// <summary>
		/// Built during type initialization, so the first access reads config.dat and the language
		/// XML.
		/// </summary>
		static readonly StringTable instance = new StringTable();

		/// <summary>
		/// 获取StringTable实例
		/// </summary>
		public static StringTable Instance
		{
			get 
			{
				return instance; 
			}
		}
		
		/// <summary>
		/// 获取或设置语言
		/// </summary>
		public Culture SelectedCulture
		{
			get
			{
				return culture;
			}
			set
			{
				// Every assignment is written to the profile, including the fallback that Load
				// picks.
				profile.SetValue(SECTION, CULTURE, value.Text);
				profile.SetValue(SECTION, DESCRIPTION, value.Description);
				culture = value;
			}
		}
		
		/// <summary>
		/// 获取系统的默认语言
		/// </summary>
		public string SystemLanguage
		{
			get
			{
			    // The three-letter Windows name, e.g. "CHS" or "ENU"; every comparison lowercases
			    // it.
			    return CultureInfo.CurrentCulture.ThreeLetterWindowsLanguageName;
			}
		}
		
		/// <summary>
		/// 加载语言对应的字符串描述
		/// 从language.xml中加载
		/// 如果没有language.xml，则用资源中的
		/// </summary>
		public void Load()
		{
			lock(this)
			{
			XmlDocument doc = new XmlDocument();
			// With no resolver, the parser does not fetch external resources referenced by the
			// XML.
			doc.XmlResolver = null;
			try
			{
				stringTable.Clear();
				try
				{
					// If language.xml exists but fails to load, the catch below falls back to the
					// embedded resource.
					if(File.Exists("language.xml"))
						doc.Load("language.xml");
					else
						doc.LoadXml(Language.Properties.Resources.Strings);
				}
				catch
				{
					doc.LoadXml(Language.Properties.Resources.Strings);
				}
				
				// Read from this freshly loaded document rather than the cached array, so edits to
				// language.xml are seen.
				Culture[] cultures = GetCultures(doc);
				
				bool cultureExist = false;
				for(int i=0 ; i<cultures.Length ; i++)
				{
					if(cultures[i] != null && cultures[i].Text.ToLower().Trim() == SelectedCulture.Text.ToLower().Trim())
					{
						cultureExist = true;
						break;
					}
				}

				// Fallback example: if "jpn" is saved but absent from the XML, the first listed
				// culture becomes selected and is saved back to config.dat.
				if(cultureExist == false)
				{
					if(cultures[0] != null)
					{
                        SelectedCulture = cultures[0];
                    }
				}
				
				// Like the check above, this lookup ignores case and surrounding spaces.
				XmlNode node = GetStringTableNode(doc, SelectedCulture.Text);
				XmlNodeList childNodes = node.ChildNodes;
				// Only element nodes have attributes; comment nodes are skipped.
				foreach(XmlNode n in childNodes)
				{
					// A later entry with the same id replaces an earlier one.
					if(n.Attributes != null)
						stringTable[n.Attributes["id"].InnerText.Trim()] =
							n.Attributes["value"].InnerText.Trim();
				}
			}
			finally
			{
				doc = null;
			}
			}
			// Handlers run after the lock is released and see the fully rebuilt table.
			if(actions != null)
				actions(this, EventArgs.Empty);
		}
		
		/// <summary>
		/// The array is sized by ChildNodes.Count, but only nodes with attributes fill slots, so
		/// trailing entries can be null; callers check for null.
		/// </summary>
		Culture[] GetCultures(XmlDocument doc)
		{
			XmlNode stringTableNode = doc.SelectSingleNode("stringtables");
			XmlNodeList childNodes = stringTableNode.ChildNodes;
			
			Culture[] cultures = new Culture[childNodes.Count];
			int i=0;
			foreach(XmlNode n in childNodes)
			{
				if(n.Attributes != null)
				{
					string culture = n.Attributes["culture"].InnerText.Trim();
					string description = n.Attributes["description"].InnerText.Trim();
					cultures[i++] = new Culture(culture, description);
				}
			}
			
			return cultures;
		}

		/// <summary>
		/// 获得所有语言集
		/// </summary>
		/// <returns></returns>
		public Culture[] GetCultures()
		{
			// The cached array is returned without taking the lock.
			if(cultures != null)
				return cultures;

			lock(this)
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				Culture[] cultures = null;
				try
				{
					try
					{
						if(File.Exists("language.xml"))
							doc.Load("language.xml");
						else
							doc.LoadXml(Language.Properties.Resources.Strings);
					}
					catch
					{
						doc.LoadXml(Language.Properties.Resources.Strings);
					}
					
					XmlNode stringTableNode = doc.SelectSingleNode("stringtables");
					XmlNodeList childNodes = stringTableNode.ChildNodes;
					
					cultures = new Culture[childNodes.Count];
					int i=0;
					foreach(XmlNode n in childNodes)
					{
						if(n.Attributes != null)
						{
							string culture = n.Attributes["culture"].InnerText.Trim();
							string description = n.Attributes["description"].InnerText.Trim();
							cultures[i++] = new Culture(culture, description);
						}
					}
				}
				catch
				{
				}
				// Stores whatever was built: null if loading failed before the array was created,
				// which makes the next call try again.
				this.cultures = cultures;
			}
			
			return cultures;
		}
	
		/// <summary>
		/// 获得一个语言集对象
		/// </summary>
		/// <param name="threeLetterWindowsLanguageName"></param>
		/// <returns></returns>
		public Culture GetCulture(string threeLetterWindowsLanguageName)
		{
			// Fills the cache on first use; it can still be null if loading failed.
			if(cultures == null)
				GetCultures();
			
			if(cultures == null)
				return null;
				
			foreach(Culture c in cultures)
			{
				if(c != null && c.Text.ToLower() == threeLetterWindowsLanguageName.ToLower())
					return c;
			}
			
			// Built-in fallbacks for three codes that the XML does not list.
			if(threeLetterWindowsLanguageName.ToLower() == "en")
				return new Culture("en", "English");
			
			if(threeLetterWindowsLanguageName.ToLower() == "chs")
				return new Culture("chs", "中文(简体)");
			
			if(threeLetterWindowsLanguageName.ToLower() == "cht")
				return new Culture("cht", "中文(繁體)");

			return null;
		}

		/// <summary>
		/// Matches the culture attribute ignoring case and surrounding spaces; returns null when
		/// nothing matches.
		/// </summary>
		XmlNode GetStringTableNode(XmlDocument doc, string culture)
		{
			XmlNode stringTableNode = doc.SelectSingleNode("stringtables");
			XmlNodeList childNodes = stringTableNode.ChildNodes;

			foreach(XmlNode n in childNodes)
			{
				if(n.Attributes != null)
				{
					string cul = n.Attributes["culture"].InnerText.Trim();
					if(cul.ToLower() == culture.ToLower().Trim())
						return n;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// 根据id获得对应的字符串
		/// </summary>
		/// <param name="id">例如"#454"</param>
		/// <returns></returns>
		public string GetDisplayText(string id)
		{
			if(id == null)
				throw new NullReferenceException();
			
			// Only "#"-prefixed ids are looked up: "#454" uses key "454", and a missing key or
			// empty value gives "". Other text such as "OK" is returned unchanged.
			if(id.StartsWith("#"))
			{
				string key = id.Substring(1);
				string txt = (string)stringTable[key];
				if(string.IsNullOrEmpty(txt)) return "" ; else  return txt;
			}
			
			return id;
		}
	}

	/// <summary>
	/// 语言类
	/// </summary>
	public class Culture
	{
		/// <summary>
		/// An immutable pair: Text is the culture code used in lookups, and Description is the
		/// display name.
		/// </summary>
		private string culture = string.Empty;
		private string description = string.Empty;
		
		/// <param name="culture"></param>
		/// <param name="description"></param>
		public Culture(string culture, string description)
		{
			this.culture = culture;
			this.description = description;
		}
		
		public string Text
		{
			get
			{
				return culture;
			}
		}
		
		public string Description
		{
			get
			{
				return description;
			}
		}
		
		/// <returns></returns>
		public override string ToString()
		{
			// Returning the description lets list controls show the readable name.
			return description;
		}
	}
	
	/// <summary>
	/// 语言辅助方法
	/// </summary>
	public class Util
	{
		/// <summary>
		/// Mapping flags passed as dwMapFlags to LCMapString.
		/// </summary>
		private const int LCMAP_SIMPLIFIED_CHINESE = 0x02000000;
		private const int LCMAP_TRADITIONAL_CHINESE = 0x04000000;
		
		[DllImport("kernel32.dll")]
		public static extern int LCMapString(int Locale,int dwMapFlags,byte[] lpSrcStr,int cchSrc,byte[] lpDestStr,int cchDest);
		
		/// <summary>
		/// 将繁体转换为简体
		/// </summary>
		/// <param name="cht"></param>
		/// <returns></returns>
		public static string ToCHS(string cht)
		{
			Encoding objEncoding  = Encoding.GetEncoding("GBK");
			byte[] strSrc = objEncoding.GetBytes(cht);
			// The output buffer has the same byte length as the GBK input, so the mapped text must
			// fit in that many bytes.
			byte[] buffer = new byte[strSrc.Length];
			LCMapString(0x0804, LCMAP_SIMPLIFIED_CHINESE, strSrc, strSrc.Length, buffer, strSrc.Length);
			return objEncoding.GetString(buffer);
		}

		/// <summary>
		/// 将简体转换为繁体
		/// </summary>
		/// <param name="chs"></param>
		/// <returns></returns>
		public static string ToCHT(string chs)
		{
			Encoding objEncoding = Encoding.GetEncoding("gbk");
			byte[] strSrc = objEncoding.GetBytes(chs);
			byte[] buffer = new byte[strSrc.Length];
			LCMapString(0x0804, LCMAP_TRADITIONAL_CHINESE, strSrc, strSrc.Length, buffer, strSrc.Length);
			return objEncoding.GetString(buffer);
		}

		/// <summary>
		/// 繁体简体转换
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		public static string GetText(string text)
		{
			// Conversion happens only for "cht"; for every other culture the text passes through
			// unchanged.
			if(StringTable.Instance.SelectedCulture.Text.ToLower() == "cht")
				return ToCHT(text);

			return text;
		}
	}
}
