/*
 * Holds the plugin's default English and Spanish interface text in one read-only table keyed by
 * resource name. The entries are grouped by screen: admin menu, recipe list, recipe editor and its
 * validation messages, production orders, trial limits, settings and help, the product panel,
 * stock-history notes and the license panel. Every key begins with the same text as
 * BomInventoryDefaults.LocalePrefix. Several values hold composite-format placeholders such as {0}
 * and {1}, so whatever formats them must pass matching arguments; for example, Trial.Banner takes
 * the used count and then the limit.
 */
namespace Nop.Plugin.Misc.BomInventory;

/// <summary>
/// Default en/es localization strings for the plugin.
/// </summary>
public static class BomInventoryLocaleResources
{
    /// <summary>
    /// The table is built once, when the type is first used, and the property has no setter, so it
    /// always returns the same instance. Tuple element names are not kept at runtime, so the
    /// unnamed (string, string) values convert directly to the named English/Spanish pair that
    /// readers use. The indexer-style initializer assigns through the dictionary's setter, so a key
    /// written twice keeps its last value and raises no error. Keys use the default ordinal,
    /// case-sensitive comparer. Both strings of a pair should keep the same placeholders so either
    /// language formats with the same arguments.
    /// </summary>
    public static IReadOnlyDictionary<string, (string English, string Spanish)> Resources { get; } =
        new Dictionary<string, (string, string)>
        {
            // ---- Admin menu ----
            ["Plugins.Misc.BomInventory.Menu.Root"] = (
                "Kit & Recipe Inventory",
                "Inventario por receta y kits"),
            ["Plugins.Misc.BomInventory.Menu.List"] = (
                "Recipes (BOM)",
                "Recetas (BOM)"),
            ["Plugins.Misc.BomInventory.Menu.Configuration"] = (
                "Configuration",
                "Configuración"),

            // ---- List page ----
            ["Plugins.Misc.BomInventory.List.Title"] = (
                "Recipes (bill of materials)",
                "Recetas (lista de materiales)"),
            ["Plugins.Misc.BomInventory.List.AddNew"] = (
                "Add recipe",
                "Agregar receta"),
            ["Plugins.Misc.BomInventory.List.SearchProductName"] = (
                "Finished product",
                "Producto terminado"),
            ["Plugins.Misc.BomInventory.List.SearchActive"] = (
                "State",
                "Estado"),
            ["Plugins.Misc.BomInventory.List.Active.All"] = (
                "All",
                "Todos"),
            ["Plugins.Misc.BomInventory.List.Active.ActiveOnly"] = (
                "Active only",
                "Solo activas"),
            ["Plugins.Misc.BomInventory.List.Active.InactiveOnly"] = (
                "Inactive only",
                "Solo inactivas"),
            ["Plugins.Misc.BomInventory.List.Fields.Product"] = (
                "Finished product",
                "Producto terminado"),
            ["Plugins.Misc.BomInventory.List.Fields.Active"] = (
                "Active",
                "Activa"),
            ["Plugins.Misc.BomInventory.List.Fields.Components"] = (
                "Components",
                "Componentes"),
            ["Plugins.Misc.BomInventory.List.Fields.Producible"] = (
                "Can produce",
                "Puede producir"),
            ["Plugins.Misc.BomInventory.List.Fields.Cost"] = (
                "Roll-up cost",
                "Costo acumulado"),
            ["Plugins.Misc.BomInventory.List.Fields.UpdatedOn"] = (
                "Updated",
                "Actualizada"),
            ["Plugins.Misc.BomInventory.List.Fields.Mode"] = (
                "Mode",
                "Modo"),
            ["Plugins.Misc.BomInventory.List.Mode.Assemble"] = (
                "Assemble on sale",
                "Ensamblar al vender"),
            ["Plugins.Misc.BomInventory.List.Mode.Produce"] = (
                "Produce ahead",
                "Producir por lote"),
            ["Plugins.Misc.BomInventory.List.MissingComponent"] = (
                "A component product is missing",
                "Falta un producto componente"),
            ["Plugins.Misc.BomInventory.List.Intro"] = (
                "Define a recipe per finished product: pick a mode, add the components it consumes, and stock adjusts automatically on every sale, cancellation and refund.",
                "Define una receta por producto terminado: elige un modo, agrega los componentes que consume y el inventario se ajusta solo en cada venta, cancelación y devolución."),

            // ---- Edit page ----
            ["Plugins.Misc.BomInventory.Edit.Title"] = (
                "Edit recipe",
                "Editar receta"),
            ["Plugins.Misc.BomInventory.Create.Title"] = (
                "New recipe",
                "Nueva receta"),
            ["Plugins.Misc.BomInventory.Edit.FinishedProduct"] = (
                "Finished product",
                "Producto terminado"),
            ["Plugins.Misc.BomInventory.Edit.FinishedProduct.Hint"] = (
                "The product you sell. Selling it deducts the components below.",
                "El producto que vendes. Al venderlo se descuentan los componentes de abajo."),
            ["Plugins.Misc.BomInventory.Edit.DeductionMode"] = (
                "Deduction mode",
                "Modo de deducción"),
            ["Plugins.Misc.BomInventory.Edit.DeductionMode.AssembleOnSale"] = (
                "Assemble on sale (make to order)",
                "Ensamblar al vender (bajo pedido)"),
            ["Plugins.Misc.BomInventory.Edit.DeductionMode.ProduceAhead"] = (
                "Produce ahead (batch)",
                "Producir por lote (por adelantado)"),
            ["Plugins.Misc.BomInventory.Edit.DeductionMode.AssembleOnSale.Hint"] = (
                "Selling the finished product deducts its components. The finished product usually should NOT track its own stock (set it to \"Don't track inventory\"). Production orders do not apply.",
                "Vender el terminado descuenta sus componentes. El terminado normalmente NO debería rastrear su propio stock (ponlo en \"No rastrear inventario\"). Las órdenes de producción no aplican."),
            ["Plugins.Misc.BomInventory.Edit.DeductionMode.ProduceAhead.Hint"] = (
                "The finished product tracks its own stock. Use a production order to consume components and build finished stock; selling only lowers the finished stock (components are not deducted again on sale).",
                "El terminado rastrea su propio stock. Usa una orden de producción para consumir componentes y crear stock del terminado; vender solo baja el stock del terminado (los componentes no se descuentan de nuevo al vender)."),
            ["Plugins.Misc.BomInventory.Edit.Guard.ProduceNeedsTrack"] = (
                "The finished product must track its own stock to produce and sell from stock. Set its inventory method to \"Track inventory\".",
                "El terminado debe rastrear su propio stock para producir y vender desde inventario. Cambia su método de inventario a \"Rastrear inventario\"."),
            ["Plugins.Misc.BomInventory.Edit.Guard.AssembleTracks"] = (
                "The finished product tracks its own stock and components will be deducted on sale. Make sure you don't also run production, or stock will be double-counted.",
                "El terminado rastrea su propio stock y los componentes se descontarán al vender. Asegúrate de no ejecutar también producción, o el stock se contará doble."),
            ["Plugins.Misc.BomInventory.Edit.Mode.WhenToUse.Assemble"] = (
                "Best for made-to-order kits assembled at the moment of sale.",
                "Ideal para kits bajo pedido que se ensamblan al momento de la venta."),
            ["Plugins.Misc.BomInventory.Edit.Mode.WhenToUse.Produce"] = (
                "Best for batch production: build finished stock ahead, then sell from it.",
                "Ideal para producción por lote: crea stock del terminado por adelantado y véndelo."),
            ["Plugins.Misc.BomInventory.Edit.Mode.Fact.OnSale"] = (
                "When sold",
                "Al venderse"),
            ["Plugins.Misc.BomInventory.Edit.Mode.Fact.Inventory"] = (
                "Finished product inventory",
                "Inventario del terminado"),
            ["Plugins.Misc.BomInventory.Edit.Mode.Fact.Production"] = (
                "Production orders",
                "Órdenes de producción"),
            ["Plugins.Misc.BomInventory.Edit.Mode.Assemble.OnSale"] = (
                "Components are deducted automatically.",
                "Descuenta los componentes automáticamente."),
            ["Plugins.Misc.BomInventory.Edit.Mode.Assemble.Inventory"] = (
                "Set the finished product to \"Don't track inventory\".",
                "Pon el terminado en \"No rastrear inventario\"."),
            ["Plugins.Misc.BomInventory.Edit.Mode.Assemble.Production"] = (
                "Do not apply.",
                "No aplican."),
            ["Plugins.Misc.BomInventory.Edit.Mode.Produce.OnSale"] = (
                "Only the finished stock decreases (components were already consumed).",
                "Solo baja el stock del terminado (los componentes ya se consumieron)."),
            ["Plugins.Misc.BomInventory.Edit.Mode.Produce.Inventory"] = (
                "Set the finished product to \"Track inventory\".",
                "Pon el terminado en \"Rastrear inventario\"."),
            ["Plugins.Misc.BomInventory.Edit.Mode.Produce.Production"] = (
                "Use \"Produce\" below to consume components and build finished stock.",
                "Usa \"Producir\" abajo para consumir componentes y crear stock del terminado."),
            ["Plugins.Misc.BomInventory.Edit.Active"] = (
                "Active",
                "Activa"),
            ["Plugins.Misc.BomInventory.Edit.Active.Hint"] = (
                "When active, selling the finished product deducts its components. Turn off to pause without deleting.",
                "Cuando está activa, vender el terminado descuenta sus componentes. Desactiva para pausar sin borrar."),
            ["Plugins.Misc.BomInventory.Edit.Notes"] = (
                "Notes",
                "Notas"),
            ["Plugins.Misc.BomInventory.Edit.Components"] = (
                "Components",
                "Componentes"),
            ["Plugins.Misc.BomInventory.Edit.Components.Hint"] = (
                "Register the stock of each ingredient in its smallest unit (grams, ml, pieces) and use whole quantities. Fractions are carried over across sales.",
                "Registra el stock de cada insumo en su unidad mínima (gramos, ml, piezas) y usa cantidades enteras. Las fracciones se acumulan entre ventas."),
            ["Plugins.Misc.BomInventory.Edit.Component.Product"] = (
                "Component",
                "Componente"),
            ["Plugins.Misc.BomInventory.Edit.Component.Quantity"] = (
                "Quantity",
                "Cantidad"),
            ["Plugins.Misc.BomInventory.Edit.Component.WastePercent"] = (
                "Waste %",
                "Merma %"),
            ["Plugins.Misc.BomInventory.Edit.Component.CurrentStock"] = (
                "Stock",
                "Existencias"),
            ["Plugins.Misc.BomInventory.Edit.Component.UnitCost"] = (
                "Unit cost",
                "Costo unitario"),
            ["Plugins.Misc.BomInventory.Edit.Component.Subtotal"] = (
                "Subtotal",
                "Subtotal"),
            ["Plugins.Misc.BomInventory.Edit.Component.DisplayOrder"] = (
                "Order",
                "Orden"),
            ["Plugins.Misc.BomInventory.Edit.AddComponent"] = (
                "Add component",
                "Agregar componente"),
            ["Plugins.Misc.BomInventory.Edit.RemoveComponent"] = (
                "Remove",
                "Quitar"),
            ["Plugins.Misc.BomInventory.Edit.NoComponents"] = (
                "No components yet. Add the ingredients this product consumes.",
                "Aún no hay componentes. Agrega los insumos que consume este producto."),
            ["Plugins.Misc.BomInventory.Edit.SearchProductPlaceholder"] = (
                "Type to search a product...",
                "Escribe para buscar un producto..."),
            ["Plugins.Misc.BomInventory.Edit.CanProduce"] = (
                "Can produce",
                "Puede producir"),
            ["Plugins.Misc.BomInventory.Edit.CanProduce.Units"] = (
                "{0} units",
                "{0} unidades"),
            ["Plugins.Misc.BomInventory.Edit.RollupCost"] = (
                "Roll-up cost per unit",
                "Costo acumulado por unidad"),
            ["Plugins.Misc.BomInventory.Edit.FinishedProductCost"] = (
                "Finished product cost",
                "Costo del producto terminado"),
            ["Plugins.Misc.BomInventory.Edit.TracksOwnStockNote"] = (
                "This product tracks its own stock AND deducts components. Set its inventory method to \"Don't track inventory\" if only the components matter.",
                "Este producto rastrea su propio stock Y descuenta componentes. Cambia su método de inventario a \"No rastrear inventario\" si solo importan los componentes."),
            ["Plugins.Misc.BomInventory.Validation.FinishedProductRequired"] = (
                "Select a finished product.",
                "Selecciona un producto terminado."),
            ["Plugins.Misc.BomInventory.Validation.ComponentRequired"] = (
                "Select a component product.",
                "Selecciona un producto componente."),
            ["Plugins.Misc.BomInventory.Validation.QuantityPositive"] = (
                "The quantity must be greater than zero.",
                "La cantidad debe ser mayor que cero."),
            ["Plugins.Misc.BomInventory.Validation.WasteRange"] = (
                "Waste must be between 0 and 100%.",
                "La merma debe estar entre 0 y 100%."),
            ["Plugins.Misc.BomInventory.Validation.SelfReference"] = (
                "A product cannot be a component of itself.",
                "Un producto no puede ser componente de sí mismo."),
            ["Plugins.Misc.BomInventory.Validation.DuplicateComponent"] = (
                "A component appears more than once. Merge the quantities into one row.",
                "Un componente aparece más de una vez. Une las cantidades en una sola fila."),
            ["Plugins.Misc.BomInventory.Validation.CircularReference"] = (
                "This would create a circular recipe (the finished product is, directly or indirectly, its own ingredient).",
                "Esto crearía una receta circular (el terminado sería, directa o indirectamente, su propio insumo)."),
            ["Plugins.Misc.BomInventory.Validation.RecipeExists"] = (
                "This product already has a recipe. Edit the existing one instead.",
                "Este producto ya tiene una receta. Edita la existente."),
            ["Plugins.Misc.BomInventory.Created"] = (
                "The recipe was created.",
                "La receta se creó correctamente."),
            ["Plugins.Misc.BomInventory.Updated"] = (
                "The recipe was updated.",
                "La receta se actualizó correctamente."),
            ["Plugins.Misc.BomInventory.Deleted"] = (
                "The recipe was deleted.",
                "La receta se eliminó correctamente."),
            ["Plugins.Misc.BomInventory.DeleteConfirm"] = (
                "Are you sure you want to delete this recipe?",
                "¿Seguro que deseas eliminar esta receta?"),

            // ---- Production order (Produce ahead mode) ----
            ["Plugins.Misc.BomInventory.Production.Section"] = (
                "Production order",
                "Orden de producción"),
            ["Plugins.Misc.BomInventory.Production.Intro"] = (
                "Assemble finished units in advance: this raises the finished product stock and deducts the components.",
                "Ensambla unidades por adelantado: sube el stock del terminado y descuenta los componentes."),
            ["Plugins.Misc.BomInventory.Production.Quantity"] = (
                "Units to produce",
                "Unidades a producir"),
            ["Plugins.Misc.BomInventory.Production.MaxHint"] = (
                "You can produce up to {0} units with the current component stock.",
                "Puedes producir hasta {0} unidades con el stock actual de componentes."),
            ["Plugins.Misc.BomInventory.Production.Button"] = (
                "Produce",
                "Producir"),
            ["Plugins.Misc.BomInventory.Production.ConfirmTitle"] = (
                "Confirm production",
                "Confirmar producción"),
            ["Plugins.Misc.BomInventory.Production.ConfirmBody"] = (
                "This will raise the finished product stock and deduct the components. Continue?",
                "Esto subirá el stock del terminado y descontará los componentes. ¿Continuar?"),
            ["Plugins.Misc.BomInventory.Production.ConfirmBodyQty"] = (
                "Produce {0} unit(s)? This raises the finished product stock and deducts the components.",
                "¿Producir {0} unidad(es)? Esto sube el stock del terminado y descuenta los componentes."),
            ["Plugins.Misc.BomInventory.Production.ExceedsMax"] = (
                "Only {0} unit(s) can be produced with the current component stock.",
                "Solo se pueden producir {0} unidad(es) con el stock actual de componentes."),
            ["Plugins.Misc.BomInventory.Production.CannotProduce"] = (
                "There isn't enough component stock to produce any unit yet. Restock the components first.",
                "Aún no hay stock de componentes suficiente para producir ninguna unidad. Reabastece primero los componentes."),
            ["Plugins.Misc.BomInventory.Production.Success"] = (
                "Produced {0} units.",
                "Se produjeron {0} unidades."),
            ["Plugins.Misc.BomInventory.Production.Error.InvalidQuantity"] = (
                "Enter a quantity greater than zero.",
                "Ingresa una cantidad mayor que cero."),
            ["Plugins.Misc.BomInventory.Production.Error.RecipeNotFound"] = (
                "The recipe was not found.",
                "No se encontró la receta."),
            ["Plugins.Misc.BomInventory.Production.Error.FinishedProductMissing"] = (
                "The finished product is missing.",
                "Falta el producto terminado."),
            ["Plugins.Misc.BomInventory.Production.Error.NoComponents"] = (
                "The recipe has no components to consume.",
                "La receta no tiene componentes que consumir."),
            ["Plugins.Misc.BomInventory.Production.Error.WrongMode"] = (
                "Production only applies to \"Produce ahead\" recipes. This recipe deducts components on sale.",
                "La producción solo aplica a recetas de \"Producir por lote\". Esta receta descuenta componentes al vender."),
            ["Plugins.Misc.BomInventory.Production.NotApplicable"] = (
                "Production applies to \"Produce ahead\" recipes. This recipe assembles on sale, so components are deducted automatically when you sell the finished product.",
                "La producción aplica a recetas de \"Producir por lote\". Esta receta ensambla al vender, así que los componentes se descuentan automáticamente al vender el terminado."),

            // ---- Trial cap UI ----
            ["Plugins.Misc.BomInventory.Trial.Badge"] = (
                "Free trial.",
                "Prueba gratis."),
            ["Plugins.Misc.BomInventory.Trial.Banner"] = (
                "{0} of {1} active recipes used.",
                "{0} de {1} recetas activas utilizadas."),
            ["Plugins.Misc.BomInventory.Trial.RecipeQuotaReached"] = (
                "The free trial allows up to {0} active recipes. Get a license to activate more. Existing recipes keep deducting stock.",
                "La prueba gratis permite hasta {0} recetas activas. Obtén una licencia para activar más. Las recetas existentes siguen descontando stock."),
            ["Plugins.Misc.BomInventory.Trial.BuyLink"] = (
                "Get a license",
                "Obtener una licencia"),

            // ---- Configuration page ----
            ["Plugins.Misc.BomInventory.Configure.Title"] = (
                "Settings",
                "Configuración"),
            ["Plugins.Misc.BomInventory.Configure.Enabled"] = (
                "Deduct components on sale",
                "Descontar componentes al vender"),
            ["Plugins.Misc.BomInventory.Configure.Enabled.Hint"] = (
                "Master switch. When off, no recipe deducts its components. Turning it off does not delete any data.",
                "Interruptor maestro. Si está apagado, ninguna receta descuenta sus componentes. Apagarlo no elimina datos."),
            ["Plugins.Misc.BomInventory.Configure.DisableWarning"] = (
                "Components will no longer be deducted when you sell finished products. Continue?",
                "Los componentes ya no se descontarán al vender productos terminados. ¿Continuar?"),
            ["Plugins.Misc.BomInventory.Configure.DeleteDataOnUninstall"] = (
                "Delete data on uninstall",
                "Eliminar datos al desinstalar"),
            ["Plugins.Misc.BomInventory.Configure.DeleteDataOnUninstall.Hint"] = (
                "When on, uninstalling drops the recipe tables and their data. Off by default so a delete-and-reupload update keeps your recipes.",
                "Cuando está activo, desinstalar elimina las tablas de recetas y sus datos. Apagado por defecto para que una actualización por borrar-y-resubir conserve tus recetas."),
            ["Plugins.Misc.BomInventory.Configure.DangerZone"] = (
                "Danger zone",
                "Zona de riesgo"),
            ["Plugins.Misc.BomInventory.Help.Title"] = (
                "How it works & limitations",
                "Cómo funciona y limitaciones"),
            ["Plugins.Misc.BomInventory.Help.Intro"] = (
                "Selling a finished product deducts its recipe components through the native inventory pipeline, so low-stock alerts fire for components too. Cancellations and refunds return the components symmetrically.",
                "Vender un producto terminado descuenta sus componentes por el flujo nativo de inventario, así que las alertas de bajo stock también aplican a los componentes. Cancelaciones y devoluciones regresan los componentes de forma simétrica."),
            ["Plugins.Misc.BomInventory.Help.Limitations"] = (
                "Known limitations",
                "Limitaciones conocidas"),
            ["Plugins.Misc.BomInventory.Help.ManualEdit"] = (
                "Editing a product's stock field by hand does not run the recipe (it is a manual correction).",
                "Editar a mano el campo de stock de un producto no ejecuta la receta (es una corrección manual)."),
            ["Plugins.Misc.BomInventory.Help.NoNesting"] = (
                "Recipes are not nested in v1: consuming a component consumes that component's stock, not its own ingredients.",
                "Las recetas no se anidan en v1: consumir un componente consume el stock de ese componente, no sus propios insumos."),
            ["Plugins.Misc.BomInventory.Help.MultiWarehouse"] = (
                "Components are deducted from total stock; \"Can produce\" may overestimate under multi-warehouse.",
                "Los componentes se descuentan del stock total; \"Puede producir\" puede sobreestimar con múltiples almacenes."),
            ["Plugins.Misc.BomInventory.Help.HookActive"] = (
                "The inventory hook is active: component deduction is running.",
                "El enlace de inventario está activo: la deducción de componentes se está ejecutando."),
            ["Plugins.Misc.BomInventory.Help.HookInactive"] = (
                "Warning: another plugin overrode the product service after this one. Component deduction may not run. Resolved type: {0}.",
                "Advertencia: otro plugin sobrescribió el servicio de productos después de éste. La deducción de componentes podría no ejecutarse. Tipo resuelto: {0}."),

            // ---- Product detail panel ----
            ["Plugins.Misc.BomInventory.ProductPanel.Title"] = (
                "Kit / Recipe (BOM)",
                "Kit / Receta (BOM)"),
            ["Plugins.Misc.BomInventory.ProductPanel.NoRecipe"] = (
                "No recipe yet. Define the components this product consumes when sold.",
                "Aún sin receta. Define los componentes que este producto consume al venderse."),
            ["Plugins.Misc.BomInventory.ProductPanel.CreateRecipe"] = (
                "Create recipe",
                "Crear receta"),
            ["Plugins.Misc.BomInventory.ProductPanel.ManageRecipe"] = (
                "Manage recipe",
                "Gestionar receta"),
            ["Plugins.Misc.BomInventory.ProductPanel.Active"] = (
                "Active",
                "Activa"),
            ["Plugins.Misc.BomInventory.ProductPanel.Inactive"] = (
                "Inactive",
                "Inactiva"),
            ["Plugins.Misc.BomInventory.ProductPanel.Components"] = (
                "{0} components",
                "{0} componentes"),
            ["Plugins.Misc.BomInventory.ProductPanel.CanProduce"] = (
                "Can produce: {0} units",
                "Puede producir: {0} unidades"),
            ["Plugins.Misc.BomInventory.ProductPanel.RollupCost"] = (
                "Roll-up cost: {0} (product cost: {1})",
                "Costo acumulado: {0} (costo del producto: {1})"),
            ["Plugins.Misc.BomInventory.ProductPanel.ComponentMissing"] = (
                "{0} missing component(s)",
                "{0} componente(s) faltante(s)"),
            ["Plugins.Misc.BomInventory.ProductPanel.LowStock"] = (
                "{0} low-stock component(s)",
                "{0} componente(s) con bajo stock"),
            ["Plugins.Misc.BomInventory.ProductPanel.TracksOwnStockNote"] = (
                "This product tracks its own stock and deducts components. Use \"Don't track inventory\" if only components matter.",
                "Este producto rastrea su propio stock y descuenta componentes. Usa \"No rastrear inventario\" si solo importan los componentes."),

            // ---- Stock history recipe note ----
            ["Plugins.Misc.BomInventory.StockHistory.RecipeNote"] = (
                "BOM component of {0}",
                "Componente BOM de {0}"),

            // ---- License panel on the configure page ----
            ["Plugins.Misc.BomInventory.License.Section"] = (
                "License",
                "Licencia"),
            ["Plugins.Misc.BomInventory.License.Fields.LicenseKey"] = (
                "License key",
                "Clave de licencia"),
            ["Plugins.Misc.BomInventory.License.Fields.LicenseKey.Hint"] = (
                "Paste the license key you received (it starts with LSIG1). Leave blank to run in trial mode.",
                "Pega la clave de licencia que recibiste (comienza con LSIG1). Déjala en blanco para operar en modo de prueba."),
            ["Plugins.Misc.BomInventory.License.Activated.Title"] = (
                "License activated",
                "Licencia activada"),
            ["Plugins.Misc.BomInventory.License.Activated.Subtitle"] = (
                "This store runs a registered license of Kit & Recipe Inventory.",
                "Esta tienda ejecuta una licencia registrada de Inventario por receta y kits."),
            ["Plugins.Misc.BomInventory.License.Activated.DomainLabel"] = (
                "Licensed domain",
                "Dominio licenciado"),
            ["Plugins.Misc.BomInventory.License.Activated.ExpiresLabel"] = (
                "Support until",
                "Soporte hasta"),
            ["Plugins.Misc.BomInventory.License.Activated.Perpetual"] = (
                "Perpetual license",
                "Licencia perpetua"),
            ["Plugins.Misc.BomInventory.License.LicensedToLabel"] = (
                "Licensed to",
                "Licenciada a"),
            ["Plugins.Misc.BomInventory.License.ChangeLicense"] = (
                "Change license",
                "Cambiar licencia"),
            ["Plugins.Misc.BomInventory.License.DetectedDomain"] = (
                "Detected domain",
                "Dominio detectado"),
            ["Plugins.Misc.BomInventory.License.DetectedDomain.Hint"] = (
                "The license must be issued for this exact domain.",
                "La licencia debe emitirse exactamente para este dominio."),
            ["Plugins.Misc.BomInventory.License.Activate.Hint"] = (
                "Paste your license key and save to activate this domain.",
                "Pega tu clave de licencia y guarda para activar este dominio."),
            ["Plugins.Misc.BomInventory.License.Activate.Button"] = (
                "Validate and save",
                "Validar y guardar"),
            ["Plugins.Misc.BomInventory.License.Saved.Success"] = (
                "The license key was saved.",
                "La clave de licencia se guardó."),
            ["Plugins.Misc.BomInventory.License.Saved.NotApplicable"] = (
                "The license is valid but does not apply to this domain (wrong domain or expired).",
                "La licencia es válida pero no aplica a este dominio (dominio incorrecto o expirada)."),
            ["Plugins.Misc.BomInventory.License.Saved.Invalid"] = (
                "The value pasted is not a valid license key for this product.",
                "El valor pegado no es una clave de licencia válida para este producto."),
            ["Plugins.Misc.BomInventory.License.Status.GracePeriod"] = (
                "The license support period has expired; the plugin keeps working during the grace period. Renew to keep receiving updates.",
                "El periodo de soporte de la licencia expiró; el plugin sigue funcionando durante el periodo de gracia. Renueva para seguir recibiendo actualizaciones."),
            ["Plugins.Misc.BomInventory.License.Status.Development"] = (
                "Development host ({0}): licensing is bypassed.",
                "Host de desarrollo ({0}): la licencia se omite."),
            ["Plugins.Misc.BomInventory.License.Status.EnforcementOff"] = (
                "This build does not enforce licensing.",
                "Esta compilación no aplica la licencia."),
            ["Plugins.Misc.BomInventory.License.Status.Expired"] = (
                "The license for {0} has expired beyond its grace period.",
                "La licencia para {0} expiró más allá de su periodo de gracia."),
            ["Plugins.Misc.BomInventory.License.Status.WrongDomain"] = (
                "The stored license does not apply to {0}.",
                "La licencia almacenada no aplica a {0}."),
            ["Plugins.Misc.BomInventory.License.Status.TrialMode"] = (
                "Running in trial mode on {0}.",
                "Ejecutando en modo de prueba en {0}."),
        };
}
