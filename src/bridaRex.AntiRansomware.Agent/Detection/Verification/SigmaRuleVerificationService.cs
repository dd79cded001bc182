/*
 * Acts as a client for an external Sigma rule engine over gRPC. The constructor builds the client
 * and, before returning, sends the rule folder path and waits for the engine to compile the rules,
 * so the instance is usable only once that has succeeded. VerifyEventLog sends one XML event and
 * returns the engine's response as it is. Each call logs its failures and then rethrows them to
 * the caller.
 */
using Grpc.Core;
using bridaRex.AntiRansomware.Agent.Configuration.Detection;
using bridaRex.AntiRansomware.Agent.Protos;
using bridaRex.AntiRansomware.Agent.Services.Factories;
using Serilog;

namespace bridaRex.AntiRansomware.Agent.Detection.Verification
{
    public class SigmaRuleVerificationService
    {
        private static readonly ILogger _logger = Log.ForContext<SigmaRuleVerificationService>();
        private readonly SigmaEngineCommunicationRpc.SigmaEngineCommunicationRpcClient _sigmaEngineClient;

        public SigmaRuleVerificationService(SigmaVerificationServiceConfiguration configuration)
        {
            _sigmaEngineClient = new SigmaEngineCommunicationRpcClientFactory().CreateClient();
            // Blocks inside the constructor, and any failure propagates out of new, so no instance
            // is created.
            ConfigureRuleFolderPath(configuration.RulePath).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Check the log with predefined rules
        /// </summary>
        /// <param name="xmlString">The log data must be in XML format</param>
        public async Task<VerifyEventLogResponse> VerifyEventLog(string xmlString)
        {
            _logger.Information("Event log received.");

            var request = new VerifyEventLogRequest
            {
                EventLogData = xmlString
            };

            try
            {
                // The response is returned unchanged; the caller decides what counts as a match.
                return await _sigmaEngineClient.VerifyEventLogAsync(request);
            }
            catch (RpcException ex)
            {
                // For gRPC failures, only the status detail is logged; the bare throw keeps the
                // original stack trace.
                _logger.Error("gRPC error while sending event: " + ex.Status.Detail);
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error("Unexpected error while sending event: " + ex.Message);
                throw;
            }
        }

        // Method to fill the folder path
        private async Task<bool> ConfigureRuleFolderPath(string folderPath)
        {
            _logger.Information("Folder path received, configuring it accordingly.");

            var request = new RuleDirectoryRequest()
            {
                RuleDirectoryPath = folderPath
            };

            try
            {
                var response = await _sigmaEngineClient.SetRuleDirectoryAsync(request);
                // This exception is raised inside the try, so the general catch below logs it and
                // rethrows it.
                if (!response.Success) throw new Exception("Rules are not configured and compiled properly.");
                _logger.Information("Rules are compiled and ready to analyze log files.");
                // The method only returns true; every failure is reported by throwing.
                return true;
            }
            catch (RpcException ex)
            {
                _logger.Error("gRPC error while configuring rule folder path: " + ex.Status.Detail);
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error("Unexpected error while configuring rule folder path: " + ex.Message);
                throw;
            }
        }
    }
}
