using Dalmemex.OPC.Configurator.Workspace;
using Xunit;

namespace Dalmemex.OPC.Configurator.Tests
{
    public class AboutViewModelTests
    {
        [Fact]
        public void About_ShowsTheProgramsAssemblyAttributes()
        {
            var about = new AboutViewModel();

            // Title must be the word About, a space, then the program's title, so a change to
            // either part fails here.
            Assert.Equal("About Конфигуратор OPC-сервера", about.Title);
            Assert.Equal("Version 1.0.0.0", about.Version);
            Assert.Equal("Dalmemex OPC Configurator", about.ProductName);
            Assert.Equal("Dalmemex", about.CompanyName);
            Assert.Equal("Copyright © Dalmemex 2026", about.Copyright);
            Assert.Equal("Создание проектов OPC-сервера и формирование его файлов конфигурации.", about.Description);
        }
    }
}
