/* Stand-in for the frame-grabber SDK's native image functions (part of libMVFGControl.so).
 * Saving, converting and decoding do real work through libjpeg, libpng and libtiff;
 * display and drawing check their arguments and draw nothing (no renderer here);
 * HB decoding unpacks the stand-in's HB container (MVFGControl.h). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <setjmp.h>
#include <jpeglib.h>
#include <png.h>
#include <tiffio.h>
#include "MVFGControl.h"

/* Bytes per pixel of a supported pixel type, 0 if unsupported */
static uint32_t pix_bytes(uint32_t t)
{
    switch (t) {
    case PIX_MONO8: case PIX_BAYERGR8: case PIX_BAYERRG8: case PIX_BAYERGB8: case PIX_BAYERBG8:
        return 1;
    case PIX_RGB8: case PIX_BGR8:
        return 3;
    }
    return 0;
}

/* Colour (0 R, 1 G, 2 B) at x, y of a Bayer pattern */
static int bayer_colour(uint32_t t, uint32_t x, uint32_t y)
{
    static const int rg[4] = {0, 1, 1, 2}, gr[4] = {1, 0, 2, 1}, gb[4] = {1, 2, 0, 1}, bg[4] = {2, 1, 1, 0};
    int i = (int)((y & 1) * 2 + (x & 1));
    switch (t) {
    case PIX_BAYERRG8: return rg[i];
    case PIX_BAYERGR8: return gr[i];
    case PIX_BAYERGB8: return gb[i];
    default:           return bg[i];
    }
}

/* w x h x bytes per pixel of type t, 0 if unsupported or over 4 GB */
static uint32_t image_size(uint32_t w, uint32_t h, uint32_t t)
{
    uint64_t n = (uint64_t)w * h * pix_bytes(t);
    return n > 0xFFFFFFFFu ? 0 : (uint32_t)n;
}

/* Checks the port handle and an input image */
static int check_input(void *h, const MV_FG_INPUT_IMAGE_INFO *in)
{
    if (!fg_is_open_port(h)) return MV_FG_ERR_INVALID_HANDLE;
    if (!in) return MV_FG_ERR_INVALID_PARAMETER;
    if (!in->pImageBuf) return MV_FG_ERR_IMG_DATA_NULL;
    if (!pix_bytes(in->enPixelType)) return MV_FG_ERR_IMG_FORMAT;
    if (!in->nWidth || !in->nHeight || !image_size(in->nWidth, in->nHeight, in->enPixelType))
        return MV_FG_ERR_IMG_SIZE;
    if (in->nImageBufLen < image_size(in->nWidth, in->nHeight, in->enPixelType)) return MV_FG_ERR_IMG_SIZE;
    return MV_FG_SUCCESS;
}

/* RGB8 and BGR8 to each other (the swap is its own inverse) or to themselves; 0 for other types */
static int copy_rgb(const unsigned char *s, uint32_t n, uint32_t t, unsigned char *d)
{
    uint32_t i;
    if (t == PIX_RGB8) { memcpy(d, s, (size_t)n * 3); return 1; }
    if (t != PIX_BGR8) return 0;
    for (i = 0; i < n; i++) { d[3*i] = s[3*i+2]; d[3*i+1] = s[3*i+1]; d[3*i+2] = s[3*i]; }
    return 1;
}

/* Any supported image to RGB8; Bayer by averaging each colour over the 3x3 neighbourhood */
static void to_rgb(const unsigned char *s, uint32_t w, uint32_t h, uint32_t t, unsigned char *d)
{
    uint32_t x, y, n = w * h, i;
    if (copy_rgb(s, n, t, d)) return;
    if (t == PIX_MONO8) {
        for (i = 0; i < n; i++) d[3*i] = d[3*i+1] = d[3*i+2] = s[i];
        return;
    }
    for (y = 0; y < h; y++)
        for (x = 0; x < w; x++) {
            unsigned sum[3] = {0, 0, 0}, cnt[3] = {0, 0, 0};
            int dx, dy, c;
            for (dy = -1; dy <= 1; dy++)
                for (dx = -1; dx <= 1; dx++) {
                    long xx = (long)x + dx, yy = (long)y + dy;
                    if (xx < 0 || yy < 0 || xx >= (long)w || yy >= (long)h) continue;
                    c = bayer_colour(t, (uint32_t)xx, (uint32_t)yy);
                    sum[c] += s[(size_t)yy * w + xx];
                    cnt[c]++;
                }
            for (c = 0; c < 3; c++)
                d[((size_t)y * w + x) * 3 + c] =
                    (unsigned char)(cnt[c] ? sum[c] / cnt[c] : s[(size_t)y * w + x]);
        }
}

/* RGB8 to any supported type */
static void from_rgb(const unsigned char *s, uint32_t w, uint32_t h, uint32_t t, unsigned char *d)
{
    uint32_t x, y, n = w * h, i;
    if (copy_rgb(s, n, t, d)) return;
    if (t == PIX_MONO8) {
        for (i = 0; i < n; i++) d[i] = (unsigned char)((77u * s[3*i] + 150u * s[3*i+1] + 29u * s[3*i+2]) >> 8);
        return;
    }
    for (y = 0; y < h; y++)
        for (x = 0; x < w; x++)
            d[(size_t)y * w + x] = s[((size_t)y * w + x) * 3 + bayer_colour(t, x, y)];
}

/* Converts src of type st to dst of type dt (both w x h); 0 or MV_FG_ERR_OUT_OF_MEMORY */
static int convert(const unsigned char *src, uint32_t w, uint32_t h, uint32_t st,
                   unsigned char *dst, uint32_t dt)
{
    unsigned char *rgb;
    if (st == dt) { memcpy(dst, src, (size_t)image_size(w, h, st)); return 0; }
    if (st == PIX_RGB8) { from_rgb(src, w, h, dt, dst); return 0; }
    if (dt == PIX_RGB8) { to_rgb(src, w, h, st, dst); return 0; }
    rgb = malloc((size_t)w * h * 3);
    if (!rgb) return MV_FG_ERR_OUT_OF_MEMORY;
    to_rgb(src, w, h, st, rgb);
    from_rgb(rgb, w, h, dt, dst);
    free(rgb);
    return 0;
}

/* The input as Mono8 (grey) or RGB8 (everything else), for the file and JPEG writers;
 * *owned tells whether the caller must free the result */
static unsigned char *grey_or_rgb(const MV_FG_INPUT_IMAGE_INFO *in, int *grey, int *owned)
{
    unsigned char *rgb;
    *grey = in->enPixelType == PIX_MONO8;
    *owned = 0;
    if (*grey || in->enPixelType == PIX_RGB8) return in->pImageBuf;
    rgb = malloc((size_t)in->nWidth * in->nHeight * 3);
    if (rgb) { to_rgb(in->pImageBuf, in->nWidth, in->nHeight, in->enPixelType, rgb); *owned = 1; }
    return rgb;
}

int MV_FG_DisplayOneFrame(void *hPort, void *hWnd, MV_FG_INPUT_IMAGE_INFO *pFrame)
{
    int r = check_input(hPort, pFrame);
    if (r) return r;
    return hWnd ? MV_FG_SUCCESS : MV_FG_ERR_INVALID_PARAMETER;
}

int MV_FG_DrawRect(void *hPort, MVFG_RECT_INFO *p)
{
    if (!fg_is_open_port(hPort)) return MV_FG_ERR_INVALID_HANDLE;
    return p ? MV_FG_SUCCESS : MV_FG_ERR_INVALID_PARAMETER;
}

int MV_FG_DrawCircle(void *hPort, MVFG_CIRCLE_INFO *p)
{
    if (!fg_is_open_port(hPort)) return MV_FG_ERR_INVALID_HANDLE;
    return p ? MV_FG_SUCCESS : MV_FG_ERR_INVALID_PARAMETER;
}

int MV_FG_DrawLines(void *hPort, MVFG_LINES_INFO *p)
{
    if (!fg_is_open_port(hPort)) return MV_FG_ERR_INVALID_HANDLE;
    return p ? MV_FG_SUCCESS : MV_FG_ERR_INVALID_PARAMETER;
}

static void put16(unsigned char *p, uint32_t v) { p[0] = (unsigned char)v; p[1] = (unsigned char)(v >> 8); }
static void put32(unsigned char *p, uint32_t v) { put16(p, v & 0xFFFF); put16(p + 2, v >> 16); }

/* BMP: 8-bit grey with a 256-entry palette for Mono8, 24-bit colour otherwise; bottom-up rows */
int MV_FG_SaveBitmap(void *hPort, MV_FG_SAVE_BITMAP_INFO *p)
{
    const MV_FG_INPUT_IMAGE_INFO *in = p ? &p->stInputImageInfo : NULL;
    uint32_t w, h, bits, stride, offset, i, y;
    uint64_t need;
    unsigned char *b, *rgb;
    int r = check_input(hPort, in), grey, owned;
    if (r) return r;
    w = in->nWidth; h = in->nHeight;
    grey = in->enPixelType == PIX_MONO8;
    bits = grey ? 8 : 24;
    stride = ((w * bits / 8) + 3) & ~3u;
    offset = 14 + 40 + (grey ? 1024 : 0);
    need = offset + (uint64_t)stride * h;
    if (need > 0xFFFFFFFFu) return MV_FG_ERR_IMG_SIZE;
    p->nBmpBufLen = 0;
    if (p->nBmpBufSize < need) { p->nBmpBufLen = (uint32_t)need; return MV_FG_ERR_BUFFER_TOO_SMALL; }
    if (!p->pBmpBuf) return MV_FG_ERR_INVALID_PARAMETER;
    rgb = grey_or_rgb(in, &grey, &owned);
    if (!rgb) return MV_FG_ERR_OUT_OF_MEMORY;
    b = p->pBmpBuf;
    memset(b, 0, offset);
    b[0] = 'B'; b[1] = 'M';
    put32(b + 2, (uint32_t)need); put32(b + 10, offset);
    put32(b + 14, 40); put32(b + 18, w); put32(b + 22, h); put16(b + 26, 1); put16(b + 28, bits);
    put32(b + 34, stride * h); put32(b + 38, 2835); put32(b + 42, 2835);
    if (grey) {
        put32(b + 46, 256);
        for (i = 0; i < 256; i++) b[54 + 4*i] = b[55 + 4*i] = b[56 + 4*i] = (unsigned char)i;
    }
    for (y = 0; y < h; y++) {
        unsigned char *row = b + offset + (size_t)(h - 1 - y) * stride;
        const unsigned char *s = rgb + (size_t)y * w * (grey ? 1 : 3);
        memset(row, 0, stride);
        if (grey) memcpy(row, s, w);
        else for (i = 0; i < w; i++) { row[3*i] = s[3*i+2]; row[3*i+1] = s[3*i+1]; row[3*i+2] = s[3*i]; }
    }
    if (owned) free(rgb);
    p->nBmpBufLen = (uint32_t)need;
    return MV_FG_SUCCESS;
}

/* libjpeg reports errors by longjmp instead of exiting the process */
struct jerr { struct jpeg_error_mgr mgr; jmp_buf jb; };
static void jerr_exit(j_common_ptr c) { longjmp(((struct jerr *)c->err)->jb, 1); }
static void jerr_quiet(j_common_ptr c, int level) { (void)c; (void)level; }

int MV_FG_SaveJpeg(void *hPort, MV_FG_SAVE_JPEG_INFO *p)
{
    const MV_FG_INPUT_IMAGE_INFO *in = p ? &p->stInputImageInfo : NULL;
    struct jpeg_compress_struct c;
    struct jerr je;
    unsigned char *volatile data = NULL, *volatile out = NULL;
    unsigned long outlen = 0;
    int grey, owned = 0, r = check_input(hPort, in);
    if (r) return r;
    if (p->nJpgQuality < 1 || p->nJpgQuality > 100) return MV_FG_ERR_INVALID_PARAMETER;
    p->nJpgBufLen = 0;
    data = grey_or_rgb(in, &grey, &owned);
    if (!data) return MV_FG_ERR_OUT_OF_MEMORY;
    c.err = jpeg_std_error(&je.mgr);
    je.mgr.error_exit = jerr_exit;
    if (setjmp(je.jb)) {
        jpeg_destroy_compress(&c);
        if (owned) free(data);
        free(out);
        return MV_FG_ERR_ERROR;
    }
    jpeg_create_compress(&c);
    jpeg_mem_dest(&c, (unsigned char **)&out, &outlen);
    c.image_width = in->nWidth;
    c.image_height = in->nHeight;
    c.input_components = grey ? 1 : 3;
    c.in_color_space = grey ? JCS_GRAYSCALE : JCS_RGB;
    jpeg_set_defaults(&c);
    jpeg_set_quality(&c, (int)p->nJpgQuality, TRUE);
    jpeg_start_compress(&c, TRUE);
    while (c.next_scanline < c.image_height) {
        JSAMPROW row = data + (size_t)c.next_scanline * in->nWidth * c.input_components;
        jpeg_write_scanlines(&c, &row, 1);
    }
    jpeg_finish_compress(&c);
    jpeg_destroy_compress(&c);
    if (owned) free(data);
    if (outlen > 0xFFFFFFFFul) r = MV_FG_ERR_IMG_SIZE;
    else if (p->nJpgBufSize < outlen) { p->nJpgBufLen = (uint32_t)outlen; r = MV_FG_ERR_BUFFER_TOO_SMALL; }
    else if (!p->pJpgBuf) r = MV_FG_ERR_INVALID_PARAMETER;
    else { memcpy(p->pJpgBuf, out, outlen); p->nJpgBufLen = (uint32_t)outlen; }
    free(out);
    return r;
}

/* Decodes to enDstPixelType (Mono8, RGB8, BGR8 or a Bayer8 type; 0 picks Mono8 or RGB8 from
 * the file); writes nWidth, nHeight, enDstPixelType and nDstBufLen */
int MV_FG_DecodeJpeg(void *hPort, MV_FG_DECODE_JPEG_PARAM *p)
{
    struct jpeg_decompress_struct d;
    struct jerr je;
    unsigned char *volatile tmp = NULL;
    uint32_t w, h, dt, need, tt;
    int r = 0;
    if (!fg_is_open_port(hPort)) return MV_FG_ERR_INVALID_HANDLE;
    if (!p) return MV_FG_ERR_INVALID_PARAMETER;
    if (!p->pSrcBuf || !p->nSrcLen) return MV_FG_ERR_IMG_DATA_NULL;
    if (p->enDstPixelType && !pix_bytes(p->enDstPixelType)) return MV_FG_ERR_IMG_SUPPORT;
    p->nDstBufLen = 0;
    d.err = jpeg_std_error(&je.mgr);
    je.mgr.error_exit = jerr_exit;
    je.mgr.emit_message = jerr_quiet;
    if (setjmp(je.jb)) {
        jpeg_destroy_decompress(&d);
        free(tmp);
        return MV_FG_ERR_IMG_FORMAT;
    }
    jpeg_create_decompress(&d);
    jpeg_mem_src(&d, p->pSrcBuf, p->nSrcLen);
    jpeg_read_header(&d, TRUE);
    w = d.image_width; h = d.image_height;
    tt = d.jpeg_color_space == JCS_GRAYSCALE ? PIX_MONO8 : PIX_RGB8;
    dt = p->enDstPixelType ? p->enDstPixelType : tt;
    need = image_size(w, h, dt);
    p->nWidth = w; p->nHeight = h; p->enDstPixelType = dt;
    if (!need) r = MV_FG_ERR_IMG_SIZE;
    else if (p->nDstBufSize < need) { p->nDstBufLen = need; r = MV_FG_ERR_BUFFER_TOO_SMALL; }
    else if (!p->pDstBuf) r = MV_FG_ERR_INVALID_PARAMETER;
    if (r) { jpeg_destroy_decompress(&d); return r; }
    d.out_color_space = tt == PIX_MONO8 ? JCS_GRAYSCALE : JCS_RGB;
    tmp = malloc((size_t)image_size(w, h, tt));
    if (!tmp) { jpeg_destroy_decompress(&d); return MV_FG_ERR_OUT_OF_MEMORY; }
    jpeg_start_decompress(&d);
    while (d.output_scanline < h) {
        JSAMPROW row = tmp + (size_t)d.output_scanline * w * pix_bytes(tt);
        jpeg_read_scanlines(&d, &row, 1);
    }
    jpeg_finish_decompress(&d);
    jpeg_destroy_decompress(&d);
    r = convert(tmp, w, h, tt, p->pDstBuf, dt);
    free(tmp);
    if (!r) p->nDstBufLen = need;
    return r;
}

int MV_FG_SavePngToFile(void *hPort, MV_FG_SAVE_PNG_TO_FILE_INFO *p)
{
    const MV_FG_INPUT_IMAGE_INFO *in = p ? &p->stInputImageInfo : NULL;
    png_structp png;
    png_infop info;
    FILE *volatile f;
    unsigned char *volatile data;
    uint32_t y;
    int grey, owned, r = check_input(hPort, in);
    if (r) return r;
    if (!p->pcImagePath[0] || !memchr(p->pcImagePath, 0, sizeof p->pcImagePath)) return MV_FG_ERR_INVALID_PARAMETER;
    data = grey_or_rgb(in, &grey, &owned);
    if (!data) return MV_FG_ERR_OUT_OF_MEMORY;
    f = fopen(p->pcImagePath, "wb");
    png = f ? png_create_write_struct(PNG_LIBPNG_VER_STRING, NULL, NULL, NULL) : NULL;
    info = png ? png_create_info_struct(png) : NULL;
    if (!info || setjmp(png_jmpbuf(png))) {
        if (png) png_destroy_write_struct(&png, info ? &info : NULL);
        if (f) fclose(f);
        if (owned) free(data);
        return MV_FG_ERR_IO;
    }
    png_init_io(png, f);
    png_set_IHDR(png, info, in->nWidth, in->nHeight, 8, grey ? PNG_COLOR_TYPE_GRAY : PNG_COLOR_TYPE_RGB,
                 PNG_INTERLACE_NONE, PNG_COMPRESSION_TYPE_DEFAULT, PNG_FILTER_TYPE_DEFAULT);
    png_write_info(png, info);
    for (y = 0; y < in->nHeight; y++)
        png_write_row(png, data + (size_t)y * in->nWidth * (grey ? 1 : 3));
    png_write_end(png, NULL);
    png_destroy_write_struct(&png, &info);
    r = fclose(f) ? MV_FG_ERR_IO : MV_FG_SUCCESS;
    if (owned) free(data);
    return r;
}

int MV_FG_SaveTiffToFile(void *hPort, MV_FG_SAVE_TIFF_TO_FILE_INFO *p)
{
    const MV_FG_INPUT_IMAGE_INFO *in = p ? &p->stInputImageInfo : NULL;
    TIFF *t;
    unsigned char *data;
    uint32_t y, spp;
    int grey, owned, r = check_input(hPort, in);
    if (r) return r;
    if (!p->pcImagePath[0] || !memchr(p->pcImagePath, 0, sizeof p->pcImagePath)) return MV_FG_ERR_INVALID_PARAMETER;
    data = grey_or_rgb(in, &grey, &owned);
    if (!data) return MV_FG_ERR_OUT_OF_MEMORY;
    spp = grey ? 1 : 3;
    t = TIFFOpen(p->pcImagePath, "w");
    if (!t) { if (owned) free(data); return MV_FG_ERR_IO; }
    TIFFSetField(t, TIFFTAG_IMAGEWIDTH, in->nWidth);
    TIFFSetField(t, TIFFTAG_IMAGELENGTH, in->nHeight);
    TIFFSetField(t, TIFFTAG_BITSPERSAMPLE, 8);
    TIFFSetField(t, TIFFTAG_SAMPLESPERPIXEL, spp);
    TIFFSetField(t, TIFFTAG_PHOTOMETRIC, grey ? PHOTOMETRIC_MINISBLACK : PHOTOMETRIC_RGB);
    TIFFSetField(t, TIFFTAG_PLANARCONFIG, PLANARCONFIG_CONTIG);
    TIFFSetField(t, TIFFTAG_ROWSPERSTRIP, TIFFDefaultStripSize(t, 0));
    for (y = 0; y < in->nHeight && !r; y++)
        if (TIFFWriteScanline(t, data + (size_t)y * in->nWidth * spp, y, 0) < 0) r = MV_FG_ERR_IO;
    TIFFClose(t);
    if (owned) free(data);
    return r;
}

/* stOutputImageInfo.enPixelType is the target; the output takes the input's width and height */
int MV_FG_ConvertPixelType(void *hPort, MV_FG_CONVERT_PIXEL_INFO *p)
{
    const MV_FG_INPUT_IMAGE_INFO *in = p ? &p->stInputImageInfo : NULL;
    MV_FG_OUTPUT_IMAGE_INFO *out;
    uint32_t need;
    int r = check_input(hPort, in);
    if (r) return r;
    out = &p->stOutputImageInfo;
    if (!pix_bytes(out->enPixelType)) return MV_FG_ERR_IMG_SUPPORT;
    need = image_size(in->nWidth, in->nHeight, out->enPixelType);
    out->nImageBufLen = 0;
    if (!need) return MV_FG_ERR_IMG_SIZE;
    if (out->nImageBufSize < need) { out->nImageBufLen = need; return MV_FG_ERR_BUFFER_TOO_SMALL; }
    if (!out->pImageBuf) return MV_FG_ERR_INVALID_PARAMETER;
    r = convert(in->pImageBuf, in->nWidth, in->nHeight, in->enPixelType, out->pImageBuf, out->enPixelType);
    if (r) return r;
    out->nWidth = in->nWidth;
    out->nHeight = in->nHeight;
    out->nImageBufLen = need;
    return MV_FG_SUCCESS;
}

/* Unpacks the HB container of MVFGControl.h; writes nWidth, nHeight, enDstPixelType and nDstBufLen */
int MV_FG_HB_Decode(void *hPort, MV_FG_HB_DECODE_PARAM *p)
{
    uint32_t hd[4], need;
    if (!fg_is_open_port(hPort)) return MV_FG_ERR_INVALID_HANDLE;
    if (!p) return MV_FG_ERR_INVALID_PARAMETER;
    if (!p->pSrcBuf || !p->nSrcLen) return MV_FG_ERR_IMG_DATA_NULL;
    p->nDstBufLen = 0;
    if (p->nSrcLen < HB_HEADER) return MV_FG_ERR_IMG_FORMAT;
    memcpy(hd, p->pSrcBuf, sizeof hd);
    need = image_size(hd[1], hd[2], hd[3]);
    if (hd[0] != HB_MAGIC || !need || p->nSrcLen - HB_HEADER < need) return MV_FG_ERR_IMG_FORMAT;
    p->nWidth = hd[1]; p->nHeight = hd[2]; p->enDstPixelType = hd[3];
    if (p->nDstBufSize < need) { p->nDstBufLen = need; return MV_FG_ERR_BUFFER_TOO_SMALL; }
    if (!p->pDstBuf) return MV_FG_ERR_INVALID_PARAMETER;
    memcpy(p->pDstBuf, p->pSrcBuf + HB_HEADER, need);
    p->nDstBufLen = need;
    return MV_FG_SUCCESS;
}

/* Line y of the input goes to image y % n, n being the mode's value (2 to 8) */
int MV_FG_ReconstructImage(void *hPort, MV_FG_RECONSTRUCT_INFO *p)
{
    const MV_FG_INPUT_IMAGE_INFO *in = p ? &p->stInputImageInfo : NULL;
    uint32_t n, i, y, line, small = 0;
    int r = check_input(hPort, in);
    if (r) return r;
    n = (uint32_t)p->enReconstructMode;
    if (n < 2 || n > 8) return MV_FG_ERR_INVALID_PARAMETER;
    if (in->nHeight < n) return MV_FG_ERR_IMG_SIZE;
    line = in->nWidth * pix_bytes(in->enPixelType);
    for (i = 0; i < n; i++) {
        MV_FG_OUTPUT_IMAGE_INFO *o = &p->stOutputImageInfo[i];
        uint32_t need = line * ((in->nHeight - i + n - 1) / n);
        o->nImageBufLen = need;
        if (o->nImageBufSize < need) small = 1;
        else if (!o->pImageBuf) return MV_FG_ERR_INVALID_PARAMETER;
    }
    if (small) return MV_FG_ERR_BUFFER_TOO_SMALL;
    for (i = 0; i < n; i++) {
        MV_FG_OUTPUT_IMAGE_INFO *o = &p->stOutputImageInfo[i];
        o->nWidth = in->nWidth;
        o->nHeight = (in->nHeight - i + n - 1) / n;
        o->enPixelType = in->enPixelType;
        for (y = i; y < in->nHeight; y += n)
            memcpy(o->pImageBuf + (size_t)(y / n) * line, in->pImageBuf + (size_t)y * line, line);
    }
    return MV_FG_SUCCESS;
}
