/*
 * Outcome: success with a quantity, or failure carrying an error key and zero quantity.
 */
namespace Nop.Plugin.Misc.BomInventory.Services;

public sealed record ProductionResult(bool Success, int Quantity, string ErrorResourceKey)
{
    public static ProductionResult Ok(int quantity) => new(true, quantity, null);

    public static ProductionResult Fail(string errorResourceKey) => new(false, 0, errorResourceKey);
}
