/*
 * Contract for a configurator project: a name, a folder and a file path, plus saving, loading,
 * building and importing from a path. It is disposable.
 */
using System;

namespace Dalmemex.OPC.Configurator.Contracts
{
    /// <summary>
    /// Проект конфигуратора.
    /// </summary>
    internal interface IProject : IDisposable
    {
        string Name { get; set; }

        string ProjectDirectory { get; set; }

        string ProjectFilePath { get; }

        void Save();

        void Load();

        void Build();

        void Import(string path);
    }
}
