namespace Nop.Plugin.Misc.BomInventory.Domain;

/// <summary>
/// Represents a recipe deduction mode.
/// </summary>
public enum RecipeDeductionMode
{
    /// <summary>
    /// Assemble the product from its components when it is sold.
    /// </summary>
    AssembleOnSale = 10,

    /// <summary>
    /// Produce stock ahead of time and let ordinary inventory tracking decrement it.
    /// </summary>
    ProduceAhead = 20
}
