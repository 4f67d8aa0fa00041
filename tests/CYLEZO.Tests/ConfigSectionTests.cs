/*
 * Reads the component and crypto-provider sections, both from the test host's config file and from
 * a temporary file. It also checks the rule that exactly one crypto provider is marked current.
 * The first test depends on the test assembly's config holding exactly these two components and
 * two providers with these values.
 */
using System.Configuration;
using System.IO;
using CYLEZO.Server.PluginsIncludeService;
using Xunit;

namespace CYLEZO.Tests
{
    public class ConfigSectionTests
    {
        [Fact]
        public void ComponentsAndCryptoProvidersAreReadFromTheConfigFile()
        {
            // Components can be indexed by name or by position; an unknown name gives null instead
            // of throwing.
            var components = ComponentSection.GetConfigSection().Components;
            Assert.Equal(2, components.Count);
            Assert.Equal("StreamedBinding", components["LogBussinesService"].Binding);
            Assert.Equal("CYLEZO.BussinesService.UserBussinesService, CYLEZO", components[1].Type);
            Assert.Null(components["Unknown"]);

            var providers = CryptoProviderSection.GetConfigSection().CryptoProviders;
            Assert.Equal(2, providers.Count);
            var current = providers["csp"];
            Assert.True(current.Current);
            // ProviderType reads as an int, while AlgId stays a string.
            Assert.Equal(80, current.ProviderType);
            Assert.Equal("8021", current.AlgId);
            Assert.False(providers["card"].Current);
            Assert.Equal(1, providers["card"].DeviceType);
        }

        [Fact]
        public void ExactlyOneProviderMustBeCurrent()
        {
            // A temporary file lets the test choose the section's content; finally deletes it even
            // when an assert fails.
            var file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "<configuration><configSections>" +
                    "<section name='cryptoProviders' type='CYLEZO.Server.PluginsIncludeService.CryptoProviderSection, CYLEZO' />" +
                    "</configSections><cryptoProviders><cryptoApiTypes>" +
                    "<add name='a' type='IIT' current='true' /><add name='b' type='MasterKey' current='true' />" +
                    "</cryptoApiTypes></cryptoProviders></configuration>");
                // The mapped file is opened as a configuration of its own, and the section type is
                // resolved from the CYLEZO assembly named in it.
                var config = ConfigurationManager.OpenMappedExeConfiguration(
                    new ExeConfigurationFileMap { ExeConfigFilename = file }, ConfigurationUserLevel.None);
                var providers = ((CryptoProviderSection)config.GetSection("cryptoProviders")).CryptoProviders;
                // Two providers are current here; after the changes below one is current, and then
                // none. Only exactly one gives true, and the changes stay in memory because
                // nothing is saved.
                Assert.False(providers.IsOneCurrentElement());

                providers["a"].Current = false;
                Assert.True(providers.IsOneCurrentElement());

                providers["b"].Current = false;
                Assert.False(providers.IsOneCurrentElement());
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
