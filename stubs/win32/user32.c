/* Stand-in for user32.dll: the function NativeMethods calls. Window message names are
   registered per process, the same name (without regard to case) giving the same number. */
#include <strings.h>
#include "win32.h"

EXPORT DWORD RegisterWindowMessageW(const WCHAR *message)
{
  static char *names[256];
  static DWORD count;
  char *name = w2u(message);
  if (!name || !*name)
  {
    free(name);
    return fail(87); /* ERROR_INVALID_PARAMETER */
  }
  for (DWORD i = 0; i < count; i++)
    if (!strcasecmp(names[i], name))
    {
      free(name);
      return 0xC000 + i;
    }
  if (count == 256)
  {
    free(name);
    return fail(8); /* ERROR_NOT_ENOUGH_MEMORY */
  }
  names[count] = name;
  return 0xC000 + count++;
}
