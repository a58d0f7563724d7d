/*
 * Posts lease requests to the license server as JSON and always returns a LeaseResponse instead of
 * throwing. Each public call fills a LeaseRequest with the current machine id and passes it with
 * an endpoint path to Send. Send maps every kind of failure to a result: a missing base address, a
 * body that cannot be parsed, and network or timeout exceptions. It marks 5xx and 429 replies as
 * retryable, so callers can keep a stored lease after such a failure.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using App.Localization;

namespace App.Dialogs
{
    internal sealed class LicenseClient
    {
        /// <summary>
        /// One shared client with a 15 second timeout, used for every request.
        /// </summary>
        internal static readonly HttpClient Http = CreateHttpClient();
        private readonly string baseUrl;

        /// <summary>
        /// A null url falls back to a table string, and trailing slashes are trimmed before paths
        /// are appended.
        /// </summary>
        public LicenseClient(string url) => baseUrl = (url ?? StringTable.GetString5()).TrimEnd('/');

        private static HttpClient CreateHttpClient() => new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        public Task<LeaseResponse> Activate(string key) => Send(StringTable.GetString68(),
            new LeaseRequest { Key = key, Machine = MachineId.Current(), Name = MachineId.MachineName() });
        
        
        public Task<LeaseResponse> Validate(string key) => Send(StringTable.GetString69(),
            new LeaseRequest { Key = key, Machine = MachineId.Current() });
        
        
        public Task<LeaseResponse> Release(string key) => Send(StringTable.GetString70(),
            new LeaseRequest { Key = key, Machine = MachineId.Current() });


        /// <summary>
        /// Sends no key, only machine id and name.
        /// </summary>
        public Task<LeaseResponse> Refresh() => Send(StringTable.GetString28(),
            new LeaseRequest { Machine = MachineId.Current(), Name = MachineId.MachineName() });

        private async Task<LeaseResponse> Send(string path, LeaseRequest request)
        {
            // Fails early without touching the network and returns a retryable error.
            if (string.IsNullOrEmpty(baseUrl))
                return LeaseResponse.ErrorResult(StringTable.GetString150());

            try
            {
                var content = new StringContent(JsonHelper.Serialize(request), Encoding.UTF8, StringTable.GetString151());
                HttpResponseMessage response = await Http
                    .PostAsync(baseUrl + StringTable.GetString152() + path, content).ConfigureAwait(false);
                try
                {
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    LeaseResponse result = null;
                    try
                    {
                        result = JsonHelper.Deserialize<LeaseResponse>(body);
                    }

                    catch (Exception)
                    {
                    }

                    // Failure results are kept only when they carry an error code. A non-JSON
                    // body, or a failure with no error code, becomes a generic retryable error
                    // that includes the HTTP status.
                    if (result == null || (!result.Ok && string.IsNullOrEmpty(result.Error)))
                        return LeaseResponse.ErrorResult(StringTable.GetString153() + (int)response.StatusCode + StringTable.GetString154());

                    var status = (int)response.StatusCode;
                    // A parsed reply from a 5xx or 429 status is kept but marked retryable, even
                    // when Ok is set.
                    if (status >= 500 || status == 429)
                        result.Retryable = true;

                    return result;
                }

                finally
                {
                    if (response != null)
                        ((IDisposable)response).Dispose();
                }
            }

            catch (Exception ex)
            {
                // Prefers the inner exception's message, which usually carries the network cause
                // when HttpClient wraps an error.
                return LeaseResponse.ErrorResult(StringTable.GetString155() + (ex.InnerException?.Message ?? ex.Message));
            }
        }
    }
}
