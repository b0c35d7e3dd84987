/*
 * Stand-in for the macOS native capture library behind RcNative (QuaneLin.Host.Mac.Native).
 * The real library drives the macOS screen, which Linux machines lack; this one serves displays
 * from binary PPM (P6) files listed, separated by ':', in the environment variable
 * RCNATIVE_SCREENS, one file per display, re-read on every frame. The host's project compiles it
 * with cc into librcnative.so when not building on macOS.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static int current = -1, cap_w, cap_h;

int rc_screen_count(void)
{
    const char *list = getenv("RCNATIVE_SCREENS");
    if (!list || !*list) return 0;
    int n = 1;
    for (; *list; list++) if (*list == ':') n++;
    return n;
}

/* Copies the path of display `index` into buf; 0 when there is no such display. */
static int screen_path(int index, char *buf, size_t size)
{
    const char *list = getenv("RCNATIVE_SCREENS");
    if (!list || !*list || index < 0) return 0;
    for (int i = 0;; i++) {
        const char *end = strchr(list, ':');
        size_t len = end ? (size_t)(end - list) : strlen(list);
        if (i == index) {
            if (len == 0 || len >= size) return 0;
            memcpy(buf, list, len);
            buf[len] = 0;
            return 1;
        }
        if (!end) return 0;
        list = end + 1;
    }
}

/* Reads a PPM header number, skipping whitespace and comments; -1 when there is none. */
static int read_number(FILE *f)
{
    int c = getc(f);
    while (c == '#' || isspace(c)) {
        if (c == '#') while (c != '\n' && c != EOF) c = getc(f);
        c = getc(f);
    }
    int n = 0, digits = 0;
    /* The character after the number (the single whitespace before the pixels) is consumed too. */
    for (; c >= '0' && c <= '9' && n < 100000; c = getc(f), digits++) n = n * 10 + (c - '0');
    return digits ? n : -1;
}

/* Opens a display's PPM and reads its size, leaving the file at the first pixel; NULL on failure. */
static FILE *open_screen(int index, int *w, int *h)
{
    char path[4096];
    if (!screen_path(index, path, sizeof path)) return NULL;
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    if (getc(f) == 'P' && getc(f) == '6') {
        *w = read_number(f);
        *h = read_number(f);
        int max = read_number(f);
        if (*w > 0 && *h > 0 && max > 0 && max < 256) return f;
    }
    fclose(f);
    return NULL;
}

/* Displays stand side by side: a display's x origin is the widths of those before it. */
int rc_screen_geometry(int index, int *origin_x, int *origin_y, int *point_w, int *point_h,
                       int *pixel_w, int *pixel_h, double *scale)
{
    int x = 0, w = 0, h = 0;
    if (index < 0) return -1;
    for (int i = 0; i <= index; i++) {
        x += w;
        FILE *f = open_screen(i, &w, &h);
        if (!f) return -1;
        fclose(f);
    }
    *origin_x = x;
    *origin_y = 0;
    *point_w = *pixel_w = w;
    *point_h = *pixel_h = h;
    *scale = 1.0;
    return 0;
}

int rc_capture_start(int index, int shows_cursor, int *width, int *height)
{
    (void)shows_cursor; /* a picture file has no cursor */
    FILE *f = open_screen(index, width, height);
    if (!f) {
        current = -1;
        *width = *height = 0;
        return -1;
    }
    fclose(f);
    current = index;
    cap_w = *width;
    cap_h = *height;
    return 0;
}

/* 1: a frame of width x height BGRA pixels in buffer; -1: the size changed (to width x height);
 * 0: no frame (no capture running, file unreadable or buffer too small). */
int rc_capture_frame(unsigned char *buffer, int length, int *width, int *height)
{
    FILE *f = current < 0 ? NULL : open_screen(current, width, height);
    if (!f) {
        *width = cap_w;
        *height = cap_h;
        return 0;
    }
    int rc = 0;
    long pixels = (long)*width * *height;
    if (*width != cap_w || *height != cap_h) {
        cap_w = *width;
        cap_h = *height;
        rc = -1;
    } else if (pixels * 4 <= length) {
        rc = 1;
        for (long i = 0; i < pixels; i++) {
            int r = getc(f), g = getc(f), b = getc(f);
            if (b == EOF) { rc = 0; break; }
            buffer[i * 4] = (unsigned char)b;
            buffer[i * 4 + 1] = (unsigned char)g;
            buffer[i * 4 + 2] = (unsigned char)r;
            buffer[i * 4 + 3] = 255;
        }
    }
    fclose(f);
    return rc;
}

void rc_capture_stop(void)
{
    current = -1;
}
