/* Stand-in for kernel32.dll: the functions NativeMethods calls. The INI functions read and write
   the real file; the version functions describe one fixed Windows: Windows Server 2012 R2
   Standard (6.3.9600, no service pack), a 64-bit system. */
#include <ctype.h>
#include <strings.h>
#include "win32.h"

/* A moved or deleted file waiting for the restart (MoveFileEx with MOVEFILE_DELAY_UNTIL_REBOOT)
   is recorded in $OBREFEN_PENDING_MOVES, default $TMPDIR/obrefen-pending-moves, one
   "source<TAB>target" line each, as Windows records it in PendingFileRenameOperations. */
#define MOVEFILE_DELAY_UNTIL_REBOOT 4

typedef struct
{
  DWORD size, major, minor, build, platform;
  WCHAR csdVersion[128];
  uint16_t servicePackMajor, servicePackMinor, suiteMask;
  uint8_t productType, reserved;
} OSVERSIONINFOEXW;

EXPORT BOOL GetVersionExW(OSVERSIONINFOEXW *info)
{
  if (info->size < offsetof(OSVERSIONINFOEXW, servicePackMajor))
    return fail(122); /* ERROR_INSUFFICIENT_BUFFER */
  info->major = 6;
  info->minor = 3;
  info->build = 9600;
  info->platform = 2; /* VER_PLATFORM_WIN32_NT */
  memset(info->csdVersion, 0, sizeof info->csdVersion);
  if (info->size >= sizeof *info)
  {
    info->servicePackMajor = info->servicePackMinor = 0;
    info->suiteMask = 0x110; /* VER_SUITE_TERMINAL | VER_SUITE_SINGLEUSERTS */
    info->productType = 3;   /* VER_NT_SERVER */
    info->reserved = 0;
  }
  return TRUE;
}

EXPORT BOOL GetProductInfo(DWORD major, DWORD minor, DWORD spMajor, DWORD spMinor, DWORD *productType)
{
  (void)minor, (void)spMajor, (void)spMinor;
  *productType = major >= 6 ? 7 : 0; /* PRODUCT_STANDARD_SERVER */
  return major >= 6;
}

EXPORT BOOL IsWow64Process(void *process, BOOL *wow64)
{
  (void)process;
  *wow64 = FALSE; /* a 64-bit process on a 64-bit system */
  return TRUE;
}

EXPORT BOOL CloseHandle(void *handle)
{
  return handle ? TRUE : fail(ERROR_INVALID_HANDLE);
}

/* There are no 8.3 names here: the short path of an existing file is the path as given. */
EXPORT DWORD GetShortPathNameW(const WCHAR *longPath, WCHAR *shortPath, DWORD size)
{
  char *path = unixpath(longPath);
  int exists = path && access(path, F_OK) == 0;
  free(path);
  if (!exists)
    return fail(ERROR_FILE_NOT_FOUND);
  size_t len = 0;
  while (longPath[len])
    len++;
  if (len >= size)
    return len + 1;
  memmove(shortPath, longPath, (len + 1) * sizeof(WCHAR));
  errno = 0;
  return len;
}

EXPORT BOOL MoveFileExW(const WCHAR *existing, const WCHAR *target, DWORD flags)
{
  char *from = unixpath(existing), *to = unixpath(target);
  int ok;
  if (flags & MOVEFILE_DELAY_UNTIL_REBOOT)
  {
    char state[4096];
    const char *file = getenv("OBREFEN_PENDING_MOVES"), *tmp = getenv("TMPDIR");
    if (!file)
      snprintf(state, sizeof state, "%s/obrefen-pending-moves", tmp ? tmp : "/tmp"), file = state;
    FILE *f = fopen(file, "a");
    ok = f && fprintf(f, "%s\t%s\n", from, to ? to : "") > 0;
    if (f)
      fclose(f);
  }
  else
    ok = (to ? rename(from, to) : unlink(from)) == 0;
  free(from);
  free(to);
  return ok ? (errno = 0, TRUE) : fail(errno == ENOENT ? ERROR_FILE_NOT_FOUND : ERROR_ACCESS_DENIED);
}

/* ---- INI files: a file with a UTF-16LE byte order mark is read and written as UTF-16LE, any
   other as UTF-8; section and key names match without regard to case. ---- */

/* The file as UTF-8 text (empty if it does not exist); *wide tells whether it was UTF-16LE. */
static char *ini_read(const char *path, int *wide)
{
  char *data = NULL;
  size_t len = 0;
  FILE *f = fopen(path, "rb");
  if (f)
  {
    fseek(f, 0, SEEK_END);
    len = ftell(f);
    rewind(f);
    data = malloc(len + 2);
    len = fread(data, 1, len, f);
    fclose(f);
  }
  else
    data = malloc(2);
  data[len] = data[len + 1] = 0;
  *wide = len >= 2 && (unsigned char)data[0] == 0xFF && (unsigned char)data[1] == 0xFE;
  if (*wide)
  {
    char *text = w2u((WCHAR *)(data + 2));
    free(data);
    return text;
  }
  if (len >= 3 && !memcmp(data, "\xEF\xBB\xBF", 3))
    memmove(data, data + 3, len - 2);
  return data;
}

/* Trims blanks around [*s, *e). */
static void trim(const char **s, const char **e)
{
  while (*s < *e && isspace((unsigned char)**s))
    (*s)++;
  while (*e > *s && isspace((unsigned char)(*e)[-1]))
    (*e)--;
}

/* Reads the line at p into [*s, *e) trimmed; returns the start of the next line. */
static const char *ini_line(const char *p, const char **s, const char **e)
{
  const char *end = p + strcspn(p, "\n");
  *s = p;
  *e = end;
  trim(s, e);
  return *end ? end + 1 : end;
}

/* Whether the trimmed line [s, e) is a section header; its name goes to [*ns, *ne). */
static int ini_section(const char *s, const char *e, const char **ns, const char **ne)
{
  if (s == e || *s != '[')
    return 0;
  *ns = s + 1;
  *ne = memchr(*ns, ']', e - *ns);
  if (!*ne)
    *ne = e;
  trim(ns, ne);
  return 1;
}

/* Whether the trimmed line [s, e) is "key = value" for name; its value goes to [*vs, *ve). */
static int ini_key(const char *s, const char *e, const char *name, const char **vs, const char **ve)
{
  const char *eq = memchr(s, '=', e - s), *ke = eq;
  if (!eq)
    return 0;
  trim(&s, &ke);
  if ((size_t)(ke - s) != strlen(name) || strncasecmp(s, name, ke - s))
    return 0;
  *vs = eq + 1;
  *ve = e;
  trim(vs, ve);
  return 1;
}

static int same(const char *s, const char *e, const char *name)
{
  return (size_t)(e - s) == strlen(name) && !strncasecmp(s, name, e - s);
}

EXPORT DWORD GetPrivateProfileStringW(const WCHAR *section, const WCHAR *key, const WCHAR *defaultValue,
                                      WCHAR *buffer, DWORD size, const WCHAR *fileName)
{
  char *sec = w2u(section), *name = w2u(key), *path = unixpath(fileName), *def = w2u(defaultValue);
  int wide;
  char *text = ini_read(path, &wide);
  const char *p = text, *s, *e, *vs = NULL, *ve = NULL, *ns, *ne;
  int inSection = 0, found;
  while (*p && sec && name && !vs)
  {
    p = ini_line(p, &s, &e);
    if (ini_section(s, e, &ns, &ne))
      inSection = same(ns, ne, sec);
    else if (inSection && ini_key(s, e, name, &vs, &ve) && ve - vs >= 2 && (*vs == '"' || *vs == '\'') && ve[-1] == *vs)
      vs++, ve--;
  }
  found = vs != NULL;
  if (!found)
  {
    vs = def ? def : "";
    ve = vs + strlen(vs);
    trim(&vs, &ve);
  }
  size_t len = u2w(vs, ve - vs, buffer, size);
  free(sec), free(name), free(path), free(def), free(text);
  errno = found ? 0 : ERROR_FILE_NOT_FOUND;
  return size == 0 ? 0 : len < size ? len : size - 1;
}

/* Appends n bytes to the growing buffer *out of length *len. */
static void put(char **out, size_t *len, const char *s, size_t n)
{
  *out = realloc(*out, *len + n + 1);
  memcpy(*out + *len, s, n);
  *len += n;
  (*out)[*len] = 0;
}

/* Inserts the line at offset at of the buffer, after a line break. */
static void put_at(char **out, size_t *len, size_t at, const char *line)
{
  char *rest = strdup(*out + at);
  *len = at;
  if (at && (*out)[at - 1] != '\n')
    put(out, len, "\r\n", 2);
  put(out, len, line, strlen(line));
  put(out, len, rest, strlen(rest));
  free(rest);
}

/* Writes key=value into the section (a NULL value deletes the key, a NULL key the section),
   adding the section at the end of the file when it is missing. */
EXPORT BOOL WritePrivateProfileStringW(const WCHAR *section, const WCHAR *key, const WCHAR *value, const WCHAR *fileName)
{
  if (!section)
    return TRUE;
  char *sec = w2u(section), *name = w2u(key), *val = w2u(value), *path = unixpath(fileName);
  int wide, inSection = 0, found = 0, done = !name || !val;
  char *text = ini_read(path, &wide), *out = NULL, line[8192];
  size_t len = 0, insert = 0;
  const char *p = text, *s, *e, *vs, *ve, *ns, *ne;
  if (!done)
    snprintf(line, sizeof line, "%s=%s\r\n", name, val);
  put(&out, &len, "", 0);
  while (*p)
  {
    const char *start = p;
    p = ini_line(p, &s, &e);
    if (ini_section(s, e, &ns, &ne))
    {
      if (inSection && !done)
        put_at(&out, &len, insert, line), done = 1;
      inSection = same(ns, ne, sec);
      found |= inSection;
      if (inSection && !name)
        continue;
    }
    else if (inSection && !name)
      continue;
    else if (inSection && ini_key(s, e, name, &vs, &ve))
    {
      if (!done)
        put(&out, &len, line, strlen(line));
      done = 1;
      continue;
    }
    put(&out, &len, start, p - start);
    if (inSection && s != e)
      insert = len;
  }
  if (!done)
  {
    if (!found)
    {
      char header[4096];
      snprintf(header, sizeof header, "[%s]\r\n", sec);
      put_at(&out, &len, len, header);
      insert = len;
    }
    put_at(&out, &len, insert, line);
  }
  FILE *f = fopen(path, "wb");
  int ok = f != NULL;
  if (f && wide)
  {
    size_t units = u2w(out, len, NULL, 0);
    WCHAR *w = malloc((units + 2) * sizeof(WCHAR));
    w[0] = 0xFEFF;
    u2w(out, len, w + 1, units + 1);
    ok = fwrite(w, sizeof(WCHAR), units + 1, f) == units + 1;
    free(w);
  }
  else if (f)
    ok = fwrite(out, 1, len, f) == len;
  int error = errno;
  if (f && fclose(f))
    ok = 0, error = errno;
  free(sec), free(name), free(val), free(path), free(text), free(out);
  return ok ? (errno = 0, TRUE) : fail(error == ENOENT ? ERROR_PATH_NOT_FOUND : ERROR_ACCESS_DENIED);
}
