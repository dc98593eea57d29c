/*
 * Renders the recipe panel in a product admin widget zone: it takes the product model passed as
 * widget data, asks the recipe model factory for a panel model by product id, and renders the
 * plugin's own view with it.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Nop.Plugin.Misc.BomInventory.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Components;

namespace Nop.Plugin.Misc.BomInventory.Components
{
    public class RecipeProductPanelViewComponent : NopViewComponent
    {
        private readonly IRecipeModelFactory _recipeModelFactory;

        public RecipeProductPanelViewComponent(IRecipeModelFactory recipeModelFactory)
        {
            _recipeModelFactory = recipeModelFactory;
        }

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            // Renders nothing unless the widget data is a product model with a nonzero Id, so
            // there is a product to look up.
            if (additionalData is not ProductModel model || model.Id == 0)
                return Content(string.Empty);

            var panelModel = await _recipeModelFactory.PrepareProductPanelModelAsync(model.Id);
            return View("~/Plugins/Misc.BomInventory/Areas/Admin/Views/Shared/Components/RecipeProductPanel/Default.cshtml", panelModel);
        }
    }
}
