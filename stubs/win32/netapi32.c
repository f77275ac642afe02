/* Stand-in for netapi32.dll: the function NativeMethods calls. The machine has no Windows local
   groups, so the group is not found. */
#include "win32.h"

#define NERR_GroupNotFound 2220

EXPORT DWORD NetLocalGroupDelMembers(const WCHAR *serverName, const WCHAR *groupName, DWORD level, void *buffer,
                                     DWORD totalEntries)
{
  (void)serverName, (void)groupName, (void)level, (void)buffer, (void)totalEntries;
  return NERR_GroupNotFound;
}
