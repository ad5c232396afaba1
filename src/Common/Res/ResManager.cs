/*
 * Two singletons: ResManager looks up strings by key and culture in the Strings resources embedded
 * in this assembly, and CultureManager holds the interface culture.
 */
using System.Globalization;
using System.Resources;

namespace Dalmemex.Common.Res
{
    /// <summary>
    /// Доступ к строкам ресурсов программы (Resources/Strings.resx).
    /// </summary>
    public sealed class ResManager
    {
        public static ResManager Instance { get; } = new ResManager();

        private readonly ResourceManager resourceManager =
            new ResourceManager("Dalmemex.OPC.Configurator.Resources.Strings", typeof(ResManager).Assembly);

        public string GetResourceString(string key, CultureInfo culture)
        {
            // ResourceManager.GetString falls back to parent cultures and the neutral resources,
            // and returns null if no resource has the key.
            return resourceManager.GetString(key, culture);
        }
    }

    /// <summary>
    /// Язык интерфейса программы.
    /// </summary>
    public sealed class CultureManager
    {
        public static CultureManager Instance { get; } = new CultureManager();

        /// <summary>
        /// Read once when the singleton is created, so later changes to
        /// CultureInfo.CurrentUICulture are not seen here.
        /// </summary>
        public CultureInfo UICulture { get; } = CultureInfo.CurrentUICulture;
    }
}
