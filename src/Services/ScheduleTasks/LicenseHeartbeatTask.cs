using System.Threading.Tasks;
using Nop.Plugin.Misc.BomInventory.Licensing;
using Nop.Services.ScheduleTasks;

namespace Nop.Plugin.Misc.BomInventory.Services.ScheduleTasks;

/// <summary>
/// License-heartbeat schedule task: delegates each scheduled run to the heartbeat service,
/// which performs the check when it is due.
/// </summary>
public class LicenseHeartbeatTask : IScheduleTask
{
    private readonly ILicenseHeartbeatService _heartbeatService;

    public LicenseHeartbeatTask(ILicenseHeartbeatService heartbeatService)
    {
        _heartbeatService = heartbeatService;
    }

    /// <summary>
    /// No skip logic here; each trigger calls the service, so the task interval only bounds how
    /// soon a due check runs.
    /// </summary>
    public async Task ExecuteAsync()
    {
        await _heartbeatService.RunDueAsync();
    }
}
