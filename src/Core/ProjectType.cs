using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Dalmemex.OPC.Configurator.Core
{
    /// <summary>
    /// Тип проекта, доступный для создания. GUID берётся из атрибута Guid класса проекта.
    /// </summary>
    internal class ProjectType
    {
        /// <summary> Имя в списке типов нового проекта. </summary>
        public string Name { get; }

        public string GUID { get; }

        /// <summary> Класс проекта. </summary>
        public Type Type { get; }

        public ProjectType(string name, Type type)
        {
            Name = name;
            Type = type;
            GUID = type.GetCustomAttribute<GuidAttribute>().Value;
        }
    }
}
