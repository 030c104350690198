/*
 * Picks a box's data template from the item's runtime view-model type, looking up the sync and
 * async templates by resource key from the container. Any other item falls back to the base
 * selector.
 */
using System.Windows;
using System.Windows.Controls;
using AwaitableEventDemo.ViewModels;

namespace AwaitableEventDemo.Views
{
    public class BoxTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var fe = container as FrameworkElement;

            return item switch
            {
                BoxViewModelSync _ => fe.FindResource("NormaBoxTemplate") as DataTemplate,
                BoxViewModelAsync _ => fe.FindResource("AsyncBoxTemplate") as DataTemplate,
                _ => base.SelectTemplate(item, container),
            };
        }
    }
}
