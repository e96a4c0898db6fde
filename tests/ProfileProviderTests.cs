/*
 * Tests TelerikProfileProvider through the calls the ASP.NET profile system makes. Each test gets
 * a provider on the Tests connection with a new GUID as its application name, so other tests'
 * users and profiles are not seen. Save reads the current values, changes the named ones and
 * writes the whole collection back. StoredValue reads the UserMetaInfo row directly to show what
 * the provider actually kept. The tests cover typed round trips, listing and paging, deletion, and
 * the rules for anonymous users.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Web.Profile;
using Telerik.DataAccess.AspnetProviders;
using Xunit;

namespace Telerik.DataAccess.Tests
{
    /// <summary>Drives the profile provider as ProfileBase does: a context with the user, and the profile's properties.</summary>
    public class ProfileProviderTests
    {
        private readonly TelerikProfileProvider profiles;

        public ProfileProviderTests()
        {
            NameValueCollection attributes = new NameValueCollection();
            attributes["connectionStringName"] = "Tests";
            // A new GUID per instance keeps each test's users and profiles in an application of
            // their own.
            attributes["applicationName"] = Guid.NewGuid().ToString();
            profiles = (TelerikProfileProvider)RoleProviderTests.Load(typeof(TelerikProfileProvider), attributes);
        }

        private static SettingsPropertyCollection Properties()
        {
            SettingsPropertyCollection properties = new SettingsPropertyCollection();
            // Each row holds name, type and AllowAnonymous. Only Nickname allows anonymous users,
            // which is why anonymous saves keep Nickname and drop Age.
            foreach (object[] p in new[]
            {
                new object[] { "Nickname", typeof(string), true }, new object[] { "Age", typeof(int), false },
                new object[] { "Newsletter", typeof(bool), false }, new object[] { "Rating", typeof(double), false },
                new object[] { "Birthday", typeof(DateTime), false }, new object[] { "Tags", typeof(string[]), false }
            })
            {
                SettingsProperty property = new SettingsProperty((string)p[0]);
                property.PropertyType = (Type)p[1];
                // ProviderSpecific leaves the stored format to the provider, and the round-trip
                // test checks that each type comes back intact.
                property.SerializeAs = SettingsSerializeAs.ProviderSpecific;
                property.Attributes["AllowAnonymous"] = p[2];
                properties.Add(property);
            }
            return properties;
        }

        private static SettingsContext Context(string userName, bool authenticated)
        {
            SettingsContext context = new SettingsContext();
            // These are the context keys ProfileBase supplies: the user's name and whether the
            // user is authenticated.
            context["UserName"] = userName;
            context["IsAuthenticated"] = authenticated;
            return context;
        }

        /// <summary>
        /// nameValues must hold name, value pairs. Values are loaded first, so properties that
        /// aren't named keep what is stored when the whole collection is written back.
        /// </summary>
        private void Save(string userName, bool authenticated, params object[] nameValues)
        {
            SettingsPropertyCollection properties = Properties();
            SettingsPropertyValueCollection values = profiles.GetPropertyValues(Context(userName, authenticated), properties);
            for (int i = 0; i < nameValues.Length; i += 2)
                values[(string)nameValues[i]].PropertyValue = nameValues[i + 1];
            profiles.SetPropertyValues(Context(userName, authenticated), values);
        }

        private SettingsPropertyValueCollection Load(string userName)
        {
            return profiles.GetPropertyValues(Context(userName, true), Properties());
        }

        private static List<string> Names(ProfileInfoCollection infos)
        {
            List<string> names = new List<string>();
            foreach (ProfileInfo info in infos)
                names.Add(info.UserName);
            // Sorting ordinally keeps the assertions independent of the order the provider
            // returns.
            names.Sort(StringComparer.Ordinal);
            return names;
        }

        [Fact]
        public void PropertiesAreSavedAndLoadedWithTheirTypes()
        {
            TempDatabase.AddUsers(profiles.Application, "ann");
            DateTime birthday = new DateTime(1995, 5, 17, 8, 30, 0);
            // One value of each property type is saved. Each must load back equal and with its own
            // type, so Age comes back as the int 31.
            Save("ann", true, "Nickname", "Annie", "Age", 31, "Newsletter", true, "Rating", 4.5, "Birthday", birthday, "Tags", new[] { "a", "b" });

            SettingsPropertyValueCollection loaded = Load("ann");
            Assert.Equal("Annie", loaded["Nickname"].PropertyValue);
            Assert.Equal(31, loaded["Age"].PropertyValue);
            Assert.Equal(true, loaded["Newsletter"].PropertyValue);
            Assert.Equal(4.5, loaded["Rating"].PropertyValue);
            Assert.Equal(birthday, loaded["Birthday"].PropertyValue);
            Assert.Equal(new[] { "a", "b" }, (string[])loaded["Tags"].PropertyValue);
        }

        [Fact]
        public void ProfilesAreListedByOptionAndPattern()
        {
            // A leading ~ marks an anonymous user, so guest is anonymous and is saved with
            // authenticated set to false.
            TempDatabase.AddUsers(profiles.Application, "ann", "anna", "bob", "~guest");
            foreach (string name in new[] { "ann", "anna", "bob" })
                Save(name, true, "Age", 20);
            Save("guest", false, "Nickname", "G");

            int total;
            // Page 0 of size 10 fits all four, and total counts every matching profile whatever
            // the page. Page 1 of size 2 over the three authenticated profiles holds only the
            // third, while total stays 3.
            Assert.Equal(new[] { "ann", "anna", "bob", "guest" }, Names(profiles.GetAllProfiles(ProfileAuthenticationOption.All, 0, 10, out total)));
            Assert.Equal(4, total);
            Assert.Equal(new[] { "guest" }, Names(profiles.GetAllProfiles(ProfileAuthenticationOption.Anonymous, 0, 10, out total)));
            Assert.Equal(new[] { "ann", "anna", "bob" }, Names(profiles.GetAllProfiles(ProfileAuthenticationOption.Authenticated, 0, 10, out total)));
            Assert.Single(profiles.GetAllProfiles(ProfileAuthenticationOption.Authenticated, 1, 2, out total));
            Assert.Equal(3, total);

            // % is the wildcard. an% matches ann and anna. %n% also matches only ann and anna,
            // since bob has no n, so total is 2, and page 1 of size 1 holds one of them.
            Assert.Equal(new[] { "ann", "anna" }, Names(profiles.FindProfilesByUserName(ProfileAuthenticationOption.All, "an%", 0, 10, out total)));
            Assert.Single(profiles.FindProfilesByUserName(ProfileAuthenticationOption.Authenticated, "%n%", 1, 1, out total));
            Assert.Equal(2, total);
            Assert.Empty(profiles.FindProfilesByUserName(ProfileAuthenticationOption.Anonymous, "an%", 0, 10, out total));

            // A negative page index or a page size of zero throws ArgumentException.
            Assert.Throws<ArgumentException>(() => profiles.GetAllProfiles(ProfileAuthenticationOption.All, -1, 10, out total));
            Assert.Throws<ArgumentException>(() => profiles.GetAllProfiles(ProfileAuthenticationOption.All, 0, 0, out total));
        }

        [Fact]
        public void ProfilesAreDeletedByNameAndByInfo()
        {
            Dictionary<string, User> users = TempDatabase.AddUsers(profiles.Application, "ann", "bob", "cy");
            foreach (string name in users.Keys)
                Save(name, true, "Nickname", name, "Age", 20);

            Assert.Equal("ann", StoredValue(users["ann"], "Nickname"));
            // The count covers only profiles actually deleted. nobody has none, so the result is
            // 1.
            Assert.Equal(1, profiles.DeleteProfiles(new[] { "ann", "nobody" }));
            int total;
            ProfileInfoCollection left = profiles.GetAllProfiles(ProfileAuthenticationOption.All, 0, 10, out total);
            Assert.Equal(new[] { "bob", "cy" }, Names(left));
            Assert.Equal(2, profiles.DeleteProfiles(left));

            Assert.Empty(profiles.GetAllProfiles(ProfileAuthenticationOption.All, 0, 10, out total));
            // After deletion, Age loads as the int default 0 and the stored Nickname row is gone,
            // but the user itself remains.
            Assert.Equal(0, Load("ann")["Age"].PropertyValue);
            Assert.Null(StoredValue(users["ann"], "Nickname"));
            Assert.NotNull(profiles.Application.GetUserByName("ann"));
        }

        [Fact]
        public void AnonymousSavesOnlyAllowedPropertiesAndEmptiedValuesAreRemoved()
        {
            Dictionary<string, User> users = TempDatabase.AddUsers(profiles.Application, "~guest");
            // guest is unauthenticated, so only Nickname, which allows anonymous users, is stored.
            // Age gets no row and loads as 0.
            Save("guest", false, "Nickname", "G", "Age", 7);
            SettingsPropertyValueCollection loaded = Load("guest");
            Assert.Equal("G", loaded["Nickname"].PropertyValue);
            Assert.Equal(0, loaded["Age"].PropertyValue);
            Assert.Null(StoredValue(users["guest"], "Age"));

            // Saving an empty string removes the stored row instead of keeping an empty value.
            Save("guest", false, "Nickname", "");
            Assert.Null(StoredValue(users["guest"], "Nickname"));
        }

        /// <summary>The stored value of a user's profile property, or null.</summary>
        private static object StoredValue(User user, string property)
        {
            // The row's primary key is the user id and the property name, the two fields set on
            // the probe.
            UserMetaInfo probe = new UserMetaInfo();
            probe.UserId = user.UserId;
            probe.PropertyName = property;
            UserMetaInfo stored = (UserMetaInfo)Nolics.ORMapper.Base.OdbClass.LoadByPrimaryKey(probe);
            return stored == null ? null : stored.Value;
        }
    }
}
