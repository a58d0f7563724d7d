/*
 * Stand-in for the Win32 entry points (user32, gdi32, kernel32) that the pie menu's overlay window calls, for machines
 * without Windows; Alravio.dll.config maps those libraries here. A window is a record of its class's window procedure,
 * its bounds and its visibility; when ALRAVIO_OVERLAY_FRAMES names a folder, each frame UpdateLayeredWindow shows is
 * written there as overlay.png (the last one stays) for a person to look at. A DIB section is real memory that
 * GDI+ draws into. Nothing reaches the screen: SendMessage (the one entry point beyond the overlay's own) hands a message
 * to the window's procedure, as a test or a driver sends mouse messages.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef intptr_t (*WindowProc)(void *window, int32_t message, intptr_t wParam, intptr_t lParam);

typedef struct
{
    int32_t size, style;
    WindowProc proc;
    int32_t classExtra, windowExtra;
    void *instance, *icon, *cursor, *background;
    const uint16_t *menuName, *className;
    void *smallIcon;
} WindowClass;

typedef struct
{
    int32_t headerSize, width, height;
    int16_t planes, bitCount;
    int32_t compression, sizeImage, xPelsPerMeter, yPelsPerMeter, colorsUsed, colorsImportant;
} BitmapInfoHeader;

typedef struct { int32_t x, y; } NativePoint;
typedef struct { int32_t width, height; } NativeSize;
typedef struct { int32_t width, height; uint32_t *bits; } Dib;
typedef struct { Dib *selected; } Dc;
typedef struct { WindowProc proc; int32_t x, y, width, height, visible; } Window;

enum { MaxClasses = 8, MaxName = 64 };
static struct { uint16_t name[MaxName]; WindowProc proc; } classes[MaxClasses];
static int classCount;
static Window *capture;
static char module; /* its address is the module handle */

static int SameName(const uint16_t *a, const uint16_t *b)
{
    int i = 0;
    while (i < MaxName - 1 && a[i] && a[i] == b[i]) i++;
    return a[i] == b[i] || i == MaxName - 1;
}

uint16_t RegisterClassEx(const WindowClass *windowClass)
{
    if (classCount == MaxClasses || !windowClass->className) return 0;
    int i = 0;
    for (; i < MaxName - 1 && windowClass->className[i]; i++) classes[classCount].name[i] = windowClass->className[i];
    classes[classCount].name[i] = 0;
    classes[classCount].proc = windowClass->proc;
    return (uint16_t)++classCount;
}

void *CreateWindowEx(int32_t extendedStyle, const uint16_t *className, const uint16_t *windowName, int32_t style,
                     int32_t x, int32_t y, int32_t width, int32_t height, void *parent, void *menu, void *instance, void *parameter)
{
    for (int i = 0; i < classCount; i++)
    {
        if (!SameName(classes[i].name, className)) continue;
        Window *window = calloc(1, sizeof(Window));
        if (!window) return NULL;
        window->proc = classes[i].proc;
        window->x = x; window->y = y; window->width = width; window->height = height;
        return window;
    }
    return NULL;
}

int32_t DestroyWindow(Window *window)
{
    if (!window) return 0;
    if (capture == window) capture = NULL;
    free(window);
    return 1;
}

intptr_t DefWindowProc(void *window, int32_t message, intptr_t wParam, intptr_t lParam) { return 0; }

int32_t ShowWindow(Window *window, int32_t command)
{
    int32_t was = window->visible;
    window->visible = command != 0;
    return was;
}

int32_t IsWindowVisible(const Window *window) { return window && window->visible; }

void *SetCapture(Window *window)
{
    Window *previous = capture;
    capture = window;
    return previous;
}

int32_t ReleaseCapture(void)
{
    capture = NULL;
    return 1;
}

void *LoadCursor(void *instance, int32_t cursor) { return (void *)(intptr_t)cursor; }

void *GetModuleHandle(const uint16_t *name) { return &module; }

/* Sends a message to the window's procedure and returns its answer. */
intptr_t SendMessage(Window *window, int32_t message, intptr_t wParam, intptr_t lParam)
{
    return window && window->proc ? window->proc(window, message, wParam, lParam) : 0;
}

void *CreateCompatibleDC(void *dc) { return calloc(1, sizeof(Dc)); }

int32_t DeleteDC(Dc *dc)
{
    free(dc);
    return 1;
}

void *SelectObject(Dc *dc, Dib *dib)
{
    Dib *previous = dc->selected;
    dc->selected = dib;
    return previous;
}

int32_t DeleteObject(Dib *dib)
{
    if (!dib) return 0;
    free(dib->bits);
    free(dib);
    return 1;
}

/* A 32 bpp section of the header's size, its rows top-down or bottom-up alike, cleared. */
void *CreateDIBSection(void *dc, const BitmapInfoHeader *header, uint32_t usage, void **bits, void *section, uint32_t offset)
{
    *bits = NULL;
    if (header->bitCount != 32 || header->width <= 0 || header->height == 0) return NULL;
    Dib *dib = calloc(1, sizeof(Dib));
    if (!dib) return NULL;
    dib->width = header->width;
    dib->height = header->height < 0 ? -header->height : header->height;
    dib->bits = calloc((size_t)dib->width * dib->height, 4);
    if (!dib->bits) { free(dib); return NULL; }
    *bits = dib->bits;
    return dib;
}

static uint32_t Crc(uint32_t crc, const uint8_t *data, size_t length)
{
    static uint32_t table[256];
    if (!table[1])
        for (uint32_t i = 0; i < 256; i++)
        {
            uint32_t value = i;
            for (int k = 0; k < 8; k++) value = value & 1 ? 0xEDB88320u ^ (value >> 1) : value >> 1;
            table[i] = value;
        }
    crc = ~crc;
    while (length--) crc = table[(crc ^ *data++) & 0xFF] ^ (crc >> 8);
    return ~crc;
}

static void BigEndian(uint8_t *at, uint32_t value)
{
    at[0] = value >> 24; at[1] = value >> 16; at[2] = value >> 8; at[3] = value;
}

static void Chunk(FILE *file, const char *type, const uint8_t *data, uint32_t length)
{
    uint8_t head[8], tail[4];
    BigEndian(head, length);
    memcpy(head + 4, type, 4);
    BigEndian(tail, Crc(Crc(0, head + 4, 4), data, length));
    fwrite(head, 1, 8, file);
    fwrite(data, 1, length, file);
    fwrite(tail, 1, 4, file);
}

static uint8_t Unpremultiply(uint32_t colour, uint32_t alpha)
{
    uint32_t value = alpha ? (colour * 255 + alpha / 2) / alpha : 0;
    return value > 255 ? 255 : (uint8_t)value;
}

/* Writes premultiplied BGRA pixels, rows stride pixels apart, as an RGBA PNG with its image data in stored deflate blocks. */
static void WritePng(const char *path, const uint32_t *pixels, int32_t stride, int32_t width, int32_t height)
{
    size_t rowLength = 1 + (size_t)width * 4, length = rowLength * height, blocks = length / 65535 + 1;
    uint8_t *raw = malloc(length), *stream = malloc(2 + length + 5 * blocks + 4);
    FILE *file = fopen(path, "wb");
    if (raw && stream && file)
    {
        uint8_t *at = raw;
        for (int32_t y = 0; y < height; y++)
        {
            *at++ = 0;
            for (int32_t x = 0; x < width; x++)
            {
                uint32_t pixel = pixels[(size_t)y * stride + x], alpha = pixel >> 24;
                *at++ = Unpremultiply((pixel >> 16) & 0xFF, alpha);
                *at++ = Unpremultiply((pixel >> 8) & 0xFF, alpha);
                *at++ = Unpremultiply(pixel & 0xFF, alpha);
                *at++ = (uint8_t)alpha;
            }
        }
        uint32_t a = 1, b = 0;
        for (size_t i = 0; i < length; i++) { a = (a + raw[i]) % 65521; b = (b + a) % 65521; }
        at = stream;
        *at++ = 0x78; *at++ = 0x01;
        for (size_t offset = 0; offset < length;)
        {
            uint16_t count = length - offset > 65535 ? 65535 : (uint16_t)(length - offset);
            *at++ = offset + count == length;
            at[0] = count; at[1] = count >> 8; at[2] = ~count; at[3] = (uint16_t)~count >> 8;
            memcpy(at + 4, raw + offset, count);
            at += 4 + count;
            offset += count;
        }
        BigEndian(at, b << 16 | a);
        at += 4;
        uint8_t header[13] = { 0 };
        BigEndian(header, width);
        BigEndian(header + 4, height);
        header[8] = 8;
        header[9] = 6;
        fwrite("\x89PNG\r\n\x1a\n", 1, 8, file);
        Chunk(file, "IHDR", header, 13);
        Chunk(file, "IDAT", stream, (uint32_t)(at - stream));
        Chunk(file, "IEND", NULL, 0);
    }
    if (file) fclose(file);
    free(raw);
    free(stream);
}

/* Moves the window to the frame the device context holds. */
int32_t UpdateLayeredWindow(Window *window, void *screenDc, const NativePoint *position, const NativeSize *size, Dc *dc,
                            const NativePoint *source, int32_t colourKey, const void *blend, int32_t flags)
{
    if (!window || !dc || !dc->selected) return 0;
    if (position) { window->x = position->x; window->y = position->y; }
    if (size) { window->width = size->width; window->height = size->height; }
    const Dib *dib = dc->selected;
    int32_t left = source ? source->x : 0, top = source ? source->y : 0;
    if (left < 0 || top < 0 || left + window->width > dib->width || top + window->height > dib->height) return 0;
    const char *folder = getenv("ALRAVIO_OVERLAY_FRAMES");
    if (folder && *folder)
    {
        char path[4096];
        snprintf(path, sizeof path, "%s/overlay.png", folder);
        WritePng(path, dib->bits + (size_t)top * dib->width + left, dib->width, window->width, window->height);
    }
    return 1;
}
