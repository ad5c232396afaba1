using System.Windows;

namespace Dalmemex.OPC.Configurator.OPC
{
    /// <summary> Положение указателя мыши относительно элемента. </summary>
    internal delegate Point GetPositionDelegate(IInputElement element);
}
