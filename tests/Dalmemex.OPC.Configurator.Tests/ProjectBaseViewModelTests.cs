using System;
using System.IO;
using System.Runtime.Serialization;
using Dalmemex.OPC.Configurator.Contracts;
using Dalmemex.OPC.Configurator.OPC;
using Dalmemex.OPC.Configurator.Workspace;
using Xunit;

namespace Dalmemex.OPC.Configurator.Tests
{
    public class ProjectBaseViewModelTests
    {
        [Fact]
        public void Load_OpensTheProjectTypeThatTheOPCProjectFileNames()
        {
            // The OPC module's Initialize registers the project type as the start does; its
            // constructor only registers tree templates, which need WPF.
            ((IModule)FormatterServices.GetUninitializedObject(typeof(OPC.ModuleImpl))).Initialize();
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Boiler.cfgproj");

            var project = ProjectBaseViewModel.Load(path);

            Assert.IsType<ProjectOPCViewModel>(project);
            Assert.Equal("Котельная", project.Name);
            Assert.Equal(Path.GetDirectoryName(path), project.ProjectDirectory);
        }
    }
}
