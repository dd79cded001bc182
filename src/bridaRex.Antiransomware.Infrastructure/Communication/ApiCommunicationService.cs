/*
 * Sends the agent's file-protection calls to a REST API whose base URL is set once through Init.
 * Each call creates its own RestClient, adds a bearer token and reads the reply as a BaseResponse
 * wrapper. The upload describes the file as a ShieldedFile and sends its non-null properties as
 * query parameters next to the multipart file bytes. Errors go to the event-log logger. The upload
 * and unshield calls turn exceptions into a BaseResponse with Success false, the status call only
 * logs them, and the metadata update lets them reach its caller.
 */
using bridaRex.AntiRansomware.Agent;
using bridaRex.AntiRansomware.Agent.Configuration.Communication;
using bridaRex.AntiRansomware.Agent.Extensions;
using bridaRex.AntiRansomware.Agent.Models;
using Serilog;
using bridaRex.AntiRansomware.Agent.Entities;
using RestSharp;
using System.Net;

namespace bridaRex.Antiransomware.Infrastructure.Communication
{
    public static class ApiCommunicationService
    {
        /// <summary>
        /// Stores the configuration in the shared static field. Call it before any request method,
        /// because each of them reads configs.ApiUrl.
        /// </summary>
        public static void Init(ApiCommunicationServiceConfiguration configurations)
        {
            configs = configurations;
        }

        private static ApiCommunicationServiceConfiguration configs;

        public static async Task<BaseResponse<ShieldResponse>> SendFileBytesAsPostRequest(FileInfo fileInfo,
            byte[] fileBytes, string fileGuid, string token)
        {
            try
            {
                var client = new RestClient(configs.ApiUrl);
                
                var request = new RestRequest("/Shield", Method.Post);
                // Forces a multipart body, so the file part and any form data go out together as
                // multipart content.
                request.AlwaysMultipartFormData = true;
                request.AddHeader("Authorization", $"Bearer {token}");
                request.AddFile("file", fileBytes, fileInfo.Name);

                // Describes the upload with fixed values: Status 1 equals Status.Active, and the
                // engine and cipher strings match the enum names in BaseContract. For a 10-byte
                // file a.txt, FileName and FileDescription are "a.txt" and FileSize is 10.
                // DirectoryId stays null.
                var shieldedFile = new ShieldedFile()
                {
                    FileGuid = fileGuid,
                    FileName = fileInfo.Name,
                    FileDescription = fileInfo.Name,
                    Status = 1,
                    FilePath = fileInfo.FullName,
                    FileSize = fileInfo.Length,
                    CompressionEngine = "Brotli",
                    EncryptionType = "ChaCha20Poly1305",
                    CompressionLevel = "Optimal"
                };
                
                _logger.AsEventLog().Information("{File}", shieldedFile);
                // Adds each non-null ShieldedFile property as a query parameter, for example
                // FileSize=10. The null DirectoryId is skipped.
                FileSyncDataHelpers.FillRequest(ref request, shieldedFile);
                // Logs only non-header parameters, so the Authorization header with the token is
                // left out of the event log.
                _logger.AsEventLog().Information("{File}", request.Parameters.Where(p => p.Type != ParameterType.HttpHeader).ToList());
                
                var response = await client.ExecuteAsync<BaseResponse<ShieldResponse>>(request);

                // The null-conditional check logs only a parsed body that reports Success false. A
                // reply with no parsed Data is not logged here.
                if (response?.Data?.Success == false)
                    _logger.AsEventLog().Error("An error occurred backup in {MethodName} api error: {Content}", nameof(SendFileBytesAsPostRequest),
                        response?.Content);

                return response.Data;
            }
            catch (Exception ex)
            {
                _logger.AsEventLog().Error(ex, "An error occurred in {MethodName}", nameof(SendFileBytesAsPostRequest));
                // Returns a filled Data so callers can still read it: a fresh random Cid and the
                // full path as FileName, with the exception message.
                return new BaseResponse<ShieldResponse>()
                {
                    Data = new ShieldResponse()
                    {
                        Cid = Guid.NewGuid().ToString(),
                        FileName = fileInfo.FullName
                    },
                    Message = ex.Message,
                    Success = false
                };
            }
        }
        
        /// <summary>
        /// Posts to /File/Delete/{fileGuid} with no body. An exception becomes Success false with
        /// Data false.
        /// </summary>
        public static async Task<BaseResponse<bool>> SendUnshieldFilePostRequest(
            string fileGuid, string token)
        {
            try
            {
                var client = new RestClient(configs.ApiUrl);
                
                var request = new RestRequest($"/File/Delete/{fileGuid}", Method.Post);
                
                request.AddHeader("Authorization", $"Bearer {token}");
                var response = await client.ExecuteAsync<BaseResponse<bool>>(request);

                if (response?.Data?.Success == false)
                    _logger.AsEventLog().Error("An error occurred backup in {MethodName} api error: {Content}", nameof(SendUnshieldFilePostRequest),
                        response?.Content);

                return response.Data;
            }
            catch (Exception ex)
            {
                _logger.AsEventLog().Error(ex, "An error occurred in {MethodName}", nameof(SendUnshieldFilePostRequest));
                return new BaseResponse<bool>()
                {
                    Data = false,
                    Message = ex.Message,
                    Success = false
                };
            }
        }
        
        /// <summary>
        /// Runs synchronously and gets its own token from TokenEngine instead of taking one as a
        /// parameter. The response is discarded, so a logged exception is the only sign of failure.
        /// </summary>
        public static void SetEndPointStatus(bool status, long endPointId)
        {
            try
            {
                var client = new RestClient(configs.ApiUrl);
                
                var request = new RestRequest($"/endpoint/{endPointId}/status", Method.Post);
                var token = TokenEngine.GetToken();
                
                request.AddHeader("Authorization", $"Bearer {token}");
                // The body is an EndPointSetStatus object that carries the single EndPointStatus
                // flag.
                request.AddBody(new EndPointSetStatus(status));
                var response = client.Execute<BaseResponse<EndPointSetStatusResponse>>(request);
            }
            catch (Exception ex)
            {
                _logger.AsEventLog().Error(ex, "An error occurred in {MethodName}", nameof(SetEndPointStatus));
            }
        }
        /// <summary>
        /// The one logger shared by every method in this class, tagged with this class as its
        /// source context.
        /// </summary>
        private static readonly ILogger _logger =Log.ForContext(typeof(ApiCommunicationService)); 
        

        /// <summary>
        /// This method has no catch, so exceptions reach the caller. The finally block still
        /// disposes the client. It returns response.Data only when the HTTP call succeeded and
        /// Data.Success is true. Otherwise it returns a generic failure with no Data.
        /// </summary>
        public static async Task<BaseResponse<FileDto>> UpdateFileMetaDataAsPostRequestAsync(ShieldItemEntity item, string token)
        {
            var client = new RestClient(configs.ApiUrl);
            try
            {
                var request = new RestRequest("/File/UpdateMetaData", Method.Post);
                
                request.AddHeader("Authorization", $"Bearer {token}");
                // The anonymous object supplies the body property names FileGuid, FileName and
                // FullPath, copied from the entity.
                request.AddJsonBody(new {item.FileGuid, item.FileName, item.FullPath});

                var response = await client.ExecuteAsync<BaseResponse<FileDto>>(request);
                if (response.IsSuccessful)
                {
                    if (response.Data?.Success == true)
                        return response.Data;
                    
                    _logger.Error("An error occurred api request successful but returned failure. Response: {Content}", response.Content);
                }
                else
                {
                    _logger.Error("An error occurred in {MethodName}. StatusCode: {StatusCode}, ErrorMessage: {ErrorMessage}", 
                        nameof(UpdateFileMetaDataAsPostRequestAsync), response.StatusCode, response.ErrorMessage);
                }
                
                return new BaseResponse<FileDto>()
                {
                    Message = "An error occurred during the api request",
                    Success = false
                };
            }
            finally
            {
                client?.Dispose();
            }
        }
    }

    /// <summary>
    /// Request body for the endpoint status call in SetEndPointStatus.
    /// </summary>
    public class EndPointSetStatus
    {
        public bool EndPointStatus { get; set; }


        public EndPointSetStatus(bool status)
        {
            EndPointStatus = status;
        }
    }
}
