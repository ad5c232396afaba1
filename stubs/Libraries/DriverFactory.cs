// Stand-in for the OPC server SDK (InSAT.MasterOpc.Common, MasterOpc.Processing): only the driver
// factory contract that the configurator calls, and the add-in sequence with no add-ins configured.
namespace InSAT.MasterOpc.Common
{
    /// <summary> Протокольный драйвер сервера. </summary>
    public interface IDriverFactory
    {
        IDriverGenerator CreateGenerator();
    }

    /// <summary> Даёт описание драйвера (XML). </summary>
    public interface IDriverGenerator
    {
        string Description { get; }
    }
}

namespace MasterOpc.Processing
{
    using InSAT.MasterOpc.Common;

    public static class AdaptersSequence
    {
        /// <summary> Надстройки не настроены, поэтому последовательность - это сам драйвер. </summary>
        public static IDriverFactory CreateSequence(IDriverFactory factory)
        {
            return factory;
        }
    }
}

namespace MasterOpc.Processing.Resources
{
    /// <summary> Marks the assembly and namespace that hold the embedded AddGroups.xsl. </summary>
    public class DummyResources
    {
    }
}
