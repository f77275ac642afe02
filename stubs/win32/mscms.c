/* Stand-in for mscms.dll (colour management): the functions NativeMethods calls. The colour
   directory is $OBREFEN_COLOR_DIR, default $TMPDIR/obrefen-color; installing a profile copies it
   there, uninstalling it with delete removes it. */
#include <libgen.h>
#include <sys/stat.h>
#include "win32.h"

#define ERROR_INSUFFICIENT_BUFFER 122

static const char *color_directory(void)
{
  static char dir[4096];
  const char *tmp = getenv("TMPDIR");
  if (getenv("OBREFEN_COLOR_DIR"))
    snprintf(dir, sizeof dir, "%s", getenv("OBREFEN_COLOR_DIR"));
  else
    snprintf(dir, sizeof dir, "%s/obrefen-color", tmp ? tmp : "/tmp");
  mkdir(dir, 0755);
  return dir;
}

/* size is in bytes, as Windows has it. */
EXPORT BOOL GetColorDirectoryW(const WCHAR *machineName, WCHAR *buffer, DWORD *size)
{
  (void)machineName;
  const char *dir = color_directory();
  DWORD needed = (u2w(dir, strlen(dir), NULL, 0) + 1) * sizeof(WCHAR);
  DWORD given = *size;
  *size = needed;
  if (!buffer || given < needed)
    return fail(ERROR_INSUFFICIENT_BUFFER);
  u2w(dir, strlen(dir), buffer, needed / sizeof(WCHAR));
  errno = 0;
  return TRUE;
}

EXPORT BOOL InstallColorProfileW(const WCHAR *machineName, const WCHAR *profileName)
{
  (void)machineName;
  char *source = unixpath(profileName), target[4096];
  FILE *in = source ? fopen(source, "rb") : NULL, *out = NULL;
  int ok = in != NULL;
  if (in)
  {
    char *name = strdup(source);
    snprintf(target, sizeof target, "%s/%s", color_directory(), basename(name));
    free(name);
    out = strcmp(source, target) ? fopen(target, "wb") : NULL;
    char chunk[65536];
    size_t n;
    while (out && (n = fread(chunk, 1, sizeof chunk, in)) > 0)
      ok &= fwrite(chunk, 1, n, out) == n;
    fclose(in);
    if (out)
      ok &= fclose(out) == 0;
  }
  int error = errno;
  free(source);
  return ok ? (errno = 0, TRUE) : fail(error == ENOENT ? ERROR_FILE_NOT_FOUND : ERROR_ACCESS_DENIED);
}

EXPORT BOOL UninstallColorProfileW(const WCHAR *machineName, const WCHAR *profileName, BOOL deleteFile)
{
  (void)machineName;
  char *path = unixpath(profileName);
  int ok = path && access(path, F_OK) == 0 && (!deleteFile || unlink(path) == 0);
  int error = errno;
  free(path);
  return ok ? (errno = 0, TRUE) : fail(error == ENOENT ? ERROR_FILE_NOT_FOUND : ERROR_ACCESS_DENIED);
}
