// Stand-in for nopCommerce's Nop.Web.Framework (and the admin ProductModel): the MVC pieces the plugin uses.
using FluentValidation;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Menu;
using Nop.Web.Framework.Models;

namespace Nop.Web.Framework
{
    public static class AreaNames
    {
        public const string ADMIN = "Admin";
    }
}

namespace Nop.Web.Framework.Controllers
{
    public abstract class BasePluginController : Controller
    {
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>Marks the admin area; the stand-in has one administrator and no sign-in.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class AuthorizeAdminAttribute(bool ignore = false) : Attribute
    {
        public bool IgnoreFilter { get; } = ignore;
    }

    /// <summary>Refuses the action, with an access-denied answer, unless the permission is granted.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class CheckPermissionAttribute(string permissionSystemName) : Attribute, IAsyncAuthorizationFilter
    {
        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            var permissionService = context.HttpContext.RequestServices.GetRequiredService<IPermissionService>();
            if (!await permissionService.AuthorizeAsync(permissionSystemName))
                context.Result = new ContentResult { StatusCode = 403, Content = $"Access denied: {permissionSystemName}" };
        }
    }

    /// <summary>The named action argument is true when the posted form holds the key.</summary>
    public class ParameterBasedOnFormNameAttribute(string formKeyName, string actionParameterName) : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            context.ActionArguments[actionParameterName] = context.HttpContext.Request.HasFormContentType
                && context.HttpContext.Request.Form.ContainsKey(formKeyName);
        }
    }
}

namespace Nop.Web.Framework.Models
{
    public record BaseNopModel;

    public record BaseNopEntityModel : BaseNopModel
    {
        public virtual int Id { get; set; }
    }

    /// <summary>Paging as the admin grids post it: draw, start and length.</summary>
    public abstract record BaseSearchModel : BaseNopModel
    {
        public int Page => Start / Length + 1;
        public int PageSize => Length;
        public int Draw { get; set; }
        public int Start { get; set; }
        public int Length { get; set; } = 10;
        public string AvailablePageSizes { get; set; }

        public void SetGridPageSize(int pageSize = 15, string availablePageSizes = "15,30,50,100")
        {
            Start = 0;
            Length = pageSize;
            AvailablePageSizes = availablePageSizes;
        }
    }

    public abstract record BasePagedListModel<T> : BaseNopModel where T : BaseNopModel
    {
        public IEnumerable<T> Data { get; set; }
        public int Draw { get; set; }
        public int RecordsFiltered { get; set; }
        public int RecordsTotal { get; set; }
    }
}

namespace Nop.Web.Framework.Models.Extensions
{
    public static class PagedListModelExtensions
    {
        public static async Task<TListModel> PrepareToGridAsync<TListModel, TModel, TObject>(this TListModel listModel,
            BaseSearchModel searchModel, IPagedList<TObject> objectList, Func<IAsyncEnumerable<TModel>> dataFillFunction)
            where TListModel : BasePagedListModel<TModel>
            where TModel : BaseNopModel
        {
            listModel.Data = await dataFillFunction().ToListAsync();
            listModel.Draw = searchModel.Draw;
            // A null object list throws here, unlike nopCommerce, which gives zero totals when the
            // list is null.
            listModel.RecordsTotal = objectList.TotalCount;
            listModel.RecordsFiltered = objectList.TotalCount;
            return listModel;
        }
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>
    /// The display name stays the raw resource key in this stub, while nopCommerce's attribute
    /// looks the key up through the localization service and shows the text in the working
    /// language.
    /// </summary>
    public class NopResourceDisplayNameAttribute(string resourceKey) : System.ComponentModel.DisplayNameAttribute(resourceKey)
    {
        public string ResourceKey { get; } = resourceKey;
    }
}

namespace Nop.Web.Framework.Validators
{
    public abstract class BaseNopValidator<TModel> : AbstractValidator<TModel>
    {
    }

    public static class ValidatorExtensions
    {
        public static IRuleBuilderOptions<TModel, TProperty> WithMessageAwait<TModel, TProperty>(
            this IRuleBuilderOptions<TModel, TProperty> ruleBuilder, Task<string> message) =>
            ruleBuilder.WithMessage(message.GetAwaiter().GetResult());
    }
}

namespace Nop.Web.Framework.Components
{
    public abstract class NopViewComponent : ViewComponent
    {
    }
}

namespace Nop.Web.Framework.Menu
{
    public class AdminMenuItem
    {
        public string SystemName { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public bool Visible { get; set; }
        public string IconClass { get; set; }
        public List<string> PermissionNames { get; set; } = [];
        public List<AdminMenuItem> ChildNodes { get; set; } = [];
    }
}

namespace Nop.Web.Framework.Events
{
    public class AdminMenuCreatedEvent(AdminMenuItem rootMenuItem)
    {
        public AdminMenuItem RootMenuItem { get; } = rootMenuItem;

        public string GetMenuItemUrl(string controllerName, string actionName) => $"/{AreaNames.ADMIN}/{controllerName}/{actionName}";
    }
}

namespace Nop.Web.Framework.Infrastructure
{
    public static class AdminWidgetZones
    {
        public const string ProductDetailsBlock = "admin_product_details_block";
    }
}

namespace Nop.Web.Framework.Mvc.Razor
{
    /// <summary>The base of admin views: T(key) is the locale string in the working language.</summary>
    public abstract class NopRazorPage<TModel> : RazorPage<TModel>
    {
        /// <summary>
        /// This stub returns a plain string, which Razor HTML-encodes when written, unlike
        /// nopCommerce's T, which gives a LocalizedString that is written without encoding.
        /// </summary>
        public string T(string resourceKey, params object[] args)
        {
            var text = Context.RequestServices.GetRequiredService<ILocalizationService>().GetResourceAsync(resourceKey).GetAwaiter().GetResult();
            return args.Length == 0 ? text : string.Format(text, args);
        }
    }
}

namespace Nop.Web.Areas.Admin.Models.Catalog
{
    public record ProductModel : BaseNopEntityModel;
}
