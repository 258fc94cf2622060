/*
 * OWIN startup that mounts the CrystalQuartz dashboard under ServiceCore.DashBoardUrlPath, showing
 * the same default Quartz scheduler ServiceCore registers jobs on.
 */
using Owin;
using CrystalQuartz.Application;
using CrystalQuartz.Owin;
using Quartz;

namespace EvteBex
{
    public class StartupDashBoard
    {
        public void Configuration(IAppBuilder app)
        {
            IScheduler scheduler = Quartz.Impl.StdSchedulerFactory.GetDefaultScheduler().Result;
            
            var options = new CrystalQuartzOptions();
            options.Path = $"/{ServiceCore.DashBoardUrlPath}";

            app.UseCrystalQuartz(() => scheduler, options);
        }
    }
}
