/*
 * Stand-in for the Win32 calls of src/Native.cs (user32.dll and gdi32.dll), used only under Mono,
 * which maps both names to this library through MiraNotes.exe.config. It is not the Windows window
 * manager: device contexts and DIB sections are plain memory, UpdateLayeredWindow, ShowWindow and
 * SetWindowPos print one line each to stderr, and where STUB_FRAME names a file,
 * UpdateLayeredWindow writes the frame there as a binary PPM (premultiplied colour over black).
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

typedef struct { int32_t x, y; } Point32;
typedef struct { int32_t width, height; } Size32;
typedef struct { uint8_t operation, flags, constant_alpha, alpha_format; } Blend;
typedef struct {
    uint32_t header_size;
    int32_t width, height;
    uint16_t planes, depth;
    uint32_t compression, image_size;
    int32_t x_pixels_per_meter, y_pixels_per_meter;
    uint32_t colors_used, colors_important, colors;
} BitmapInfo;

typedef struct { int width, height, top_down; uint8_t *pixels; } Bitmap;
typedef struct { Bitmap *selected; } Dc;

static uint8_t stock_pixel[4];
static Bitmap stock_bitmap = { 1, 1, 1, stock_pixel };
static Dc screen_dc = { &stock_bitmap };

void *GetDC(void *window)
{
    return &screen_dc;
}

int ReleaseDC(void *window, void *dc)
{
    return dc == &screen_dc;
}

void *CreateCompatibleDC(void *dc)
{
    Dc *memory = malloc(sizeof(Dc));
    if (memory) memory->selected = &stock_bitmap;
    return memory;
}

int DeleteDC(void *dc)
{
    if (!dc || dc == &screen_dc) return 0;
    free(dc);
    return 1;
}

void *CreateDIBSection(void *dc, const BitmapInfo *info, uint32_t usage, void **bits, void *section, uint32_t offset)
{
    *bits = NULL;
    if (!info || info->width <= 0 || info->height == 0 || info->depth != 32) return NULL;
    Bitmap *bitmap = malloc(sizeof(Bitmap));
    if (!bitmap) return NULL;
    bitmap->width = info->width;
    bitmap->height = abs(info->height);
    bitmap->top_down = info->height < 0;
    bitmap->pixels = calloc((size_t)bitmap->width * bitmap->height, 4);
    if (!bitmap->pixels) { free(bitmap); return NULL; }
    *bits = bitmap->pixels;
    return bitmap;
}

int DeleteObject(void *object)
{
    Bitmap *bitmap = object;
    if (!bitmap || bitmap == &stock_bitmap) return 0;
    free(bitmap->pixels);
    free(bitmap);
    return 1;
}

void *SelectObject(void *dc, void *object)
{
    if (!dc || !object) return NULL;
    Bitmap *old = ((Dc *)dc)->selected;
    ((Dc *)dc)->selected = object;
    return old;
}

static void write_frame(const char *path, const Bitmap *bitmap, const Point32 *source, const Size32 *size, int alpha)
{
    FILE *file = fopen(path, "wb");
    if (!file) return;
    fprintf(file, "P6\n%d %d\n255\n", size->width, size->height);
    for (int y = 0; y < size->height; y++)
    {
        int row = source->y + y;
        const uint8_t *pixel = bitmap->pixels + ((size_t)(bitmap->top_down ? row : bitmap->height - 1 - row) * bitmap->width + source->x) * 4;
        for (int x = 0; x < size->width; x++, pixel += 4)
        {
            // The DIB holds premultiplied BGRA, so over black each channel shows as it stands.
            uint8_t rgb[3] = { pixel[2] * alpha / 255, pixel[1] * alpha / 255, pixel[0] * alpha / 255 };
            fwrite(rgb, 1, 3, file);
        }
    }
    fclose(file);
}

int UpdateLayeredWindow(void *window, void *screen, const Point32 *origin, const Size32 *size, void *source, const Point32 *source_origin,
    uint32_t color_key, const Blend *blend, uint32_t flags)
{
    Bitmap *bitmap = source ? ((Dc *)source)->selected : NULL;
    Point32 from = source_origin ? *source_origin : (Point32){ 0, 0 };
    if (!bitmap || !size || from.x < 0 || from.y < 0 || from.x + size->width > bitmap->width || from.y + size->height > bitmap->height)
    {
        errno = EINVAL;
        return 0;
    }
    fprintf(stderr, "UpdateLayeredWindow %p at %d,%d size %dx%d\n", window, origin ? origin->x : 0, origin ? origin->y : 0, size->width, size->height);
    const char *path = getenv("STUB_FRAME");
    if (path && *path) write_frame(path, bitmap, &from, size, blend ? blend->constant_alpha : 255);
    return 1;
}

int ShowWindow(void *window, int command)
{
    fprintf(stderr, "ShowWindow %p %s\n", window, command == 0 ? "hidden" : "shown");
    return 0;
}

int SetWindowPos(void *window, void *after, int x, int y, int width, int height, uint32_t flags)
{
    fprintf(stderr, "SetWindowPos %p at %d,%d size %dx%d\n", window, x, y, width, height);
    return 1;
}
