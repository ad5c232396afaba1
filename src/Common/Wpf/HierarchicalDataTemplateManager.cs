using System.Windows;
using System.Windows.Data;

namespace Dalmemex.Common.Wpf
{
    /// <summary>
    /// Шаблоны элементов дерева обозревателя. Дерево берёт их из Templates.
    /// </summary>
    public static class HierarchicalDataTemplateManager
    {
        public static ResourceDictionary Templates { get; } = new ResourceDictionary();

        /// <summary> Показывает TViewModel в дереве представлением TView, дочерние элементы - из ChildItems. </summary>
        public static void RegisterDataTemplate<TViewModel, TView>() where TView : FrameworkElement
        {
            var template = new HierarchicalDataTemplate(typeof(TViewModel))
            {
                ItemsSource = new Binding("ChildItems"),
                VisualTree = new FrameworkElementFactory(typeof(TView))
            };
            Templates[template.DataTemplateKey] = template;
        }
    }
}
