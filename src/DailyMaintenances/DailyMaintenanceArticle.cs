/*
 * Links a plan to an article id and keeps the article's title. DailyMaintenance.AddArticle keeps
 * one entry per ArticleId, and the values are set only in the constructor.
 */
using Volo.Abp.Domain.Entities;

namespace Jalrinix.DailyMaintenanceManagement.DailyMaintenances;

// 方案绑定的文章
public class DailyMaintenanceArticle : Entity
{
    public Guid DailyMaintenanceId { get; private set; }
    public Guid ArticleId { get; private set; }
    public string ArticleTitle { get; private set; }

    protected DailyMaintenanceArticle()
    {
    }

    public DailyMaintenanceArticle(Guid dailyMaintenanceId, Guid articleId, string articleTitle)
    {
        DailyMaintenanceId = dailyMaintenanceId;
        ArticleId = articleId;
        ArticleTitle = articleTitle;
    }
}
