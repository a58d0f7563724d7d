/*
 * Works out the local license status and keeps the stored lease in step with the license server.
 * CurrentStatus evaluates the lease read from LeaseStorage against the clock and machine id, and
 * caches the result for about two seconds. The async methods call LicenseClient, check any
 * returned lease with LoadValidLicense, and write changes through UpdateStore. UpdateStore does a
 * read-modify-write under the same lock as the cache and clears the cached state, so the next read
 * re-evaluates. A background check validates the stored key at most from one process at a time,
 * guarded by a named mutex.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Localization;

namespace App.Dialogs
{
    internal static class LicenseManager
    {
        private const string ProductSlug = "vendor-product";

        private const long OneDaySeconds = 24 * 60 * 60;
        private const long RevalidateSeconds = 24 * 60 * 60;
        private const long ClockSkewSeconds = 24 * 60 * 60;
        public const string ServerUrl = "https://license.vendor.example";
        public const long CutoffUnixTime = 1792713600L;
        /// <summary>
        /// Status cache and the time in Unix seconds when it was filled; both are guarded by sync.
        /// </summary>
        private static LicenseState cachedState;
        private static long cachedAt;
        private static readonly object sync = new object();
        
        
        private static string PublicKey => Digests.A();
        
        
        private static long UnixNow() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        
        public static string ActivationUrl => StringTable.GetString31().TrimEnd('/') + StringTable.GetString32();
        
        
        public static string ValidationUrl => StringTable.GetString31().TrimEnd('/') + StringTable.GetString33();
        
        public static LicenseState CurrentStatus
        {
            get
            {
                lock (sync)
                {
                    long now = UnixNow();
                    // Recomputes when nothing is cached, when two or more seconds have passed, or
                    // when the clock has moved backwards since caching.
                    if (cachedState == null || now - cachedAt >= 2L || now < cachedAt)
                    {
                        cachedState = LicenseCheck.IsLicensed()
                            ? Evaluate(LeaseStorage.Read(), now)
                            : WithStatus(new LicenseState(), Channel.Quaternary, StringTable.GetString34());
                        cachedAt = now;
                    }

                    return cachedState;
                }
            }
        }

        public static bool IsLicensed => CurrentStatus.IsActive;

        public static void ResetCache()
        {
            lock (sync)
                cachedState = null;
            
        }

        /// <summary>
        /// Maps a stored lease to a Channel status and a user message. It does no network calls,
        /// and the order of checks decides which message wins.
        /// </summary>
        public static LicenseState Evaluate(LicenseLease store, long now)
        {
            LicenseState state = new LicenseState
            {
                StoredKey = store.Key
            };
            if (string.IsNullOrEmpty(store.Lease))
            {
                // With no lease, a trial whose end has passed wins only when no key is stored. A
                // recorded server problem comes next, and otherwise the status is Primary.
                if (store.TrialEnd > 0L && store.TrialEnd <= now && string.IsNullOrEmpty(store.Key))
                    return WithStatus(state, Channel.SecondaryAlt, StringTable.GetString35() + FormatDate(store.TrialEnd) + StringTable.GetString36());
                if (!string.IsNullOrEmpty(store.Problem))
                    return WithStatus(state, Channel.Tertiary, store.Problem);
                return WithStatus(state, Channel.Primary, StringTable.GetString37());
            }

            LicenseInfo license = LicenseToken.ParseLicense(store.Lease, PublicKey);
            state.License = license;
            // A null result covers a bad signature, a bad format or unparseable JSON, as well as a
            // lease for another product.
            if (license == null || !string.Equals(license.Product, StringTable.GetString38(), StringComparison.Ordinal))
                return WithStatus(state, Channel.Quaternary, StringTable.GetString39());
            if (!string.Equals(license.MachineId, MachineId.Current(), StringComparison.Ordinal))
                return WithStatus(state, Channel.Quaternary, StringTable.GetString40());
            // Allows a lease issued up to one day ahead of the local clock, to tolerate clock
            // skew. Anything issued further ahead is rejected.
            if (now < license.IssuedAt - 24 * 60 * 60)
                return WithStatus(state, Channel.Quaternary, StringTable.GetString41());
            // An expired lease is never active. The message depends on the kind and on whether
            // EndsAt has also passed.
            if (now >= license.ExpiresAt)
            {
                if (license.IsKindValid())
                    return WithStatus(state, Channel.SecondaryAlt, StringTable.GetString35() + FormatDate(license.EndsAt) + StringTable.GetString36());
                if (license.EndsAt > 0L && now >= license.EndsAt)
                    return WithStatus(state, Channel.Tertiary, StringTable.GetString42() + FormatDate(license.EndsAt) + StringTable.GetString43());
                return WithStatus(state, Channel.Tertiary, StringTable.GetString44());
            }

            string detail;
            // This kind of lease is still active (Secondary), but updates dated before
            // CutoffUnixTime get a message that shows both dates.
            if (string.Equals(license.Kind, StringTable.GetString45(), StringComparison.Ordinal) && license.UpdatedAt > 0L && CutoffUnixTime > license.UpdatedAt)
                return WithStatus(state, Channel.Secondary, StringTable.GetString46() + FormatDate(CutoffUnixTime) + StringTable.GetString47() + FormatDate(license.UpdatedAt) + StringTable.GetString48() + StringTable.GetString49());
            if (license.IsKindValid())
            {
                // Rounds up the days remaining after taking off one hour, with a minimum of 1. For
                // example, 100000 s left gives (96400 + 86399) / 86400 = 2, while 90000 s gives
                // (86400 + 86399) / 86400 = 1.
                long days = Math.Max(1L, ((license.EndsAt - now) - 60L * 60 + 24 * 60 * 60 - 1L) / (24 * 60 * 60));
                return WithStatus(state, Channel.PrimaryAlt,
                    StringTable.GetString50() + days + StringTable.GetString51() + (days == 1L ? StringTable.GetString5() : StringTable.GetString52()) + StringTable.GetString53());
            }

            // Every remaining case is Secondary, which counts as active. Only the detail text
            // differs by kind and by EndsAt.
            if (!string.Equals(license.Kind, StringTable.GetString45(), StringComparison.Ordinal))
            {
                if (license.EndsAt > 0L && now >= license.EndsAt)
                    detail = StringTable.GetString56() + FormatDate(license.EndsAt) + StringTable.GetString57() + FormatDate(license.ExpiresAt) + StringTable.GetString43();
                else if (license.EndsAt > 0L)
                    detail = StringTable.GetString55() + FormatDate(license.EndsAt) + StringTable.GetString36();
                else
                    detail = StringTable.GetString54();
            }
            else
            {
                detail = license.UpdatedAt > 0L ? StringTable.GetString59() + FormatDate(license.UpdatedAt) + StringTable.GetString36() : StringTable.GetString58();
            }

            return WithStatus(state, Channel.Secondary, StringTable.GetString60() + license.Email + StringTable.GetString48() + detail);
        }

        private static LicenseState WithStatus(LicenseState state, Channel status, string message)
        {
            state.Status = status;
            state.Message = message;
            return state;
        }

        /// <summary>
        /// Converts Unix seconds to local time and formats it with the table's format string.
        /// </summary>
        public static string FormatDate(long unixTime)
        {
            DateTimeOffset date = DateTimeOffset.FromUnixTimeSeconds(unixTime);
            date = date.ToLocalTime();
            return date.ToString(StringTable.GetString61());
        }

        /// <summary>
        /// Accepts a lease only if its signature, product and machine match, and only if ExpiresAt
        /// is later than IssuedAt.
        /// </summary>
        internal static LicenseInfo LoadValidLicense(string lease, string key)
        {
            LicenseInfo license = LicenseToken.ParseLicense(lease, PublicKey);
            if (license == null ||
                !string.Equals(license.Product, StringTable.GetString38(), StringComparison.Ordinal) ||
                !string.Equals(license.MachineId, MachineId.Current(), StringComparison.Ordinal) ||
                license.ExpiresAt <= license.IssuedAt)
                return null;

            // With no key, only a lease whose kind passes IsKindValid is accepted. With a key,
            // that kind is refused, and the lease's key must equal the normalized key.
            return !(key == null
                ? license.IsKindValid()
                : !license.IsKindValid() && string.Equals(license.Key, NormalizeKey(key), StringComparison.Ordinal))
                ? null
                : license;
        }

        public static string NormalizeKey(string key)
        {
            return new string((key ?? StringTable.GetString5()).ToUpperInvariant()
                .Replace('O', '0')
                .Replace('I', '1')
                .Replace('L', '1')
                .Where(c => !char.IsWhiteSpace(c))
                .ToArray());
        }

        private static LeaseResponse InvalidLeaseResponse() => new LeaseResponse
        {
            Error = StringTable.GetString62(),
            Message = StringTable.GetString63()
        };

        /// <summary>
        /// Always records the check time. A success replaces the lease and clears the problem. Only
        /// a non-retryable error from TerminalErrors drops the lease and stores the server message,
        /// and any other failure keeps the current lease.
        /// </summary>
        internal static void ApplyResponse(LicenseLease store, LeaseResponse response, long now)
        {
            store.Checked = now;
            if (response.Ok)
            {
                store.Lease = response.Lease;
                store.Problem = null;
            }
            else if (!response.Retryable && Array.IndexOf(TerminalErrors, response.Error) >= 0)
            {
                store.Lease = null;
                store.Problem = response.Message;
            }
        }

        private static readonly string[] TerminalErrors = new[]
        {
            StringTable.GetString64(), StringTable.GetString65(), StringTable.GetString66()
        };

        private static LicenseClient Client => new LicenseClient(StringTable.GetString31());

        public static async Task<LeaseResponse> ActivateAsync(string key)
        {
            key = (key ?? StringTable.GetString5()).Trim();
            LeaseResponse response = await Client.Activate(key).ConfigureAwait(false);
            if (!response.Ok) return response;

            // A lease for the wrong kind or key is refused, and nothing is stored.
            LicenseInfo license = LoadValidLicense(response.Lease, key);
            if (license == null) return InvalidLeaseResponse();

            // Stores the license's own key instead of the typed text.
            UpdateStore(store =>
            {
                store.Key = license.Key;
                store.Lease = response.Lease;
                store.Problem = null;
                store.Checked = UnixNow();
            });
            return response;
        }

        public static async Task<LeaseResponse> RefreshAsync()
        {
            LeaseResponse response = await Client.Refresh().ConfigureAwait(false);
            // An Ok reply whose lease fails LoadValidLicense is replaced by a local invalid-lease
            // error.
            if (response.Ok && LoadValidLicense(response.Lease, null) == null)
                return InvalidLeaseResponse();

            if (response.Ok)
            {
                // Clears any stored key and stores the keyless lease with the server's end time.
                UpdateStore(store =>
                {
                    store.Key = null;
                    store.Lease = response.Lease;
                    store.TrialEnd = response.End;
                    store.Problem = null;
                    store.Checked = UnixNow();
                });
            }
            else if (response.Error == StringTable.GetString149())
            {
                // Only for this one error code. The end time is updated, and the lease is dropped
                // only when no key is stored.
                UpdateStore(store =>
                {
                    store.TrialEnd = response.End;
                    if (store.Key == null)
                        store.Lease = null;
                });
            }

            return response;
        }

        
        public static async Task<LeaseResponse> ReleaseAsync()
        {
            LicenseLease current = LeaseStorage.Read();
            // With no stored key there is nothing to release, so it reports success without a
            // network call.
            if (string.IsNullOrEmpty(current.Key)) return new LeaseResponse { Ok = true };

            LeaseResponse response = await Client.Release(current.Key).ConfigureAwait(false);
            // The local key and lease are also cleared on this specific error code; TrialEnd is
            // left unchanged.
            if (response.Ok || response.Error == StringTable.GetString147())
                UpdateStore(ClearStoreFields);
            return response;
        }

        
        public static async Task<LeaseResponse> ValidateAsync()
        {
            LicenseLease current = LeaseStorage.Read();
            if (string.IsNullOrEmpty(current.Key))
                return new LeaseResponse { Ok = true };

            LeaseResponse response = await Client.Validate(current.Key).ConfigureAwait(false);
            // A reply that is Ok but carries a lease for another key, kind or machine is treated
            // as an invalid lease.
            if (response.Ok && LoadValidLicense(response.Lease, current.Key) == null)
                response = InvalidLeaseResponse();
            if (response.Error == StringTable.GetString147())
                response.Message = StringTable.GetString148();

            UpdateStore(store =>
            {
                // Applies the result only if the stored key has not changed during the awaited
                // request.
                if (store.Key == current.Key)
                    ApplyResponse(store, response, UnixNow());
            });

            return response;
        }

        /// <summary>
        /// Runs without blocking the caller, and the returned task is not observed.
        /// </summary>
        public static void StartBackgroundCheck()
        {
            Task.Run(RunBackgroundCheck);
        }

        private static void RunBackgroundCheck()
        {
            Mutex mutex = null;
            bool owned = false;
            try
            {
                // A named system mutex lets only one process run the check at a time.
                mutex = new Mutex(false, StringTable.GetString146());

                try
                {
                    // Zero timeout: if another process holds the mutex, this one gives up at once.
                    owned = mutex.WaitOne(0);
                }
                catch (AbandonedMutexException)
                {
                    // A mutex left by a process that exited is still acquired and counts as owned.
                    owned = true;
                }

                if (!owned)
                    return;

                LicenseLease store = LeaseStorage.Read();
                if (string.IsNullOrEmpty(store.Key))
                    return;

                long now = UnixNow();
                LicenseInfo license = LicenseToken.ParseLicense(store.Lease, PublicKey);
                // Skips the network when the lease parses, was issued under a day ago and has not
                // expired, or when the last check was less than an hour ago.
                if ((license != null && now - license.IssuedAt < 24 * 60 * 60 && now < license.ExpiresAt) || now - store.Checked < 60L * 60)
                    return;

                ValidateAsync().GetAwaiter().GetResult();
            }

            catch (Exception)
            {
            }

            finally
            {
                // Releases the mutex only when this thread acquired it.
                if (owned)
                    mutex.ReleaseMutex();
                mutex?.Dispose();
            }
        }

        private static void ClearStoreFields(LicenseLease store)
        {
            store.Key = null;
            store.Lease = null;
            store.Problem = null;
        }

        /// <summary>
        /// Holds sync across the read, update and write, so concurrent updates do not overwrite
        /// each other.
        /// </summary>
        private static void UpdateStore(Action<LicenseLease> update)
        {
            lock (sync)
            {
                LicenseLease store = LeaseStorage.Read();
                update(store);
                LeaseStorage.Write(store);
                // Clears the cached status so that CurrentStatus re-evaluates the new store.
                cachedState = null;
            }
        }
    }
}
