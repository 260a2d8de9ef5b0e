/*
 * Tests for RalviraApiSettings: the service URL that each environment gives, that only the Custom
 * environment keeps a URL that is set, how key changes mark the settings dirty and raise
 * OnChanged, and which members Equals compares.
 */
using System.Collections.Generic;
using Ralvira;
using Xunit;

namespace VeltaLix.Tests
{
    public class RalviraApiSettingsTests
    {
        /// <summary>
        /// Custom has no built-in URL, so it gives an empty string until one is set.
        /// </summary>
        [Theory]
        [InlineData(RalviraEnvironment.Live, "https://api.payments.example/api/Rest")]
        [InlineData(RalviraEnvironment.Staging, "https://staging.payments.example/api/Rest")]
        [InlineData(RalviraEnvironment.Development, "https://dev.payments.example/api/Rest")]
        [InlineData(RalviraEnvironment.Custom, "")]
        public void BaseApiServiceUrl_IsTheEnvironmentsUrl(RalviraEnvironment environment, string url)
        {
            Assert.Equal(url, new RalviraApiSettings { Environment = environment }.BaseApiServiceUrl);
        }

        [Fact]
        public void BaseApiServiceUrl_CanBeSetOnlyForCustom()
        {
            // With no Environment set the settings act as Staging and ignore the URL that is set;
            // only Custom keeps it.
            var staging = new RalviraApiSettings { BaseApiServiceUrl = "http://127.0.0.1:5080/api/Rest" };
            var custom = new RalviraApiSettings { Environment = RalviraEnvironment.Custom, BaseApiServiceUrl = "http://127.0.0.1:5080/api/Rest" };

            Assert.Equal("https://staging.payments.example/api/Rest", staging.BaseApiServiceUrl);
            Assert.Equal("http://127.0.0.1:5080/api/Rest", custom.BaseApiServiceUrl);
        }

        [Fact]
        public void KeyChanges_MarkDirtyAndRaiseOnChanged_OnlyWhenTheValueChanges()
        {
            var settings = new RalviraApiSettings("key", "secret");
            var changes = new List<RalviraApiSettingsChangedEventArgs>();
            settings.OnChanged += changes.Add;

            // Assigning the values the constructor was given changes nothing, so neither IsDirty
            // nor an event follows.
            settings.ApiKey = "key";
            settings.SecretKey = "secret";
            Assert.False(settings.IsDirty);
            Assert.Empty(changes);

            settings.SecretKey = "other";
            Assert.True(settings.IsDirty);
            var change = Assert.Single(changes);
            // The event carries the setting's name, its new value and the settings object itself.
            Assert.Equal(("SecretKey", "other", settings), (change.SettingName, change.SettingValue, change.Settings));
        }

        [Fact]
        public void Equals_ComparesKeysUrlAndTimeout()
        {
            var settings = new RalviraApiSettings("key", "secret");

            Assert.True(settings.Equals(new RalviraApiSettings("key", "secret")));
            Assert.False(settings.Equals(new RalviraApiSettings("key", "other")));
            // Changing only Environment changes the URL, and Equals sees the difference;
            // ApiTimeout is compared as well.
            Assert.False(settings.Equals(new RalviraApiSettings("key", "secret") { Environment = RalviraEnvironment.Live }));
            Assert.False(settings.Equals(new RalviraApiSettings("key", "secret") { ApiTimeout = 5000 }));
            Assert.False(settings.Equals(null));
        }
    }
}
