// Stand-in for CrystalQuartz.Owin (not served by NuGet): an HTML page listing the live scheduler's
// jobs and triggers.
using System;
using System.Linq;
using System.Net;
using System.Text;
using Owin;
using Quartz;
using Quartz.Impl.Matchers;

namespace CrystalQuartz.Application
{
    public class CrystalQuartzOptions
    {
        public string Path { get; set; } = "/quartz";
    }
}

namespace CrystalQuartz.Owin
{
    using CrystalQuartz.Application;

    public static class CrystalQuartzExtensions
    {
        public static void UseCrystalQuartz(this IAppBuilder app, Func<IScheduler> schedulerProvider, CrystalQuartzOptions options)
        {
            app.Use(context =>
            {
                if (!context.Request.Url.AbsolutePath.TrimEnd('/').Equals(options.Path.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                var body = Encoding.UTF8.GetBytes(Render(schedulerProvider()));
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                return true;
            });
        }

        /// <summary>
        /// The page is a static, read-only table built anew on each request, and a job without
        /// triggers gets no row; the real CrystalQuartz panel is an interactive page that can also
        /// pause, resume and trigger jobs.
        /// </summary>
        private static string Render(IScheduler scheduler)
        {
            var html = new StringBuilder();
            html.Append($"<html><head><title>{WebUtility.HtmlEncode(scheduler.SchedulerName)}</title></head><body>");
            html.Append($"<h1>{WebUtility.HtmlEncode(scheduler.SchedulerName)}</h1><p>Started: {scheduler.IsStarted}, standby: {scheduler.InStandbyMode}, shut down: {scheduler.IsShutdown}</p>");
            html.Append("<table border=\"1\"><tr><th>Group</th><th>Job</th><th>Type</th><th>Trigger</th><th>Previous fire</th><th>Next fire</th><th>State</th></tr>");
            foreach (var jobKey in scheduler.GetJobKeys(GroupMatcher<JobKey>.AnyGroup()).Result.OrderBy(k => k.Group).ThenBy(k => k.Name))
            {
                var detail = scheduler.GetJobDetail(jobKey).Result;
                foreach (var trigger in scheduler.GetTriggersOfJob(jobKey).Result)
                {
                    html.Append("<tr>")
                        .Append(Cell(jobKey.Group)).Append(Cell(jobKey.Name)).Append(Cell(detail?.JobType.FullName))
                        .Append(Cell(trigger.Key.ToString()))
                        .Append(Cell(trigger.GetPreviousFireTimeUtc()?.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss")))
                        .Append(Cell(trigger.GetNextFireTimeUtc()?.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss")))
                        .Append(Cell(scheduler.GetTriggerState(trigger.Key).Result.ToString()))
                        .Append("</tr>");
                }
            }
            return html.Append("</table></body></html>").ToString();
        }

        private static string Cell(string text) => $"<td>{WebUtility.HtmlEncode(text ?? "")}</td>";
    }
}
