/* Shared by the stand-ins for the Windows DLLs (see Makefile): the types Win32 declares, the
   UTF-16 strings Mono passes for CharSet.Unicode, Windows paths, and the last error, which
   Marshal.GetLastWin32Error reads from errno on Linux. */
#ifndef WIN32_STUB_H
#define WIN32_STUB_H

#include <errno.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef uint16_t WCHAR;
typedef int BOOL;
typedef uint32_t DWORD;
#define TRUE 1
#define FALSE 0
#define EXPORT __attribute__((visibility("default")))

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_MORE_DATA 234

/* Sets the Win32 last error and returns 0 (FALSE). */
static inline int fail(int error)
{
  errno = error;
  return 0;
}

/* The UTF-8 form of a UTF-16 string, malloc'd; NULL for NULL. */
static inline char *w2u(const WCHAR *s)
{
  if (!s)
    return NULL;
  size_t n = 0;
  while (s[n])
    n++;
  char *out = malloc(n * 3 + 1), *o = out;
  for (size_t i = 0; i < n; i++)
  {
    uint32_t c = s[i];
    if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
      c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
    if (c < 0x80)
      *o++ = c;
    else if (c < 0x800)
      *o++ = 0xC0 | c >> 6, *o++ = 0x80 | (c & 0x3F);
    else if (c < 0x10000)
      *o++ = 0xE0 | c >> 12, *o++ = 0x80 | (c >> 6 & 0x3F), *o++ = 0x80 | (c & 0x3F);
    else
      *o++ = 0xF0 | c >> 18, *o++ = 0x80 | (c >> 12 & 0x3F), *o++ = 0x80 | (c >> 6 & 0x3F), *o++ = 0x80 | (c & 0x3F);
  }
  *o = 0;
  return out;
}

/* Copies the first n bytes of UTF-8 s into out as UTF-16, at most cap - 1 units and a null when
   cap > 0. Returns the number of units the whole string needs, without the null. */
static inline size_t u2w(const char *s, size_t n, WCHAR *out, size_t cap)
{
  const unsigned char *p = (const unsigned char *)s, *end = p + n;
  size_t len = 0;
  while (p < end)
  {
    uint32_t c = *p++;
    int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
    if (more)
      c &= 0x3F >> more;
    while (more-- && p < end)
      c = c << 6 | (*p++ & 0x3F);
    WCHAR u[2] = { c, 0 };
    int units = 1;
    if (c >= 0x10000)
      u[0] = 0xD800 + ((c - 0x10000) >> 10), u[1] = 0xDC00 + (c & 0x3FF), units = 2;
    for (int i = 0; i < units; i++, len++)
      if (len + 1 < cap)
        out[len] = u[i];
  }
  if (cap)
    out[len < cap ? len : cap - 1] = 0;
  return len;
}

/* The Linux path for a Windows path: the path itself if it exists, else with '\' read as '/'
   (MONO_IOMAP does this for managed code only). malloc'd; NULL for NULL. */
static inline char *unixpath(const WCHAR *path)
{
  char *p = w2u(path);
  if (p && access(p, F_OK) != 0)
    for (char *c = p; *c; c++)
      if (*c == '\\')
        *c = '/';
  return p;
}

#endif
