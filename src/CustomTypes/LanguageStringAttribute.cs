/*
 * Stores one text per language code and round-trips the whole set through a single string column.
 * The stored form is code=text lines joined by \n, with each newline inside a text doubled so that
 * an empty line marks a continuation. Parse reverses this, and input whose first line has no =
 * becomes one text in the current UI language. The attribute plugs the set into the mapper as a
 * string column via ValueFromDS, ValueToDS and a converter that shows the text for a given
 * culture.
 */
using System;
using System.Text;
using System.Reflection;
using System.ComponentModel;
using System.Globalization;

using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Generator;
using Nolics.ORMapper.Collection;

namespace Telerik.DataAccess.CustomTypes
{
	public class LanguageStringSet
    {
        public struct LanguageString
        {
            public string Language;
            public string Text;
        }

        private Map<string, LanguageString> translations;

        public LanguageStringSet()
        {
            translations = new Map<string, LanguageString>();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            bool first = true;
            foreach (LanguageString ls in translations)
            {
                if (!first)
                    sb.Append('\n');
                else
                    first = false;

                sb.Append(ls.Language);
                sb.Append('=');
                // Example: {en: "a\nb"} becomes "en=a\n\nb"; Parse sees the empty middle line and
                // joins "a" and "b" back with one newline.
                sb.Append(ls.Text.Replace("\n", "\n\n"));
            }

            return sb.ToString();
        }

        public static LanguageStringSet Parse(string text)
        {
            LanguageStringSet result = new LanguageStringSet();

            if (string.IsNullOrEmpty(text))
                return result;

            string[] splitted = text.Split('\n');

            for (int index = 0; index < splitted.Length; index++)
            {
                LanguageString lang = new LanguageString();

                // The split happens at the first =, so a text may contain = but a language code
                // cannot.
                int position = splitted[index].IndexOf("=");

                // handle messages without language string
                if (position < 0)
                {
                    // If the first line has no =, the entire input, not just that line, becomes
                    // one text under the current UI language, and parsing stops. A later line
                    // without =, as in "en=a\nb", throws DataException.
                    if (index == 0)
                    {
                        lang.Language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                        lang.Text = text;
                        result.translations.SetAt(lang.Language, lang);
                        break;
                    }
                    else
                    {
                        throw new DataException(Telerik.DataAccess.Resources.Messages.errLanguageData, text);
                    }
                }

                lang.Language = splitted[index].Substring(0, position);
                lang.Text = splitted[index].Substring(position + 1);

                // Each empty line followed by another line appends that line after a single
                // newline and skips both. Example: ["en=a","","","x"] gives "a\n" and then
                // "a\n\nx".
                while (index + 2 < splitted.Length && splitted[index + 1].Length == 0)
                {
                    lang.Text = lang.Text + "\n" + splitted[index + 2];
                    index = index + 2;
                }

                result.translations.SetAt(lang.Language, lang);
            }

            return result;
        }

        public string Value
        {
            get
            {
                // Returns the current UI language's text if present, otherwise the first stored
                // entry's text, and for an empty set an empty string.
                int position = translations.KeyPos(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
                if (position == -1)
                {
                    if (translations.Count == 0)
                        return string.Empty;
                    else
                        return translations[0].Text;
                }
                else
                {
                    return translations[position].Text;
                }
            }
            // Stores the text under the current UI two-letter code, leaving other languages
            // untouched.
            set
            {
                LanguageString ls = new LanguageString();
                ls.Text = value;
                ls.Language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                translations.SetAt(ls.Language, ls);
            }
        }

        public void SetValue(string language, string text)
        {
            LanguageString ls = new LanguageString();
            ls.Text = text;
            ls.Language = language;
            translations.SetAt(ls.Language, ls);
        }

        public string GetValue(string language)
        {
            return translations.Lookup(language).Text;
        }

        public Map<string, LanguageString> Translations
        {
            get
            {
                return translations;
            }
        }
	}

	/// <summary>
    /// A custom type that allows different string values depending on the current language.
    /// </summary> 
    /// <example>
	/// <para>To define an attribute which is LanguageStringAttribute typed, you can use the following C# syntax.</para>
	/// <code>
	/// [LanguageStringAttribute()]
	/// public LanguageStringSet SimpleText
	/// {
	///		get
	///		{
	///			return this._fld__SimpleText;
	///		}
	///		set
	///		{
	///			OdbClassHelper.CheckAssign(this, "SimpleText", _fld__SimpleText, value);
	///			this._fld__SimpleText = value;
	///		}
	///	}
	/// </code>
	/// </example>
    [System.AttributeUsage(AttributeTargets.Property)]
    public class LanguageStringAttribute : StringValueAttribute
    {
        public class LanguageStringSetConverter : TypeConverter
        {
            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                if (destinationType == typeof(string))
                {
                    return true;
                }
                return base.CanConvertTo(context, destinationType);
            }

            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                if (destinationType == typeof(string))
                {
                    // Casting null succeeds, so a null value reaches the check and returns null.
                    // Otherwise the text for the culture's own code is returned via GetValue,
                    // without Value's first-entry fallback.
                    LanguageStringSet lang = (LanguageStringSet)value;
                    if (value == null)
                        return null;

                    return lang.GetValue(culture.TwoLetterISOLanguageName);
                }
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }

        public override PropertyGenerator PropertyGenerator()
        {
            return new PropertyGen(this, typeof(LanguageStringSet));
        }


        /// <summary>
        /// A null or empty column yields an empty set rather than null, because Parse returns an
        /// empty set for both.
        /// </summary>
        public static LanguageStringSet ValueFromDS(object text)
        {
            return LanguageStringSet.Parse((string)text);
        }

        public static object ValueToDS(LanguageStringSet val)
        {
            if (val == null)
                return null;

            return val.ToString();
        }

        /// <summary>
        /// This override is empty, so the base string-attribute checks do not run for
        /// LanguageStringSet properties.
        /// </summary>
        public override void VerifyAttribute(System.Reflection.PropertyInfo boundToProperty, IVerifyReport report)
        {

        }

        public override TypeConverter Converter
        {
            get
            {
                // A new converter is created on each read.
                return new LanguageStringSetConverter();
            }
        }
    }
}
