/*
 * Both methods get a new code by asking the resolved ICodeGeneratorAppService for its next code
 * under a fixed business name, passing no parameters. ServiceProvider starts as null, so it must
 * be assigned before either method is called.
 */
using Jalrinix.Coder.Coding;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;

namespace Jalrinix.DailyMaintenanceManagement.CodeGenerator;

/// <summary>
/// 日常维护生成编码器（远程实现）。
/// </summary>
/// <remarks>
/// 使用 <see cref="ICodeGeneratorAppService"/> 获取编码。
/// </remarks>
public class RemoteDailyMaintenanceCodeGenerator : Jalrinix.DeviceManagement.CodeGenerator.IDailyMaintenanceCodeGenerator, ITransientDependency
{
    /// <summary>
    /// 获取或设置用于懒加载服务的提供者。
    /// </summary>
    public IAbpLazyServiceProvider ServiceProvider { get; set; } = null!;


    /// <summary>
    /// 创建日常维护编码。
    /// </summary>
    /// <returns>编码结果。</returns>
    public async Task<string> CreateDailyMaintenanceCodeAsync()
    {
        // The code service is fetched through the lazy provider on each call. The business name
        // picks which code is produced, and the empty Parameters list sends no values.
        return await ServiceProvider.LazyGetRequiredService<ICodeGeneratorAppService>().GetNextCodeAsync(new Jalrinix.Coder.Coding.Dtos.GetCodeRequestDto()
        {
            BusinessName = @"Coder.DailyMaintenanceCode",
            Parameters = []
        }).ConfigureAwait(false);
    }


    /// <summary>
    /// 创建日常维护工单编码。
    /// </summary>
    /// <returns>编码结果。</returns>
    public async Task<string> CreateDailyMaintenanceWorkOrderCodeAsync()
    {
        // This follows the same path as the maintenance code, but a different business name asks
        // the service for the work-order code instead.
        return await ServiceProvider.LazyGetRequiredService<ICodeGeneratorAppService>().GetNextCodeAsync(new Jalrinix.Coder.Coding.Dtos.GetCodeRequestDto()
        {
            BusinessName = @"Coder.DailyMaintenanceWorkOrderCode",
            Parameters = []
        }).ConfigureAwait(false);
    }
}
