/*
 * Tests NolicsHelper and the custom value attributes: per-culture texts kept in one string, the
 * generated accessors of a localized property, LanguageStringSet parsing, UTC storage of dates,
 * finding a WebTransaction in a control tree, exception messages taken from resources, and opening
 * or testing configured connections. Culture-dependent checks run inside InCultures, and these
 * calls can be nested.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Provider;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.CSharp;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Generator;
using Nolics.ORMapper.DataProviders;
using Nolics.ORMapper.WebBinding;
using Telerik.DataAccess.CustomTypes;
using Telerik.DataAccess.Providers;
using Telerik.DataAccess.Resources;
using Xunit;

namespace Telerik.DataAccess.Tests
{
    public class HelperTests
    {
        /// <summary>
        /// Both cultures are saved first and restored in finally, so a failing assertion inside
        /// test does not leave the thread in the test's culture. A nested call restores the outer
        /// call's cultures.
        /// </summary>
        private static void InCultures(string culture, string uiCulture, Action test)
        {
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            CultureInfo uiBefore = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(uiCulture);
                test();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = before;
                Thread.CurrentThread.CurrentUICulture = uiBefore;
            }
        }

        [Fact]
        public void LocalizedStringKeepsOneTextPerCulture()
        {
            // data starts null, and each call adds or replaces the text for the current culture.
            // The string ends up holding an en-US and a de-DE text, with Hi replacing Hello.
            string data = null;
            InCultures("en-US", "en-US", delegate { data = NolicsHelper.AddToLocalizedString(data, "Hello"); });
            InCultures("de-DE", "de-DE", delegate
            {
                data = NolicsHelper.AddToLocalizedString(data, "Hallo");
                Assert.Equal("Hallo", NolicsHelper.ExtractFromLocalizedString(data));
            });
            InCultures("en-US", "en-US", delegate
            {
                data = NolicsHelper.AddToLocalizedString(data, "Hi");
                Assert.Equal("Hi", NolicsHelper.ExtractFromLocalizedString(data));
            });
            // fr-FR has no entry of its own, yet Hi, the text stored under en-US, comes back. A
            // string with no culture entries is returned unchanged.
            InCultures("fr-FR", "fr-FR", delegate
            {
                Assert.Equal("Hi", NolicsHelper.ExtractFromLocalizedString(data));
                Assert.Equal("plain", NolicsHelper.ExtractFromLocalizedString("plain"));
            });
        }

        /// <summary>
        /// The LocalizedPropertyValue attribute makes FieldValueAttribute.GetValueType resolve
        /// Title to the localized value type whose property generator is tested below.
        /// </summary>
        private class Article
        {
            [LocalizedPropertyValue]
            public string Title { get; set; }
        }

        [Fact]
        public void LocalizedPropertyGeneratorEmitsTheAccessors()
        {
            CodeMemberProperty property = new CodeMemberProperty();
            property.Name = "Title";
            property.Type = new CodeTypeReference(typeof(string));
            PropertyGenerator generator = FieldValueAttribute.GetValueType(typeof(Article), "Title").PropertyGenerator();
            // Both phases carry the same CodeMemberProperty. The generator adds getter statements
            // for BeforeReturnValue and setter statements for BeforeSetValue; the report is passed
            // as null.
            generator.InitializePhase(new BeforeReturnValue(property), null);
            generator.InitializePhase(new BeforeSetValue(property), null);

            StringWriter code = new StringWriter();
            new CSharpCodeProvider().GenerateCodeFromMember(property, code, new CodeGeneratorOptions());
            // The field name follows PropertyGen.MakeName: the prefix _fld, two underscores, then
            // the attribute's name Title, giving _fld__Title.
            Assert.Contains("return Telerik.DataAccess.NolicsHelper.ExtractFromLocalizedString(this._fld__Title);", code.ToString());
            Assert.Contains("this._fld__Title = Telerik.DataAccess.NolicsHelper.AddToLocalizedString(this._fld__Title, value);", code.ToString());
        }

        [Fact]
        public void LanguageStringSetKeepsATextPerLanguage()
        {
            InCultures("en-US", "en-US", delegate
            {
                // A line of the form lang=text starts a translation. Welt, which follows the empty
                // line, joins de's text after a newline to give Hallo\nWelt, and ToString gives
                // back the input exactly.
                LanguageStringSet set = LanguageStringSet.Parse("en=Hello\nde=Hallo\n\nWelt");
                Assert.Equal("Hallo\nWelt", set.GetValue("de"));
                // Value follows the thread's culture, so en-US reads the en text.
                Assert.Equal("Hello", set.Value);
                Assert.Equal("en=Hello\nde=Hallo\n\nWelt", set.ToString());
                // The converter picks the text for the culture passed to ConvertTo, de-DE, not the
                // thread's en-US.
                Assert.Equal("Hallo\nWelt", new LanguageStringAttribute().Converter.ConvertTo(null, new CultureInfo("de-DE"), set, typeof(string)));
                Assert.Equal(set.ToString(), LanguageStringAttribute.ValueToDS(set));
                Assert.Null(LanguageStringAttribute.ValueToDS(null));
                // A null from the data store gives an empty set, not null.
                Assert.Equal(0, LanguageStringAttribute.ValueFromDS(null).Translations.Count);

                set.SetValue("fr", "Salut");
                InCultures("fr-FR", "fr-FR", delegate { Assert.Equal("Salut", set.Value); });
                // it has no translation, so reading Value gives Hello, the en text, while
                // assigning Value adds an it entry.
                InCultures("it-IT", "it-IT", delegate
                {
                    Assert.Equal("Hello", set.Value);
                    set.Value = "Ciao";
                });
                Assert.Equal("Ciao", set.GetValue("it"));
                Assert.Equal("plain text", LanguageStringSet.Parse("plain text").Value);
                // A text without a lang= prefix reads back as itself, and an empty set reads as
                // string.Empty.
                Assert.Equal(string.Empty, new LanguageStringSet().Value);

                // Unlike Welt above, broken follows a translation line directly without an empty
                // line, and Parse rejects it. The message quotes the whole input.
                DataException error = Assert.Throws<DataException>(() => LanguageStringSet.Parse("en=a\nbroken"));
                Assert.Equal(string.Format(Messages.errLanguageData, "en=a\nbroken"), error.Message);
            });
        }

        [Fact]
        public void UtcDatesAreStoredInUtc()
        {
            // A date of Local kind is stored as its UTC equivalent with Kind Utc, and reading it
            // back gives the local value again.
            DateTime local = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Local);
            DateTime stored = (DateTime)UtcDateTimeValueAttribute.ValueToDS(local);
            Assert.Equal(DateTimeKind.Utc, stored.Kind);
            Assert.Equal(local.ToUniversalTime(), stored);
            Assert.Equal(local, UtcDateTimeValueAttribute.ValueFromDS(stored));
            // A date in 1753 is stored as null, and null reads back as DateTime.MinValue. A stored
            // 1700-01-01 is returned as it is.
            Assert.Null(UtcDateTimeValueAttribute.ValueToDS(new DateTime(1753, 6, 1)));
            Assert.Equal(DateTime.MinValue, UtcDateTimeValueAttribute.ValueFromDS(null));
            Assert.Equal(new DateTime(1700, 1, 1), UtcDateTimeValueAttribute.ValueFromDS(new DateTime(1700, 1, 1)));

            // DateTime.MinValue is stored as the current UTC time, checked to fall within the last
            // minute. Other values convert like UtcDateTimeValueAttribute.
            DateTime stamped = (DateTime)UtcModifiedValueAttribute.ValueToDS(DateTime.MinValue);
            Assert.InRange(stamped, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
            Assert.Equal(local.ToUniversalTime(), (DateTime)UtcModifiedValueAttribute.ValueToDS(local));
            Assert.Null(UtcModifiedValueAttribute.ValueToDS(new DateTime(1753, 6, 1)));
            Assert.Equal(DateTime.MinValue, UtcModifiedValueAttribute.ValueFromDS(null));
            Assert.Equal(local, UtcModifiedValueAttribute.ValueFromDS(stored));
        }

        [Fact]
        public void FindWebTransactionFindsTheFirstInTreeOrder()
        {
            // first sits two levels down, under panel and inner, while the second WebTransaction
            // is a direct child of page. Returning first means the search goes depth-first in
            // child order, not level by level.
            WebTransaction first = new WebTransaction();
            Control page = new Control();
            Panel panel = new Panel();
            panel.Controls.Add(new Label());
            Control inner = new Control();
            inner.Controls.Add(first);
            panel.Controls.Add(inner);
            page.Controls.Add(panel);
            page.Controls.Add(new WebTransaction());

            Assert.Same(first, NolicsHelper.FindWebTransaction(page));
            // A tree with no WebTransaction gives null, and a null root throws
            // ArgumentNullException.
            Assert.Null(NolicsHelper.FindWebTransaction(new Label()));
            Assert.Throws<ArgumentNullException>(() => NolicsHelper.FindWebTransaction(null));
        }

        /// <summary>
        /// ProviderBase is abstract, so this empty subclass lets the test initialize a named
        /// provider.
        /// </summary>
        private class NamedProvider : ProviderBase
        {
        }

        [Fact]
        public void UpgradeExceptionGivesTheResourceText()
        {
            NamedProvider provider = new NamedProvider();
            // The provider is named Roles, yet the message is expected to be the resource text
            // alone, not the default exception text.
            provider.Initialize("Roles", new NameValueCollection());
            string message = new ProviderDatabaseUpgradeException(provider).Message;
            Assert.Equal(Messages.ProviderDatabaseUpgradeException, message);
            Assert.DoesNotContain("Exception of type", message);
            Assert.Equal("given", new ProviderDatabaseUpgradeException("given").Message);
        }

        [Fact]
        public void SetConnectionOpensTheConfiguredProvider()
        {
            // Tests and ByName are entries of the test configuration. Both are expected to resolve
            // to the same connection string, and ByName's provider comes back already Active.
            OdbDataProvider direct = NolicsHelper.SetConnection("Tests");
            Assert.IsType<ExtendedSqlServer2005Provider>(direct);
            Assert.Equal("Data Source=tests.db", ((SQLDataProvider)direct).ConnectionString);

            SQLDataProvider byName = (SQLDataProvider)NolicsHelper.SetConnection("ByName");
            Assert.True(byName.Active);
            Assert.Equal("Data Source=tests.db", byName.ConnectionString);
        }

        [Fact]
        public void SetConnectionRefusesIncompleteSettings()
        {
            // Each case pairs a configured name with the text the error message must start with.
            // Nope has no entry, and the other three are entries whose settings are incomplete.
            // For MissingName, E0000 names the string it refers to, NoSuchString.
            string[][] cases =
            {
                new[] { "Nope", string.Format(Messages.E0000, "Nope") },
                new[] { "Neither", Messages.E0003 },
                new[] { "MissingName", string.Format(Messages.E0000, "NoSuchString") },
                new[] { "EmptyName", string.Format(Messages.E0004, "EmptyString") }
            };
            foreach (string[] c in cases)
            {
                ConfigurationErrorsException error = Assert.Throws<ConfigurationErrorsException>(() => NolicsHelper.SetConnection(c[0]));
                Assert.StartsWith(c[1], error.Message);
            }
        }

        [Fact]
        public void TestConnectionReturnsTheFailure()
        {
            // A new file in the temp folder is expected to open and give null, and the file is
            // deleted afterwards. A folder that doesn't exist gives the failure as a return value
            // rather than a throw, and an unknown driver name gives a NolnetException.
            string driver = typeof(SqlServer2005Provider).FullName;
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            Assert.Null(NolicsHelper.TestConnection(driver, "Data Source=" + file));
            File.Delete(file);
            Assert.NotNull(NolicsHelper.TestConnection(driver, "Data Source=/no/such/folder/test.db"));
            Assert.IsType<NolnetException>(NolicsHelper.TestConnection("No.Such.Driver", "Data Source=" + file));
        }
    }
}
