/*
 * Creates a layered tool window over a fixed screen rectangle that does not take activation, and
 * gives callers a GDI+ canvas that writes straight into a 32bpp premultiplied DIB section selected
 * into a memory DC. Callers draw through GetCanvas, often after ClearCanvas and optionally
 * followed by SetMinimumAlpha, then call PresentLayeredBitmap, which flushes GDI+ and hands the
 * memory DC to UpdateLayeredWindow. One static window procedure serves every instance: it looks
 * the handle up in a shared dictionary and forwards mouse moves, button presses and left releases
 * to the registered delegates. Dispose removes the instance from that dictionary, destroys the
 * window and frees the canvas, bitmap, DC and DIB in that order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Overlay;

/// <summary>
/// A native layered overlay window backed by a per-pixel-alpha 32bpp DIB section,
/// composited through UpdateLayeredWindow. Drawing goes through a GDI+
/// <see cref="Graphics"/> bound directly to that section. The window does not
/// take activation; mouse messages are forwarded to the registered handlers.
/// </summary>
internal sealed class OverlayWindow : IDisposable
{
    /// <summary>
    /// Registered once per process and used by every CreateWindowEx call in this class.
    /// </summary>
    private const string ClassName = "ElteNex.PieOverlay";
    private const int WsExLayered = 0x00080000;
    private const int WsExToolWindow = 0x00000080;
    // WS_EX_NOACTIVATE keeps the overlay from stealing focus.
    private const int WsExNoActivate = 0x08000000;
    private const int WmMouseActivate = 0x0021;
    private const int MaNoActivate = 3;
    private const int WmMouseMove = 0x0200;
    private const int WmLButtonDown = 0x0201;
    private const int WmLButtonUp = 0x0202;
    private const int WmRButtonDown = 0x0204;
    private const int WmMButtonDown = 0x0207;
    private const int IdcArrow = 32512;
    private const int SwShowNoActivate = 4;
    private const byte AcSrcAlpha = 1;

    /// <summary>
    /// Kept in a static field so the delegate whose function pointer is stored in the registered
    /// class stays reachable for the life of the process; if it were collected, the class would
    /// point at freed code.
    /// </summary>
    private static readonly WindowProcDelegate WndProcThunk = NativeWndProc;
    /// <summary>
    /// Lets the shared static window procedure find the instance for a handle; the entry is added
    /// only after CreateWindowEx returns, so messages sent during creation get default processing.
    /// </summary>
    private static readonly Dictionary<IntPtr, OverlayWindow> AppWindows = new();

    /// <summary>
    /// Set after the first registration, so later constructions skip RegisterClassEx.
    /// </summary>
    private static bool _classRegistered;

    /// <summary>
    /// Fixed at construction; its width and height also size the DIB section, so the surface always
    /// matches this rectangle.
    /// </summary>
    private readonly Rectangle _bounds;
    private IntPtr _handle;
    private IntPtr _memoryDc;
    private IntPtr _dib;
    /// <summary>
    /// Start of the DIB pixel memory, shared by the GDI+ bitmap and SetMinimumAlpha; zeroed on
    /// disposal.
    /// </summary>
    private IntPtr _dibBits;
    private IntPtr _previousBitmap;
    private Bitmap? _bitmap;
    private Graphics _graphics = null!;
    private Action<Point>? _mouseMoved;
    private Action<Point, MouseButtons>? _mouseDown;
    private Action<Point>? _mouseUp;

    public OverlayWindow(IntPtr owner, Rectangle bounds)
    {
        _bounds = bounds;
        EnsureClassRegistered();
        _handle = CreateWindowEx(
            WsExNoActivate | WsExLayered | WsExToolWindow,
            ClassName,
            string.Empty,
            unchecked((int)0x80000000),
            bounds.X,
            bounds.Y,
            bounds.Width,
            bounds.Height,
            owner,
            IntPtr.Zero,
            GetModuleHandle(null),
            IntPtr.Zero);
        if (_handle == IntPtr.Zero)
        {
            throw new InvalidOperationException(AppIdentity.WindowCreateFailed);
        }
        // Registered before the surface is built so the Dispose in the catch below also removes
        // this entry.
        AppWindows[_handle] = this;
        try
        {
            CreateSurface();
        }
        catch
        {
            // Destroys the already created window and frees any GDI objects made so far before the
            // exception propagates.
            Dispose();
            throw;
        }
    }

    public void AddMouseMove(Action<Point> handler)
    {
        // Handlers are multicast delegates: adding the same handler twice calls it twice, and
        // removing one that was never added changes nothing.
        _mouseMoved += handler;
    }

    public void RemoveMouseMove(Action<Point> handler)
    {
        _mouseMoved -= handler;
    }

    public void AddMouseDown(Action<Point, MouseButtons> handler)
    {
        _mouseDown += handler;
    }

    public void RemoveMouseDown(Action<Point, MouseButtons> handler)
    {
        _mouseDown -= handler;
    }

    public void AddLeftButtonUp(Action<Point> handler)
    {
        _mouseUp += handler;
    }

    public void RemoveLeftButtonUp(Action<Point> handler)
    {
        _mouseUp -= handler;
    }

    public void SetMouseCapture(bool capture)
    {
        if (capture)
        {
            // While captured, moves and the left release keep arriving even when the pointer
            // leaves the overlay, with coordinates that can be negative or beyond the bounds.
            SetCapture(_handle);
            return;
        }

        ReleaseCapture();
    }

    public Rectangle GetBounds()
    {
        return _bounds;
    }

    public Graphics GetCanvas()
    {
        return _graphics;
    }

    public void ClearCanvas()
    {
        // Alpha 1 rather than 0 because a per-pixel-alpha layered window gets no mouse input over
        // fully transparent pixels; black at alpha 1 is still valid premultiplied data and
        // practically invisible.
        _graphics.Clear(Color.FromArgb(1, 0, 0, 0));
    }

    /// <summary>
    /// Gives pixels in <paramref name="area"/> (overlay-local) that are still fully
    /// transparent the minimum alpha of 1.
    /// </summary>
    public void SetMinimumAlpha(Rectangle area)
    {
        // Clips to the surface in local coordinates; with bounds width 300, area (-20, 10, 50, 40)
        // becomes (0, 10, 30, 40).
        area.Intersect(new Rectangle(0, 0, _bounds.Width, _bounds.Height));
        if (area.Width <= 0 || area.Height <= 0 || _dibBits == IntPtr.Zero)
        {
            return;
        }

        // Pending GDI+ drawing must reach the DIB memory before rows are read, or the scan would
        // see stale pixels.
        _graphics.Flush(FlushIntention.Sync);
        var rowPixels = new int[area.Width];
        for (var y = area.Top; y < area.Bottom; y++)
        {
            // The negative header height makes rows top-down with a stride of width*4 bytes; width
            // 300, y 10 and left 5 give (10*300+5)*4 = 12020 bytes.
            IntPtr addr = IntPtr.Add(_dibBits, (y * _bounds.Width + area.Left) * 4);
            Marshal.Copy(addr, rowPixels, 0, rowPixels.Length);
            var dirty = false;
            for (var i = 0; i < rowPixels.Length; i++)
            {
                // Only the alpha byte is tested; such a pixel becomes black at alpha 1, and any
                // colour bits it held are dropped.
                if ((rowPixels[i] & unchecked((int)0xFF000000)) == 0)
                {
                    rowPixels[i] = 0x01000000;
                    dirty = true;
                }
            }

            // Rows with no fully transparent pixel are not written back.
            if (dirty)
            {
                Marshal.Copy(rowPixels, 0, addr, rowPixels.Length);
            }
        }
    }

    /// <summary>
    /// Composites whatever has been drawn to the canvas into the overlay with
    /// per-pixel alpha, and shows the window without activating it if hidden.
    /// </summary>
    public void PresentLayeredBitmap()
    {
        // UpdateLayeredWindow reads the bitmap in the memory DC, so queued GDI+ drawing has to be
        // flushed into it first.
        _graphics.Flush(FlushIntention.Sync);

        // The window is placed at the bounds origin with the bounds size, and the zero source
        // point takes the surface from its top-left corner.
        var topLeft = new NativePoint          { X = _bounds.X, Y = _bounds.Y };
        var size = new NativeSize              { Width = _bounds.Width, Height = _bounds.Height };
        var zeroPoint = default(NativePoint);
        // Constant alpha 255 leaves opacity entirely to each pixel; AcSrcAlpha marks the source as
        // carrying per-pixel alpha, matching the premultiplied pixel format of the canvas.
        var blend = new BlendFunction
        {
            BlendOp             = 0,
            BlendFlags          = 0,
            SourceConstantAlpha = 255,
            AlphaFormat         = AcSrcAlpha,
        };
        UpdateLayeredWindow(
            _handle,
            IntPtr.Zero,
            ref topLeft,
            ref size,
            _memoryDc,
            ref zeroPoint,
            0,
            ref blend,
            2);

        // Shown with the no-activate command only when hidden, so repeated presents do not re-show
        // the window or take focus.
        if (!IsWindowVisible(_handle))
        {
            ShowWindow(_handle, SwShowNoActivate);
        }
    }

    public void Dispose()
    {
        // Each handle is zeroed after release, so a second Dispose, including the one after a
        // failed constructor, releases nothing twice.
        if (_handle != IntPtr.Zero)
        {
            AppWindows.Remove(_handle);
            DestroyWindow(_handle);
            _handle = IntPtr.Zero;
        }

        // Graphics and Bitmap go first because they address the section's memory, which
        // DeleteObject frees below.
        Graphics? graphics = _graphics;
        _graphics = null!;
        graphics?.Dispose();

        _bitmap?.Dispose();
        _bitmap = null;

        if (_memoryDc != IntPtr.Zero)
        {
            // Selecting the previous bitmap back takes the DIB out of the DC before the DC and
            // then the DIB are deleted.
            SelectObject(_memoryDc, _previousBitmap);
            DeleteDC(_memoryDc);
            _memoryDc = IntPtr.Zero;
        }

        if (_dib != IntPtr.Zero)
        {
            DeleteObject(_dib);
            _dibBits = IntPtr.Zero;
            _dib     = IntPtr.Zero;
        }
    }

    private void CreateSurface()
    {
        var bitmapInfo = new BitmapInfoHeader
        {
            HeaderSize  = Marshal.SizeOf(typeof(BitmapInfoHeader)),
            ImageWidth  = _bounds.Width,
            ImageHeight = -_bounds.Height,
            Planes      = 1,
            BitCount    = 32,
            Compression = 0,
        };

        // The DIB is created against and selected into this memory DC, which is what
        // UpdateLayeredWindow reads from.
        _memoryDc = CreateCompatibleDC(IntPtr.Zero);
        _dib = CreateDIBSection(_memoryDc, ref bitmapInfo, 0, out IntPtr bits, IntPtr.Zero, 0);
        _dibBits = bits;
        if (_dib == IntPtr.Zero)
        {
            throw new InvalidOperationException(AppIdentity.GdiSurfaceFailed);
        }

        _previousBitmap = SelectObject(_memoryDc, _dib);

        // Bind the pre-multiplied 32bpp section directly so Graphics draws straight
        // into its memory with per-pixel alpha.
        _bitmap = new Bitmap(
            _bounds.Width,
            _bounds.Height,
            _bounds.Width * 4,
            PixelFormat.Format32bppPArgb,
            bits);
        // Smoothing, text and pixel-offset settings below apply to all later drawing; GetCanvas
        // returns this same object, so changes a caller makes persist across frames.
        _graphics = Graphics.FromImage(_bitmap);
        _graphics.SmoothingMode     = SmoothingMode.AntiAlias;
        _graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
        _graphics.PixelOffsetMode   = PixelOffsetMode.Half;
    }

    private static void EnsureClassRegistered()
    {
        if (_classRegistered)
        {
            return;
        }

        // Only size, procedure, module, arrow cursor and name are set; other fields stay zero.
        var info = new WindowClass
        {
            Size      = Marshal.SizeOf(typeof(WindowClass)),
            WndProc   = Marshal.GetFunctionPointerForDelegate(WndProcThunk),
            Instance  = GetModuleHandle(null),
            Cursor    = LoadCursor(IntPtr.Zero, IdcArrow),
            ClassName = ClassName
        };
        RegisterClassEx(ref info);
        _classRegistered = true;
    }

    private static IntPtr NativeWndProc(IntPtr windowHandle, int message, IntPtr wParam, IntPtr lParam)
    {
        // Answered before the dictionary lookup, so clicks never activate any window of this
        // class.
        if (message == WmMouseActivate)
        {
            return new IntPtr(MaNoActivate);
        }

        // Handles not in the map, such as during creation or after Dispose, get default
        // processing.
        if (!AppWindows.TryGetValue(windowHandle, out OverlayWindow? window))
        {
            return DefWindowProc(windowHandle, message, wParam, lParam);
        }

        // Handler exceptions are logged instead of unwinding through the native callback; the
        // message then falls through to DefWindowProc, while handled messages return zero.
        try
        {
            switch (message)
            {
                case WmMouseMove:
                    window._mouseMoved?.Invoke(GetPoint(lParam));
                    return IntPtr.Zero;

                case WmLButtonDown:
                    window._mouseDown?.Invoke(GetPoint(lParam), MouseButtons.Left);
                    return IntPtr.Zero;

                case WmRButtonDown:
                    window._mouseDown?.Invoke(GetPoint(lParam), MouseButtons.Right);
                    return IntPtr.Zero;

                case WmMButtonDown:
                    window._mouseDown?.Invoke(GetPoint(lParam), MouseButtons.Middle);
                    return IntPtr.Zero;

                case WmLButtonUp:
                    window._mouseUp?.Invoke(GetPoint(lParam));
                    return IntPtr.Zero;
            }
        }
        catch (Exception exception)
        {
            global::App.Dialogs.Logger.LogException(exception);
        }

        return DefWindowProc(windowHandle, message, wParam, lParam);
    }

    private static Point GetPoint(IntPtr lParam)
    {
        var value = lParam.ToInt64();

        // X is the low word and Y the next; casting each to short keeps the sign, so while
        // captured a pointer left of the overlay reports 0xFFFB as -5.
        return new Point((short)(value & 0xffff), (short)((value >> 16) & 0xffff));
    }

    private struct NativePoint
    {
        public int X;

        public int Y;
    }

    private delegate IntPtr WindowProcDelegate(IntPtr windowHandle, int message, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Mirrors WNDCLASSEX field for field; the Unicode CharSet marshals the two string fields as
    /// UTF-16 pointers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WindowClass
    {
        public int Size;
        public int Style;
        public IntPtr WndProc;
        public int ClsExtra;
        public int WndExtra;
        public IntPtr Instance;
        public IntPtr Icon;
        public IntPtr Cursor;
        public IntPtr Background;
        public string MenuName;
        public string ClassName;
        public IntPtr SmallIcon;
    }

    private struct NativeSize
    {
        public int Width;

        public int Height;
    }

    /// <summary>
    /// Pack 1 keeps the four bytes contiguous, as the native blend structure expects.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct BlendFunction
    {
        public byte BlendOp;

        public byte BlendFlags;

        public byte SourceConstantAlpha;

        public byte AlphaFormat;
    }

    /// <summary>
    /// Mirrors BITMAPINFOHEADER; CreateDIBSection takes it where a BITMAPINFO is expected, as a
    /// 32bpp section needs no colour table.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct BitmapInfoHeader
    {
        public int HeaderSize;

        public int ImageWidth;

        public int ImageHeight;

        public short Planes;

        public short BitCount;

        public int Compression;

        public int SizeImage;

        public int XPelsPerMeter;

        public int YPelsPerMeter;

        public int ColorsUsed;

        public int ColorsImportant;
    }

    /// <summary>
    /// The Unicode CharSet makes the marshaller bind the wide-character export for these user32
    /// calls.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "RegisterClassEx")]
    private static extern ushort RegisterClassEx(ref WindowClass @class);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CreateWindowEx")]
    private static extern IntPtr CreateWindowEx(
        int extendedStyle,
        string className,
        string windowName,
        int style,
        int x,
        int y,
        int width,
        int height,
        IntPtr parent,
        IntPtr menu,
        IntPtr instance,
        IntPtr parameter);

    [DllImport("user32.dll", EntryPoint = "DestroyWindow")]
    private static extern bool DestroyWindow(IntPtr handle);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "DefWindowProc")]
    private static extern IntPtr DefWindowProc(
        IntPtr windowHandle,
        int message,
        IntPtr wParam,
        IntPtr lParam);

    [DllImport("user32.dll", EntryPoint = "ShowWindow")]
    private static extern bool ShowWindow(IntPtr handle, int command);

    [DllImport("user32.dll", EntryPoint = "IsWindowVisible")]
    private static extern bool IsWindowVisible(IntPtr handle);

    [DllImport("user32.dll", EntryPoint = "SetCapture")]
    private static extern IntPtr SetCapture(IntPtr handle);

    [DllImport("user32.dll", EntryPoint = "ReleaseCapture")]
    private static extern bool ReleaseCapture();

    [DllImport("user32.dll", EntryPoint = "UpdateLayeredWindow", SetLastError = true)]
    private static extern bool UpdateLayeredWindow(
        IntPtr windowHandle,
        IntPtr screenDc,
        ref NativePoint position,
        ref NativeSize size,
        IntPtr memoryDc,
        ref NativePoint sourcePosition,
        int colorKey,
        ref BlendFunction blend,
        int flags);

    [DllImport("user32.dll", EntryPoint = "LoadCursor")]
    private static extern IntPtr LoadCursor(IntPtr instance, int cursor);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetModuleHandle")]
    private static extern IntPtr GetModuleHandle(string? name);

    [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC")]
    private static extern IntPtr CreateCompatibleDC(IntPtr handle);

    [DllImport("gdi32.dll", EntryPoint = "DeleteDC")]
    private static extern bool DeleteDC(IntPtr handle);

    [DllImport("gdi32.dll", EntryPoint = "SelectObject")]
    private static extern IntPtr SelectObject(IntPtr dc, IntPtr gdiObject);

    [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
    private static extern bool DeleteObject(IntPtr gdiObject);

    /// <summary>
    /// The bits out-parameter receives the pixel memory owned by the section; it stays valid until
    /// DeleteObject frees the DIB.
    /// </summary>
    [DllImport("gdi32.dll", EntryPoint = "CreateDIBSection")]
    private static extern IntPtr CreateDIBSection(
        IntPtr dc,
        ref BitmapInfoHeader dataInfo,
        uint colorUsage,
        out IntPtr bits,
        IntPtr fileMappingObject,
        uint offset);
}
