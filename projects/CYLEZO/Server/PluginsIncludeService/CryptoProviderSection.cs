/*
 * Loads the "cryptoProviders" configuration section and checks its "cryptoApiTypes" list before
 * returning it. A missing section becomes an empty one, and a non-empty list must mark exactly one
 * provider as Current.
 */
using System;
using System.Configuration;

namespace CYLEZO.Server.PluginsIncludeService
{
    /// <summary>
    /// Основная секция, которая содержит дополнительные секции
    /// Объект создаётся через вызов функции, не будучи статиком
    /// </summary>
    public class CryptoProviderSection : ConfigurationSection
    {
        public static CryptoProviderSection GetConfigSection()
        {
           
            CryptoProviderSection section = (CryptoProviderSection)ConfigurationManager.GetSection("cryptoProviders") ?? new CryptoProviderSection();
            
            CryptoProviderCollection cryptoProviders = (CryptoProviderCollection)section["cryptoApiTypes"];

            // An empty list passes. With three entries, zero or two Current flags throw, because
            // IsOneCurrentElement counts the Current flags and requires exactly 1.
            if (cryptoProviders.Count > 0 && !cryptoProviders.IsOneCurrentElement())
                throw new Exception("Має бути один провайдер з тегом Current = true");

            return section;
        }



        [ConfigurationProperty("cryptoApiTypes")]
        public CryptoProviderCollection CryptoProviders
        {
            get
            {
               return (CryptoProviderCollection)this["cryptoApiTypes"];
            }
        }
    }
}
