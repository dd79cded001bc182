/*
 * Hosted background service that runs the core engine for the host's lifetime and reports this
 * endpoint online at start and offline on cancellation.
 */
using bridaRex.AntiRansomware.Agent.Devices;
using bridaRex.Antiransomware.Infrastructure.Communication;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace bridaRex.AntiRansomware.Agent.Services
{
	public class CoreBackgroundService : Microsoft.Extensions.Hosting.BackgroundService
	{
		private static readonly Serilog.ILogger _logger = Serilog.Log.ForContext<CoreBackgroundService>();

		protected override async Task ExecuteAsync(CancellationToken stoppingToken)
		{
			try
			{
				CoreEngine.Instance.Start(stoppingToken);
				SetEndPointStatus(true);

				// Cancellation marks the endpoint offline. The infinite delay then throws
				// OperationCanceledException, which is caught and logged below.
				stoppingToken.Register(Stop);
				await Task.Delay(Timeout.Infinite, stoppingToken);
			}
			catch (OperationCanceledException ex)
			{
				_logger.Error(ex, "An error occurred in {MethodName}", nameof(ExecuteAsync));
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "An error occurred in {MethodName}", nameof(ExecuteAsync));
				// Any exception other than cancellation ends the whole process with exit code 1.
				Environment.Exit(1);
			}
		}
		protected void Stop()
		{
			SetEndPointStatus(false);
		}

		protected void SetEndPointStatus(bool status)
		{
			// The status is sent only when the registration service returns an id greater than
			// zero.
			var endPointId = RegistrationService.GetEndpointId();
			if (endPointId > 0)
				ApiCommunicationService.SetEndPointStatus(status, endPointId);
		}
	}
}
