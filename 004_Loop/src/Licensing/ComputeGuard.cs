/*
 * Decides whether a long computation may keep running, stopping it on a per-instance time limit or
 * on a cancel request shared by every live instance. Construction starts the clock and, when no
 * other instance is alive, clears the shared request; Dispose lowers the live count. Call
 * CanContinue repeatedly during the work; after it returns false, StopReason says why.
 */
using System;
using System.Diagnostics;
using Grasshopper.Kernel;

namespace Licensing {
    internal sealed class ComputeGuard : IDisposable {
        private static volatile bool s_requested;
        private static bool s_keyboardUnavailable;
        private static int s_activeSessions;

        private readonly GH_Document _document;
        private readonly long _timeoutMilliseconds;
        private readonly Stopwatch _stopwatch;
        private bool _disposed;
        private string _reason;

        public ComputeGuard(GH_Document document, long timeoutMilliseconds) {
            _document = document;
            _timeoutMilliseconds = timeoutMilliseconds;
            _stopwatch = Stopwatch.StartNew();
            // Only the first of overlapping sessions clears the request, so a cancel raised during
            // an outer session still stops nested ones.
            if (s_activeSessions++ == 0) s_requested = false;
        }

        public TimeSpan Elapsed => _stopwatch.Elapsed;
        public string StopReason { get => _reason; private set => _reason = value; }

        public void Dispose() {
            if (_disposed) return;
            _disposed = true;
            s_activeSessions = Math.Max(0, s_activeSessions - 1);
        }

        public static void HandleCancel(object sender, EventArgs e) => s_requested = true;

        public bool CanContinue() {
            if (_timeoutMilliseconds > 0 && _stopwatch.ElapsedMilliseconds > _timeoutMilliseconds) {
                StopReason = "Timeout (" + _timeoutMilliseconds + " ms) にて中断した";
                return false;
            }
            // A document abort or Esc press is latched into the shared flag so that other live
            // guards stop too.
            if (s_requested || _document?.AbortRequested == true || IsEscapeDown()) {
                s_requested = true;
                StopReason = "ESC キーにより中断した";
                return false;
            }
            return true;
        }

        private static bool IsEscapeDown() {
            if (s_keyboardUnavailable) return false;
            try {
                return GH_Document.IsEscapeKeyDown();
            } catch (Exception) {
                // After one failure the keyboard is never polled again; only the flag and document
                // abort can cancel.
                s_keyboardUnavailable = true;
                return false;
            }
        }
    }
}
