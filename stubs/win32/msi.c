/* Stand-in for msi.dll (Windows Installer): the functions NativeMethods calls.
   - A stand-in package (.msi) is a text file of "Property=Value" lines, ProductCode among them.
   - The products installed in this run are the lines of $OBREFEN_MSI_STATE, default
     $TMPDIR/obrefen-msi-products, which the msiexec.exe stand-in (stubs/bin) writes; any other
     product is unknown, as on a machine where it was never installed. */
#include <ctype.h>
#include <strings.h>
#include "win32.h"

#define INSTALLSTATE_UNKNOWN (-1)
#define INSTALLSTATE_DEFAULT 5
#define ERROR_UNKNOWN_PROPERTY 1608
#define ERROR_INSTALL_PACKAGE_OPEN_FAILED 1619

static char *packages[64]; /* the path of each open package, by handle - 1 */

/* The line of the file that starts with prefix (ignoring case if nocase), without its line end,
   malloc'd; NULL if none. */
static char *find_line(const char *path, const char *prefix, int nocase)
{
  FILE *f = fopen(path, "r");
  char line[4096], *found = NULL;
  size_t n = strlen(prefix);
  while (f && !found && fgets(line, sizeof line, f))
  {
    line[strcspn(line, "\r\n")] = 0;
    if (nocase ? !strncasecmp(line, prefix, n) : !strncmp(line, prefix, n))
      found = strdup(line);
  }
  if (f)
    fclose(f);
  return found;
}

EXPORT int MsiQueryProductStateW(const WCHAR *product)
{
  char state[4096], *code = w2u(product), *line;
  const char *file = getenv("OBREFEN_MSI_STATE"), *tmp = getenv("TMPDIR");
  if (!file)
    snprintf(state, sizeof state, "%s/obrefen-msi-products", tmp ? tmp : "/tmp"), file = state;
  line = code && *code ? find_line(file, code, 1) : NULL;
  int installed = line && strlen(line) == strlen(code);
  free(line);
  free(code);
  return installed ? INSTALLSTATE_DEFAULT : INSTALLSTATE_UNKNOWN;
}

EXPORT int MsiOpenPackageExW(const WCHAR *packagePath, DWORD options, int *handle)
{
  (void)options;
  char *path = unixpath(packagePath);
  *handle = 0;
  for (int i = 0; i < 64 && path && access(path, R_OK) == 0; i++)
    if (!packages[i])
    {
      packages[i] = path;
      *handle = i + 1;
      return 0;
    }
  free(path);
  return ERROR_INSTALL_PACKAGE_OPEN_FAILED;
}

/* size is in characters: on input the whole buffer, on output the value without the null. */
EXPORT int MsiGetProductPropertyW(int handle, const WCHAR *property, WCHAR *value, DWORD *size)
{
  if (handle < 1 || handle > 64 || !packages[handle - 1])
    return ERROR_INVALID_HANDLE;
  char *name = w2u(property), prefix[4096], *line;
  snprintf(prefix, sizeof prefix, "%s=", name);
  line = find_line(packages[handle - 1], prefix, 0);
  free(name);
  if (!line)
  {
    if (value && size && *size)
      value[0] = 0;
    return ERROR_UNKNOWN_PROPERTY;
  }
  const char *v = line + strlen(prefix);
  size_t cap = value && size ? *size : 0;
  size_t len = u2w(v, strlen(v), value, cap);
  free(line);
  int result = value && len >= cap ? ERROR_MORE_DATA : 0;
  if (size)
    *size = len;
  return result;
}

EXPORT int MsiCloseHandle(int handle)
{
  if (handle < 1 || handle > 64 || !packages[handle - 1])
    return ERROR_INVALID_HANDLE;
  free(packages[handle - 1]);
  packages[handle - 1] = NULL;
  return 0;
}
