/* Stand-in for shell32.dll: the function NativeMethods calls. The special folders are those of
   this machine: the all-users program menu is /usr/share/applications, the user's folders are
   under $HOME, as Mono's Environment.GetFolderPath gives them; any other folder is missing. */
#include "win32.h"

#define E_FAIL ((int)0x80004005)

EXPORT int SHGetFolderPathW(void *owner, int folder, void *token, DWORD flags, WCHAR *path)
{
  (void)owner, (void)token, (void)flags;
  const char *home = getenv("HOME") ? getenv("HOME") : "/root";
  char buffer[4096];
  switch (folder & 0xFF)
  {
    case 0x17: /* CSIDL_COMMON_PROGRAMS */
      snprintf(buffer, sizeof buffer, "/usr/share/applications");
      break;
    case 0x02: /* CSIDL_PROGRAMS */
      snprintf(buffer, sizeof buffer, "%s/.local/share/applications", home);
      break;
    case 0x00: /* CSIDL_DESKTOP */
    case 0x10: /* CSIDL_DESKTOPDIRECTORY */
      snprintf(buffer, sizeof buffer, "%s/Desktop", home);
      break;
    case 0x1A: /* CSIDL_APPDATA */
      snprintf(buffer, sizeof buffer, "%s/.config", home);
      break;
    case 0x23: /* CSIDL_COMMON_APPDATA */
      snprintf(buffer, sizeof buffer, "/usr/share");
      break;
    default:
      path[0] = 0;
      return E_FAIL;
  }
  u2w(buffer, strlen(buffer), path, 260); /* MAX_PATH */
  return 0;
}
