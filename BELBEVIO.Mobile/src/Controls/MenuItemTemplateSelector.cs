/*
 * Picks SeparatorTemplate for menu view models titled exactly "Separator" and MenuItemTemplate for
 * every other menu item.
 */
using BELBEVIO.Root;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BELBEVIO.Controls
{
    public class MenuItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate MenuItemTemplate { get; set; }

        public DataTemplate SeparatorTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Items must be MenuItemViewModel instances; any other item leaves vm null before
            // Title is read.
            var vm = item as MenuItemViewModel;

            // Case-sensitive comparison, so "separator" gets the normal item template.
            if (vm.Title== "Separator")
            {
                return SeparatorTemplate;
            }
            else
            {
                return MenuItemTemplate;
            }
        }
    }
}
