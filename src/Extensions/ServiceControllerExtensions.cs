/*
 * Extension methods that stop, start and restart a Windows service. Each one refreshes the status
 * first and waits up to 30 seconds for the target state. ReIniciar is Parar followed by Iniciar.
 * The Async variants run the same blocking calls on a thread-pool task. ServiceDirectory gives the
 * folder of the running executable.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace EvteBex.Extensions
{
public static class ServiceControllerExtensions
{        
	public static void ReIniciar(this ServiceController service)
	{
		service.Parar();
		service.Iniciar();
	}

	/// <summary>
	/// The instance is refreshed but not used otherwise. The answer comes from scanning every
	/// installed service for an exact, case-sensitive name match.
	/// </summary>
	public static bool Instalado(this ServiceController service, string ServiceName)
	{
		service.Refresh();

		return ServiceController.GetServices().Where(s => s.ServiceName == ServiceName).FirstOrDefault() != null;

	}

	public static void Parar(this ServiceController service)
	{
		// A stopped service is left alone. A stop that is already pending is waited on without
		// calling Stop again. If 30 seconds pass first, WaitForStatus throws a timeout exception.
		var CurrentStatus = service.RefreshedStatus();

		if (CurrentStatus != ServiceControllerStatus.Stopped)
		{
			if (CurrentStatus == ServiceControllerStatus.StopPending)
			{
				service.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 30));
			}
			else
			{
				service.Stop();
				service.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 30));
			}

		}
	}


	public static void Iniciar(this ServiceController service)
	{
		switch (service.RefreshedStatus())
		{
			case ServiceControllerStatus.Running:
				break;
			case ServiceControllerStatus.StartPending:
				service.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));
				break;
			// Any other state calls Start and then waits for Running.
			default:
				service.Start();
				service.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));
				break;
		}
	}

	/// <summary>
	/// Refresh is needed because Status is cached on the controller until it is refreshed.
	/// </summary>
	public static ServiceControllerStatus RefreshedStatus(this ServiceController service)
	{
		service.Refresh();
		return service.Status;
	}

	public static Task IniciarAsync(this ServiceController service)
	{
		return Task.Run(() =>
		{
			Iniciar(service);
		});
	}

	public static Task PararAsync(this ServiceController service)
	{
		return Task.Run(() =>
		{
			Parar(service);
		});
	}

	public static Task ReIniciarAsync(this ServiceController service)
	{
		return Task.Run(() =>
		{
			ReIniciar(service);
		});
	}


	public static string ServiceDirectory()
	{
		return Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
	}
}
}
